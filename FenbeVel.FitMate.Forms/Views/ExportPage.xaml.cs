/*
 * Export screen that links the user to Strava. Each time it appears, it subscribes to the
 * "StravaAuthDone" message and applies a premium reload if the static flag requests one. It also
 * opens a purchase dialog when a non-premium user's first use is more than seven days old. Sign-in
 * sends non-premium users to the purchase page and otherwise starts Strava authentication. The
 * authentication result arrives later through the message and is saved by the view model on a
 * background task. The subscription is removed in OnDisappearing, so results are only handled
 * while the page is shown.
 */
using FenbeVel.FitMate.Forms.Models;
using FenbeVel.FitMate.Forms.Repositories;
using FenbeVel.FitMate.Forms.Resources;
using FenbeVel.FitMate.Forms.Services;
using FenbeVel.FitMate.Forms.ServerModels;
using FenbeVel.FitMate.Forms.Utils;
using FenbeVel.FitMate.Forms.ViewModels;
using FenbeVel.BaseFormsLibrary.Utils;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FenbeVel.FitMate.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExportPage : NoStatusBarPage
    {
        private readonly IStravaService stravaService;
        /// <summary>
        /// Static so other code can ask the next appearance of this page to refresh premium state;
        /// it is reset after one reload.
        /// </summary>
        public static bool ReloadPremium;

        public ExportPage()
        {
            InitializeComponent();
            stravaService = DependencyService.Get<IStravaService>();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Paired with the unsubscribe in OnDisappearing so each appearance holds one
            // subscription.
            MessagingCenter.Subscribe<PartnerResponse>(this, "StravaAuthDone", StravaAuthDone);

            // The cast throws InvalidCastException if BindingContext is not an ExportViewModel.
            ExportViewModel vm = (ExportViewModel) BindingContext;

            if (ReloadPremium)
            {
                vm.ReloadPremium();
                ReloadPremium = false;
            }

            Settings settings = DependencyService.Get<ISettingsRepository>().Get();
            // A FirstUseTick of zero skips the trial check entirely.
            if (!vm.IsPremium && settings.FirstUseTick > 0)
            {
                // Ticks from seven days ago; a first use eight days back falls below this limit
                // and ends the trial.
                long limit = DateTime.UtcNow.Ticks - 7 * TimeSpan.TicksPerDay;
                if (settings.FirstUseTick < limit)
                {
                    Navigation.PushModalAsync(new NavigationPage(new PurchasePage(AppResources.TrialEnded,
                                AppResources.ThankYouForTryingOut, false)) {
                            BarBackgroundColor = FormsConstants.Primary, BarTextColor = Color.White
                    });
                }
            }

            // Shown only when the view model reports IsStrava and the Strava app is installed on
            // the device.
            LaunchStravaButton.IsVisible = vm.IsStrava && stravaService.IsInstalled();
        }

        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<PartnerResponse>(this, "StravaAuthDone");

            base.OnDisappearing();
        }
        private void Settings_OnClicked(object sender, System.EventArgs e)
        {
            LogUtil.LogEvent("ExportToSettings");
            Navigation.PushAsync(new SettingsPage());
        }

        private void Highscore_OnClicked(object sender, System.EventArgs e)
        {
            LogUtil.LogEvent("ExportToHighscore");
            Navigation.PushAsync(new HighscorePage());
        }

        private void History_OnClicked(object sender, System.EventArgs e)
        {
            LogUtil.LogEvent("ExportToHistory");
            Navigation.PushAsync(new HistoryPage());
        }

        private void Main_OnClicked(object sender, System.EventArgs e)
        {
            LogUtil.LogEvent("ExportToMain");
            Navigation.PushAsync(new MainPage());
        }

        private void Launch_OnClicked(object sender, System.EventArgs e)
        {
            LogUtil.LogEvent("LaunchStrava");
            stravaService.Launch();
        }

        private void SignIn_OnClicked(object sender, System.EventArgs e)
        {
            ExportViewModel vm = (ExportViewModel) BindingContext;

            if (!vm.IsPremium)
            {
                Navigation.PushModalAsync(new NavigationPage(new PurchasePage(AppResources.PremiumOnly,
                    AppResources.ThankYouForTryingOut2, true)) { BarBackgroundColor = FormsConstants.Primary,
                        BarTextColor = Color.White
                });
                return;
            }
            
            // The loading indicator stays on until Authenticate completes; saving the result
            // happens separately in StravaAuthDone.
            vm.IsLoading = true;
            Device.BeginInvokeOnMainThread(async () =>
            {
                await stravaService.Authenticate();
                vm.IsLoading = false;
            });
        }

        private void StravaAuthDone(PartnerResponse obj)
        {
            // Runs on a thread-pool task that nothing awaits, so errors are logged here instead of
            // propagating.
            Task.Run(async () =>
            {
                try
                {
                    await ((ExportViewModel)BindingContext).SaveStravaInfo(obj);
                }
                catch (Exception ex)
                {
                    LogUtil.LogException("FailStravaAuth", ex);
                }
            });
        }
    }
}
