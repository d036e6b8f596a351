/*
 * Checks the old and new passwords on the UI thread, then, in a background task, signs in with the
 * old password and asks the AWS service to change it. Every view-model update made inside that
 * task is sent back to the main thread. The view model is the page's BindingContext and holds both
 * the input and the error text. A rejected sign-in stores a callback so that tapping the error
 * link opens the forgotten-password page.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Amazon.CognitoIdentityProvider.Model;
using Amazon.Runtime;
using FenbeVel.BaseFormsLibrary.Utils;
using FenbeVel.FitMate.Forms.Resources;
using FenbeVel.FitMate.Forms.Services;
using FenbeVel.FitMate.Forms.Utils;
using FenbeVel.FitMate.Forms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FenbeVel.FitMate.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangePasswordPage : ContentPage
    {
        private readonly IAWSService awsService;
        /// <summary>
        /// Set only in the NotAuthorizedException handler, so tapping the error link does nothing
        /// until a sign-in has been rejected.
        /// </summary>
        private Action verificationLinkAction;

        public ChangePasswordPage()
        {
            InitializeComponent();
            awsService = DependencyService.Get<IAWSService>();
        }

        private void OK_OnClicked(object sender, EventArgs e)
        {
            // The handler relies on BindingContext being a ChangePasswordViewModel.
            var viewModel = BindingContext as ChangePasswordViewModel;
            viewModel.VerificationError = string.Empty;
            viewModel.VerificationErrorLink = string.Empty;
            viewModel.IsLoading = true;

            // Old and new passwords must both be non-blank and at least MIN_PASSWORD_LENGTH
            // characters long; the confirmation is checked only by the equality test below.
            if (string.IsNullOrWhiteSpace(viewModel.Password) || viewModel.Password.Length < Constants.MIN_PASSWORD_LENGTH
                                                              || string.IsNullOrWhiteSpace(viewModel.OldPassword) ||
                                                              viewModel.OldPassword.Length < Constants.MIN_PASSWORD_LENGTH)
            {
                viewModel.VerificationError = AppResources.InvalidPasswordLength;
                viewModel.IsLoading = false;
                return;
            }

            // Ordinal comparison, so "Abc" against "abc" counts as a mismatch.
            if (!string.Equals(viewModel.Password, viewModel.ConfirmPassword, StringComparison.Ordinal))
            {
                viewModel.VerificationError = AppResources.MismatchPassword;
                viewModel.IsLoading = false;
                return;
            }

            // The handler returns at once, leaving IsLoading true until the task reports back.
            Task.Run(async () =>
            {
                try
                {
                    // ChangePassword runs only if SignIn completes without throwing.
                    await awsService.SignIn(viewModel.EmailAddress, viewModel.OldPassword);
                    var response = await awsService.ChangePassword(viewModel.OldPassword, viewModel.Password);
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        viewModel.IsLoading = false;
                        if (response.HttpStatusCode == HttpStatusCode.OK)
                        {
                            Navigation.PushAsync(new SettingsPage());
                            // Pushing the settings page before removing this one keeps the form
                            // off the back stack.
                            Navigation.RemovePage(this);
                        }
                        else
                        {
                            // Concatenating the enum yields its name, e.g. a 400 response appends
                            // "BadRequest".
                            viewModel.VerificationError = AppResources.RequestFailedHttpCode +
                                                          response.HttpStatusCode;
                            LogUtil.LogEvent("FailChangePassword", response.ResponseMetadata.Metadata,
                                true);
                        }
                    });
                }
                catch (NotAuthorizedException)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        viewModel.VerificationError = AppResources.InvalidCredentials;
                        viewModel.VerificationErrorLink = AppResources.ForgetPasswordQuestion;
                        verificationLinkAction = ForgetPassword;
                    });
                }
                catch (Exception ex) when (ex is TooManyRequestsException || ex is TooManyFailedAttemptsException ||
                                           ex is LimitExceededException)
                {
                    // The three throttling exceptions share one message and, unlike the general
                    // case, are not logged.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        viewModel.VerificationError = AppResources.AttemptLimitExceeded;
                    });
                }
                catch (Exception ex)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        viewModel.VerificationError =
                            AppResources.ErrorOccurredTryAgainLater + ": " + ex.Message;
                    });
                    LogUtil.LogException("FailChangePassword", ex);
                }

                // Runs after every catch block, so the loading state clears on each failure path.
                Device.BeginInvokeOnMainThread(() => { viewModel.IsLoading = false; });
            });
        }

        private void VerificationError_OnClicked(object sender, EventArgs e)
        {
            if (verificationLinkAction != null)
                verificationLinkAction();
        }

        private void ForgetPassword()
        {
            // Opens the forgotten-password flow marked as coming from settings, then drops this
            // page from the stack.
            Navigation.PushAsync(new ForgetPasswordPage(SignInPageOrigin.Settings));
            Navigation.RemovePage(this);
        }
    }
}
