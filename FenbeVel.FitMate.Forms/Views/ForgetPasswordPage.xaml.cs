/*
 * Handles a password-reset request. The page checks the email in its ForgetPasswordViewModel
 * binding context, sends it to the AWS service's ForgotPassword call on a background task, and
 * maps the response or any thrown Cognito exception back onto the view model on the main thread.
 * An OK status pushes ResetPasswordPage. An unconfirmed account instead prepares an
 * AuthVerificationPage, which VerificationError_OnClicked later opens in place of this page. The
 * origin given to the constructor is passed on to whichever page comes next.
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
using FenbeVel.FitMate.Forms.Views;
using Xamarin.Forms;

namespace FenbeVel.FitMate.Forms.Views
{
    public partial class ForgetPasswordPage : ContentPage
    {
        readonly IAWSService awsService;

        /// <summary>
        /// Set only when ForgotPassword throws UserNotConfirmedException and otherwise stays null,
        /// so tapping the error does nothing in every other case.
        /// </summary>
        ContentPage verificationLinkPage;
        readonly SignInPageOrigin origin;

        public ForgetPasswordPage(SignInPageOrigin origin)
        {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, String.Empty);
            this.origin = origin;
            awsService = DependencyService.Get<IAWSService>();

            // Pressing return in the email field submits only when the address already passes
            // IsValidEmail; an invalid address is left for the OK button to report.
            EmailEntry.Completed += EmailEntry_Completed;
        }

        void EmailEntry_Completed(object sender, EventArgs e)
        {
            if (((ForgetPasswordViewModel)BindingContext).EmailAddress.IsValidEmail())
            {
                OK_OnClicked(sender, e);
            }
        }

        void OK_OnClicked(object sender, EventArgs e)
        {
            ForgetPasswordViewModel viewModel = (ForgetPasswordViewModel)BindingContext;

            // Clears the message from the previous attempt so a stale error is not shown beside
            // the new outcome.
            viewModel.VerificationError = String.Empty;

            viewModel.IsLoading = true;

            if (!viewModel.EmailAddress.IsValidEmail())
            {
                viewModel.VerificationError = AppResources.InvalidEmail;
                viewModel.IsLoading = false;
                return;
            }

            // The network call runs off the UI thread, so every view model change inside it is
            // queued through Device.BeginInvokeOnMainThread.
            Task.Run(async () =>
            {
                try
                {
                    ForgotPasswordResponse response = await awsService.ForgotPassword(viewModel.EmailAddress);

                    Device.BeginInvokeOnMainThread(() =>
                    {

                        viewModel.IsLoading = false;
                        if (response.HttpStatusCode == HttpStatusCode.OK)
                        {
                            Navigation.PushAsync(new ResetPasswordPage(origin));
                        }
                        else
                        {
                            // The status enum's name is appended to the localized prefix; a 400
                            // response, for example, adds "BadRequest".
                            viewModel.VerificationError = AppResources.RequestFailedHttpCode + response.HttpStatusCode.ToString();
                            LogUtil.LogEvent("FailForgetPassword", response.ResponseMetadata.Metadata, true);
                        }
                    });
                }
                catch (UserNotFoundException)
                {
                    //This means that the username entered does not exist, thus the Cognito Web API will return a UserNotFoundException with Message: User does not exist.
                    Device.BeginInvokeOnMainThread(() => viewModel.VerificationError = AppResources.InvalidCredentials);
                }
                catch (NotAuthorizedException)
                {
                    //The username is correct and exists in the pool, however, the account is disabled, thus the Cognito Web API will return a NotAuthorizedException with Message: User is disabled.
                    //The username is correct and exists in the pool, however, the account is locked, thus the Cognito Web API will return a NotAuthorizedException with Message: User is locked.
                    Device.BeginInvokeOnMainThread(() => viewModel.VerificationError = AppResources.InvalidCredentials);
                }
                catch (UserNotConfirmedException)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        viewModel.VerificationError = AppResources.UnverifiedAccount;
                        viewModel.VerificationErrorLink = AppResources.VerifyAccount;
                        // The page is only built and stored here; navigation waits until the user
                        // taps the error link.
                        verificationLinkPage = new AuthVerificationPage(origin);
                    });
                }
                catch (Exception ex) when (ex is TooManyRequestsException || ex is TooManyFailedAttemptsException || ex is LimitExceededException)
                {
                    // Three throttling exception types share this one message.
                    Device.BeginInvokeOnMainThread(() => viewModel.VerificationError = AppResources.AttemptLimitExceeded);
                }
                catch (Exception ex)
                {
                    Device.BeginInvokeOnMainThread(() => viewModel.VerificationError = AppResources.ErrorOccurredTryAgainLater + ": " + ex.Message);
                    LogUtil.LogException("FailForgetPassword", ex, null, true);
                }

                // Runs after every path, including each catch branch, which do not clear IsLoading
                // themselves; on success it repeats the reset already queued above.
                Device.BeginInvokeOnMainThread(() => viewModel.IsLoading = false);
            });
        }

        void VerificationError_OnClicked(object sender, EventArgs e)
        {
            if (verificationLinkPage != null)
            {
                Navigation.PushAsync(verificationLinkPage);
                // Because this page is removed after the push, going back from the verification
                // page skips the reset form.
                Navigation.RemovePage(this);
            }
        }
    }
}
