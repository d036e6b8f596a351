/*
 * Shows a start-up page that either begins a fresh setup or opens sign-in, and keeps the view
 * model's IsConnected flag in step with internet access. The flag is set each time the page
 * appears and again when the retry button is pressed. On appearing, the page also starts clearing
 * the last sync record in the background.
 */
using System;
using System.Threading.Tasks;
using FenbeVel.BaseFormsLibrary.Utils;
using FenbeVel.FitMate.Forms.Utils;
using FenbeVel.FitMate.Forms.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FenbeVel.FitMate.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RestorationPage : ContentPage
    {
        public RestorationPage()
        {
            InitializeComponent();

            NavigationPage.SetBackButtonTitle(this, string.Empty);
        }

        protected override void OnAppearing()
        {
            // BindingContext must already be a RestorationViewModel; otherwise this cast throws.
            var vm = (RestorationViewModel)BindingContext;

            base.OnAppearing();

            vm.IsConnected = Connectivity.NetworkAccess == NetworkAccess.Internet;

            // Not awaited, so the page appears before clearing finishes and any exception goes
            // unobserved here.
            Task.Run(async () =>
            {
                await vm.ClearOutLastSyncAsync();
            });
        }

        void Create_OnClicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new SecondSetupPage(WorkoutSetupPageOrigin.FirstRun));
            // Dropping this page keeps back navigation from the setup page from returning here.
            Navigation.RemovePage(this);
        }

        void SignIn_OnClicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new SignInPage(SignInPageOrigin.MainPage, false));
        }

        void InternetRetry_OnClicked(object sender, EventArgs e)
        {
            InternetRetry.IsEnabled = false;
            // Stays false if the check throws, so a failed check reports no connection.
            var status = false;

            try
            {
                status = Connectivity.NetworkAccess == NetworkAccess.Internet;
            }
            catch (Exception ex)
            {
                LogUtil.LogException("FailInternetRetryR", ex);
            }
            finally
            {
                ((RestorationViewModel) BindingContext).IsConnected = status;
                InternetRetry.IsEnabled = true;
            }
        }
    }
}
