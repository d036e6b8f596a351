/*
 * Shows the welcome page to a new user. Tapping OK stamps the current welcome-page version into
 * settings and saves them off the UI thread. It then replaces this page with the restoration page
 * on the navigation stack.
 */
using System;
using System.Threading.Tasks;
using FenbeVel.FitMate.Forms.Repositories;
using FenbeVel.FitMate.Forms.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FenbeVel.FitMate.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewUserWelcomePage : ContentPage
    {
        public NewUserWelcomePage()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception)
            {
                // ignored
            }
        }
        private void OK_OnClicked(object sender, EventArgs e)
        {
            var settingsRepo = DependencyService.Get<ISettingsRepository>();
            settingsRepo.Get().WelcomePageVersion = Constants.CURRENT_WELCOMEPAGE_VERSION;

            // Navigation waits until the save finishes.
            Task.Run(async () =>
            {
                await settingsRepo.SaveSettingsAsync();

                // Page navigation has to run on the UI thread, not the background task.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Navigation.PushAsync(new RestorationPage());
                    // Removed after the push so Back cannot return to the welcome page.
                    Navigation.RemovePage(this);
                });
            });
        }
    }
}
