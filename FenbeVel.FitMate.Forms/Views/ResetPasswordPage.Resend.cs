/*
 * Requests a new password-reset verification code for the email address in the page's view model
 * and reports the outcome through that model's error text. The awaited service call's response is
 * applied on the main thread. Known Cognito exceptions map to specific messages, and any other
 * exception shows its message and is logged. Loading is then cleared once more on the main thread.
 */
namespace FenbeVel.FitMate.Forms.Views
{
    using FenbeVel.BaseFormsLibrary.Utils;
    using FenbeVel.FitMate.Forms.Resources;
    using FenbeVel.FitMate.Forms.Utils;
    using FenbeVel.FitMate.Forms.ViewModels;
    using System;
    using System.Net;
    using System.Threading.Tasks;
    using Xamarin.Forms;

    public partial class ResetPasswordPage : ContentPage
    {
        async Task ResendAction()
        {
            // The cast sits outside the try, so a binding context of another type throws here
            // uncaught.
            var context = (ResetPasswordViewModel)BindingContext;

            try
            {
                var response = await awsService.ForgotPassword(context.EmailAddress);

                // Bound properties and page views are updated on the main thread because execution
                // after the await may not resume there.
                Device.BeginInvokeOnMainThread(() =>
                {
                    context.IsLoading = false;

                    if (response.HttpStatusCode == HttpStatusCode.OK)
                    {
                        // Accent coloring marks the text as a confirmation rather than a failure.
                        VerificationError.TextColor = FormsConstants.Accent;
                        context.VerificationError = AppResources.VerificationCodeResent;
                        ClearCodeEntries();
                    }
                    else
                    {
                        context.VerificationError = AppResources.RequestFailedHttpCode + response.HttpStatusCode;
                        LogUtil.LogEvent("FailForgetPassword", response.ResponseMetadata.Metadata, true);
                    }
                });
            }
            catch (Amazon.CognitoIdentityProvider.Model.UserNotFoundException)
            {
                context.VerificationError = AppResources.InvalidCredentials;
            }
            catch (Amazon.CognitoIdentityProvider.Model.NotAuthorizedException)
            {
                context.VerificationError = AppResources.InvalidCredentials;
            }
            catch (Amazon.CognitoIdentityProvider.Model.UserNotConfirmedException)
            {
                context.VerificationError = AppResources.UnverifiedAccount;
                context.VerificationErrorLink = AppResources.VerifyAccount;
                // Repoints the error link's action so tapping it starts account verification.
                verificationLinkAction = UserVerification;
            }
            catch (Exception ex) when (
                ex is Amazon.CognitoIdentityProvider.Model.TooManyRequestsException
                || ex is Amazon.CognitoIdentityProvider.Model.TooManyFailedAttemptsException
                || ex is Amazon.CognitoIdentityProvider.Model.LimitExceededException
                )
            {
                context.VerificationError = AppResources.AttemptLimitExceeded;
            }
            catch (Exception ex)
            {
                context.VerificationError = AppResources.ErrorOccurredTryAgainLater + ": " + ex.Message;
                LogUtil.LogException("FailResetPassword", ex, null, true);
            }

            // Reached after success and after every catch block, none of which clear loading
            // themselves.
            Device.BeginInvokeOnMainThread(() => context.IsLoading = false);
        }
    }
}
