/*
 * On OK, stores the current welcome page version in the settings, saves them and loads workouts
 * and histories off the UI thread, then swaps this page for MainPage.
 */
using FenbeVel.FitMate.Forms.Repositories;
using FenbeVel.FitMate.Forms.Utils;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FenbeVel.FitMate.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UpgradeUserWelcomePage : ContentPage
    {
        public UpgradeUserWelcomePage()
        {
            InitializeComponent();
        }

        void OK_OnClicked(object sender, EventArgs e)
        {
            var settingRepo = DependencyService.Get<ISettingsRepository>();
            var settings = settingRepo.Get();
            // Set before the save below, so the save stores it.
            settings.WelcomePageVersion = Constants.CURRENT_WELCOMEPAGE_VERSION;
            Task.Run(async () =>
            {
                await settingRepo.SaveSettingsAsync();
                await App.LoadWorkoutAndHistories(settings);
                // Navigation changes page state, so it is run back on the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Navigation.PushAsync(new MainPage());
                    // Pushing MainPage first, then removing this page, leaves MainPage in its
                    // place.
                    Navigation.RemovePage(this);
                });
            });
        }
    }
}
