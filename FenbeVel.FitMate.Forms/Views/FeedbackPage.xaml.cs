/*
 * Collects free-text feedback, sends it through the bound FeedbackViewModel on a background task,
 * then pops back to the previous page. Empty text, or a tap within 15 seconds of the last send
 * attempt, only closes the page without sending. The static timestamp is shared by every instance,
 * so this limit carries across page visits.
 */
using System;
using System.Threading.Tasks;
using FenbeVel.BaseFormsLibrary.Utils;
using FenbeVel.FitMate.Forms.Resources;
using FenbeVel.FitMate.Forms.Services;
using FenbeVel.FitMate.Forms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FenbeVel.FitMate.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FeedbackPage : ContentPage
    {
        /// <summary>
        /// Set after each send attempt, whether it succeeded or failed.
        /// </summary>
        private static DateTime? lastSent;

        public FeedbackPage()
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, string.Empty);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            FeedbackEditor.Focus();
        }

        private void OK_OnClicked(object sender, EventArgs e)
        {
            // Because && binds tighter than ||, whitespace-only text always closes the page.
            // Otherwise a tap 10 seconds after the last attempt also only closes it.
            if (string.IsNullOrWhiteSpace(FeedbackEditor.Text) || lastSent.HasValue &&
                (DateTime.UtcNow - lastSent.Value).TotalSeconds < 15)
            {
                Navigation.PopAsync();
                return;
            }

            FeedbackViewModel context = (FeedbackViewModel) BindingContext;
            context.IsLoading = true;
            bool sent = false;

            Task.Run(async () =>
            {
                try
                {
                    // The first line holds the platform and customer build number, and the user's
                    // text follows on the next line.
                    await context.Feedback(string.Format("FitMate {0} {1} feedback:", Device.RuntimePlatform,
                        DependencyService.Get<IPlatformSpecificService>().GetCustomerBuildNumber()) + "\n" +
                        FeedbackEditor.Text);
                    sent = true;
                }
                catch (Exception exception)
                {
                    LogUtil.LogException("FailFeedback", exception);
                }
                finally
                {
                    lastSent = DateTime.UtcNow;

                    // UI changes must be performed on main thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        context.IsLoading = false;
                        Navigation.PopAsync();

                        // The toast appears only when Feedback completed without throwing.
                        if (sent)
                            DependencyService.Get<IToastService>().Show(AppResources.FeedbackSent);
                    });
                }
            });
        }
    }
}
