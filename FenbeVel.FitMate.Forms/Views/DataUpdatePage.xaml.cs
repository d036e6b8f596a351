/*
 * Brings stored data up to date when the page appears, then moves on to the next page. It reads
 * the settings and runs each pending upgrade step in order on a background task. It then saves the
 * new version number and replaces itself with either the welcome page or the main page. Any
 * failure shows an error alert.
 */
using FenbeVel.FitMate.Forms.Repositories;
using FenbeVel.FitMate.Forms.Resources;
using FenbeVel.FitMate.Forms.Utils;
using FenbeVel.FitMate.Forms.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FenbeVel.FitMate.Forms.Views
{
    public partial class DataUpdatePage : ContentPage
    {
        public DataUpdatePage()
        {
            InitializeComponent();

            Title = AppResources.DatabaseUpgrade;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            var settingsRepo = DependencyService.Get<ISettingsRepository>();
            var settings = settingsRepo.Get();
            // A continuation runs only if this task faults, and it shows the inner exception's
            // message because Task.Exception wraps errors in an AggregateException.
            Task.Run(async () =>
            {
                if (settings.DatabaseVersion < Constants.CURRENT_DATABASE_VERSION)
                {
                    var vm = (DataUpdateViewModel)BindingContext;

                    // Each step runs only when the stored version is below its number, so a
                    // version 2 database runs steps 3 and 4, in that order.
                    if (settings.DatabaseVersion < 1)
                        await vm.UpgradeDatabaseToV1();

                    if (settings.DatabaseVersion < 2)
                        await vm.UpgradeDatabaseToV2();

                    if (settings.DatabaseVersion < 3)
                        await vm.UpgradeDatabaseToV3();

                    if (settings.DatabaseVersion < 4)
                        await vm.UpgradeDatabaseToV4();

                    // The version is saved only after every step succeeds, so a failed step leaves
                    // it unchanged.
                    settings.DatabaseVersion = Constants.CURRENT_DATABASE_VERSION;
                    await settingsRepo.SaveSettingsAsync();
                }

                if (settings.WelcomePageVersion < Constants.CURRENT_WELCOMEPAGE_VERSION)
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Navigation.PushAsync(new UpgradeUserWelcomePage());
                        // Removing this page after the push keeps the user from navigating back to
                        // it.
                        Navigation.RemovePage(this);
                    });
                else
                {
                    // Workouts and histories finish loading before the main page is shown.
                    await App.LoadWorkoutAndHistories(settings);

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Navigation.PushAsync(new MainPage());
                        Navigation.RemovePage(this);
                    });
                }
            }).ContinueWith(upgrade => Device.BeginInvokeOnMainThread(() =>
                DisplayAlert(AppResources.Error, AppResources.ErrorOccurredTryAgainLater + ": " + upgrade.Exception.InnerException.Message, AppResources.OK)),
                TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
