/*
 * Drives the highscore screen: each button logs an event and either pushes a new page, opens
 * device settings or acts on the bound HighscoreViewModel. Highscores load when the page appears,
 * but only if the view model reports a connection; the Sync button loads them regardless, and Try
 * Again only rechecks network access.
 */
using System;
using FenbeVel.BaseFormsLibrary.Utils;
using FenbeVel.FitMate.Forms.Services;
using FenbeVel.FitMate.Forms.Utils;
using FenbeVel.FitMate.Forms.ViewModels;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace FenbeVel.FitMate.Forms.Views
{
    public partial class HighscorePage : NoStatusBarPage
    {
        public HighscorePage()
        {
            InitializeComponent();

            // The empty back-button title applies to pages pushed on top of this one, and this
            // page itself shows no back button.
            NavigationPage.SetBackButtonTitle(this, string.Empty);
            NavigationPage.SetHasBackButton(this, false);
        }

        void Main_OnClicked(object sender, EventArgs e)
        {
            LogUtil.LogEvent("HighscoreToMain", null, true);

            // Each tap pushes a fresh page instance onto the navigation stack rather than
            // returning to an existing one.
            Navigation.PushAsync(new MainPage());
        }

        void Settings_OnClicked(object sender, EventArgs e)
        {
            LogUtil.LogEvent("HighscoreToSettings", null, true);

            Navigation.PushAsync(new SettingsPage());
        }

        void History_OnClicked(object sender, EventArgs e)
        {
            LogUtil.LogEvent("HighscoreToHistory", null, true);

            Navigation.PushAsync(new HistoryPage());
        }

        void Export_OnClicked(object sender, EventArgs e)
        {
            LogUtil.LogEvent("HighscoreToExport", null, true);

            Navigation.PushAsync(new ExportPage());
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The cast throws if BindingContext holds another type, and a null context fails at
            // the IsConnected read.
            HighscoreViewModel vm = (HighscoreViewModel)BindingContext;

            // When not connected, nothing loads here; the user must use Try Again and then Sync.
            if (vm.IsConnected)
                vm.LoadHighscore();
        }

        void SignUp_OnClicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new SignUpPage());
        }

        void SignIn_OnClicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new SignInPage(SignInPageOrigin.Highscore, false));
        }

        void OpenSettings_OnClicked(object sender, EventArgs e)
        {
            LogUtil.LogEvent("HighscoreOpenSettings", null, true);

            // On iOS the app's own settings page opens; every other platform gets network
            // settings.
            if (Device.RuntimePlatform == Device.iOS)
                DependencyService.Get<IPlatformSpecificService>().OpenAppSettings();
            else
                DependencyService.Get<IPlatformSpecificService>().OpenNetworkSettings();
        }

        void Sync_OnClicked(object sender, EventArgs e)
        {
            LogUtil.LogEvent("HighscoreSync", null, true);

            HighscoreViewModel vm = (HighscoreViewModel)BindingContext;

            vm.LoadHighscore();
        }

        void TryAgain_OnClicked(object sender, EventArgs e)
        {
            LogUtil.LogEvent("HighscoreConnectTryAgain", null, true);

            HighscoreViewModel vm = (HighscoreViewModel)BindingContext;

            // This handler only updates the flag and does not load highscores itself.
            vm.IsConnected = Connectivity.NetworkAccess == NetworkAccess.Internet;
        }
    }
}
