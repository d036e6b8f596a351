/*
 * Confirms an account with the code the user typed, or asks for a new code, through the AWS
 * service taken from the DependencyService. Both button handlers clear the bound error text and
 * raise the loading flag on the UI thread, run the service call on a thread-pool task, and post
 * their later view-model changes back to the main thread. A failed call leaves the page open with
 * an error text chosen by exception type. Success shows an alert, pushes the sign-in page for the
 * same origin, then removes this page from the navigation stack.
 */
using System;
using System.Threading.Tasks;
using Amazon.CognitoIdentityProvider.Model;
using FenbeVel.BaseFormsLibrary.Utils;
using FenbeVel.FitMate.Forms.Resources;
using FenbeVel.FitMate.Forms.Services;
using FenbeVel.FitMate.Forms.Utils;
using FenbeVel.FitMate.Forms.ViewModels;
using Xamarin.Forms;

namespace FenbeVel.FitMate.Forms.Views
{
    // the code e-mailed at sign-up confirms the account; then the user signs in and lands where the origin says
    public partial class AuthVerificationPage : ContentPage
    {
        readonly IAWSService awsService;
        readonly SignInPageOrigin origin;

        public AuthVerificationPage(SignInPageOrigin origin)
        {
            InitializeComponent();

            this.origin = origin;
            awsService = DependencyService.Get<IAWSService>();
            // The title set here is what the back button shows on pages pushed after this one; an
            // empty string leaves no text beside it.
            NavigationPage.SetBackButtonTitle(this, string.Empty);
        }

        void OK_OnClicked(object sender, EventArgs e)
        {
            var context = (AuthVerificationViewModel)BindingContext;
            context.VerificationError = string.Empty;
            context.IsLoading = true;
            // Leading and trailing spaces are removed, and a null Text becomes an empty code,
            // which is still sent to the service.
            var code = VerificationCodeEntry.Text?.Trim() ?? string.Empty;

            Task.Run(async () =>
            {
                try
                {
                    await awsService.VerifyAccount(context.EmailAddress, code);
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        context.IsLoading = false;
                        await DisplayAlert(AppResources.AccountVerification, AppResources.EmailAddressSuccessfullyVerified, AppResources.OK);
                        await Navigation.PushAsync(new SignInPage(origin, false));
                        // This page is removed only after the sign-in page is on the stack, so
                        // going back from sign-in skips the verification step.
                        Navigation.RemovePage(this);
                    });
                    // Returning here skips the shared IsLoading reset at the end, which the
                    // success branch already does before its alert.
                    return;
                }
                catch (CodeMismatchException)
                {
                    Device.BeginInvokeOnMainThread(() => context.VerificationError = AppResources.InvalidVerificationCode);
                }
                catch (ExpiredCodeException)
                {
                    Device.BeginInvokeOnMainThread(() => context.VerificationError = AppResources.VerificationCodeExpired);
                }
                catch (Exception ex) when (ex is TooManyRequestsException || ex is TooManyFailedAttemptsException || ex is LimitExceededException)
                {
                    Device.BeginInvokeOnMainThread(() => context.VerificationError = AppResources.AttemptLimitExceeded);
                }
                catch (Exception ex)
                {
                    // For unexpected failures the user sees the exception's own message, and these
                    // are the only verification errors logged.
                    Device.BeginInvokeOnMainThread(() => context.VerificationError = AppResources.VerificationFailed + " " + ex.Message);
                    LogUtil.LogException("FailVerifyAccount", ex);
                }
                Device.BeginInvokeOnMainThread(() => context.IsLoading = false);
            });
        }

        void Resend_OnClicked(object sender, EventArgs e)
        {
            var context = (AuthVerificationViewModel)BindingContext;
            context.VerificationError = string.Empty;
            context.IsLoading = true;

            Task.Run(async () =>
            {
                try
                {
                    await awsService.ResendVerificationCode(context.EmailAddress);
                    // The success notice reuses the error text, so it appears where errors do.
                    Device.BeginInvokeOnMainThread(() => context.VerificationError = AppResources.VerificationCodeResent);
                }
                catch (Exception ex)
                {
                    Device.BeginInvokeOnMainThread(() => context.VerificationError = AppResources.ErrorOccurredTryAgainLater + ": " + ex.Message);
                    LogUtil.LogException("FailResendVerificationCode", ex);
                }
                Device.BeginInvokeOnMainThread(() => context.IsLoading = false);
            });
        }
    }
}
