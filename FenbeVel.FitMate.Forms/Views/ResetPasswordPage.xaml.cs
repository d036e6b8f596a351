/*
 * Drives a password-reset form: the user types a six-character verification code into six
 * single-character entries, then a new password, and the form submits them through the
 * Cognito-backed IAWSService. Each code entry moves focus forward as a character arrives and
 * rejects longer input. Finishing either password field submits the form when the view model
 * allows it. Submission runs on a background task and sends every outcome back to the UI thread,
 * where it sets error text and, for some failures, a link action kept in verificationLinkAction.
 * On success this page is replaced by the sign-in page.
 */
using FenbeVel.BaseFormsLibrary.Utils;
using FenbeVel.FitMate.Forms.Resources;
using FenbeVel.FitMate.Forms.Services;
using FenbeVel.FitMate.Forms.Utils;
using FenbeVel.FitMate.Forms.ViewModels;

using System;
using System.Net;
using System.Threading.Tasks;

using Amazon.CognitoIdentityProvider.Model;

using Xamarin.Forms;

namespace FenbeVel.FitMate.Forms.Views {
    public partial class ResetPasswordPage : ContentPage {
        /// <summary>
        /// Resolved once from DependencyService in the constructor and used for the confirm call.
        /// </summary>
        readonly IAWSService awsService;

        /// <summary>
        /// Holds what tapping the error link does; it is set by specific failure handlers and
        /// cleared before each new request, so a stale link does nothing.
        /// </summary>
        Action verificationLinkAction;

        /// <summary>
        /// Parallel to entryTextChanges: both are indexed by code position 0–5, so
        /// VerCode_OnTextChanged can find an entry's own handler to detach and reattach.
        /// </summary>
        readonly Entry[] entries;
        readonly EventHandler<TextChangedEventArgs>[] entryTextChanges;

        /// <summary>
        /// Passed on unchanged to the sign-in and verification pages this page navigates to.
        /// </summary>
        readonly SignInPageOrigin origin;

        public ResetPasswordPage(SignInPageOrigin origin) {
            InitializeComponent();

            this.origin = origin;

            awsService = DependencyService.Get<IAWSService>();

            entries = new Entry[6];
            entries[0] = VerCode0;
            entries[1] = VerCode1;
            entries[2] = VerCode2;
            entries[3] = VerCode3;
            entries[4] = VerCode4;
            entries[5] = VerCode5;

            entryTextChanges = new EventHandler<TextChangedEventArgs>[6];
            entryTextChanges[0] = VerCode0_OnTextChanged;
            entryTextChanges[1] = VerCode1_OnTextChanged;
            entryTextChanges[2] = VerCode2_OnTextChanged;
            entryTextChanges[3] = VerCode3_OnTextChanged;
            entryTextChanges[4] = VerCode4_OnTextChanged;
            entryTextChanges[5] = VerCode5_OnTextChanged;

            PasswordEntry.Completed += PasswordEntry_Completed;
            ConfirmPasswordEntry.Completed += ConfirmPasswordEntry_Completed;
        }

        protected override void OnAppearing() {
            base.OnAppearing();

            // Puts the cursor in the first code box so typing can start at once.
            VerCode0.Focus();
        }

        void OK_OnClicked(object sender, EventArgs e) {
            VerificationError.TextColor = FormsConstants.WorkoutRed;

            var context = (ResetPasswordViewModel)BindingContext;

            // Clears the previous attempt's message and link before a new request, so an old error
            // does not linger while loading.
            context.VerificationError = string.Empty;
            context.VerificationErrorLink = string.Empty;
            verificationLinkAction = null;
            context.IsLoading = true;

            // C# string concatenation treats null parts as empty, so unfilled boxes shorten the
            // code rather than throw; for example, "1", "2" and four nulls give "12".
            var verCode = context.VerCode0 + context.VerCode1 + context.VerCode2 +
                          context.VerCode3 + context.VerCode4 + context.VerCode5;

            // Keeps the network call off the UI thread; because of this, every change to the view
            // model inside goes through BeginInvokeOnMainThread.
            Task.Run(async () => {
                try {
                    var response = await awsService.ConfirmForgotPassword(context.EmailAddress, verCode, context.Password);
                    Device.BeginInvokeOnMainThread(() => {
                        context.IsLoading = false;
                        if (response.HttpStatusCode == HttpStatusCode.OK) {
                            // Pushes sign-in first and then removes this page, so Back does not
                            // return to the reset form.
                            Navigation.PushAsync(new SignInPage(origin, false));

                            Navigation.RemovePage(this);
                        }
                        else {
                            // Shows the status enum name after the message, e.g. "…BadRequest",
                            // and logs the response metadata.
                            context.VerificationError = AppResources.RequestFailedHttpCode + response.HttpStatusCode.ToString();

                            LogUtil.LogEvent("FailResetPassword", response.ResponseMetadata.Metadata, crashlyticsOnly: true);
                        }
                    });
                }
                catch (UserNotFoundException) {
                    Device.BeginInvokeOnMainThread(() => {
                        context.VerificationError = AppResources.InvalidCredentials;
                    });
                }
                catch (NotAuthorizedException) {
                    Device.BeginInvokeOnMainThread(() => {
                        context.VerificationError = AppResources.InvalidCredentials;
                    });
                }
                catch (UserNotConfirmedException) {
                    Device.BeginInvokeOnMainThread(() => {
                        context.VerificationError = AppResources.UnverifiedAccount;
                        context.VerificationErrorLink = AppResources.VerifyAccount;
                        // An unconfirmed account gets a link that leads to the account
                        // verification page.
                        verificationLinkAction = UserVerification;
                    });
                }
                catch (ExpiredCodeException) {
                    Device.BeginInvokeOnMainThread(() => {
                        context.VerificationError = AppResources.VerificationCodeExpired;
                        context.VerificationErrorLink = AppResources.ResendVerificationCode;
                        verificationLinkAction = ResendVerification;
                    });
                }
                catch (CodeMismatchException) {
                    Device.BeginInvokeOnMainThread(() => {
                        context.VerificationError = AppResources.InvalidVerificationCode;
                        context.VerificationErrorLink = AppResources.ResendVerificationCode;
                        verificationLinkAction = ResendVerification;
                        // A wrong code also empties all six boxes and refocuses the first.
                        ClearCodeEntries();
                    });
                }
                catch (Exception ex) when (ex is TooManyRequestsException || ex is TooManyFailedAttemptsException || ex is LimitExceededException) {
                    Device.BeginInvokeOnMainThread(() => {
                        context.VerificationError = AppResources.AttemptLimitExceeded;
                    });
                }
                catch (Exception ex) {
                    Device.BeginInvokeOnMainThread(() => {
                        context.VerificationError = AppResources.ErrorOccurredTryAgainLater + ": " + ex.Message;
                    });

                    LogUtil.LogException("FailResetPassword2", ex);
                }

                // Runs after the try block whether it succeeded or a catch handled the error, so
                // the loading indicator ends after either outcome.
                Device.BeginInvokeOnMainThread(() => {
                    context.IsLoading = false;
                });
            });
        }

        /// <summary>
        /// Invokes whichever action the last failure set; null means the link currently has no
        /// action.
        /// </summary>
        void VerificationError_OnClicked(object sender, EventArgs e) {
            if (verificationLinkAction != null) {
                verificationLinkAction();
            }
        }

        /// <summary>
        /// These per-box wrappers exist only to supply the index, so one method serves all six
        /// boxes.
        /// </summary>
        void VerCode0_OnTextChanged(object sender, TextChangedEventArgs e) {
            VerCode_OnTextChanged(0, sender, e);
        }

        void VerCode1_OnTextChanged(object sender, TextChangedEventArgs e) {
            VerCode_OnTextChanged(1, sender, e);
        }

        void VerCode2_OnTextChanged(object sender, TextChangedEventArgs e) {
            VerCode_OnTextChanged(2, sender, e);
        }

        void VerCode3_OnTextChanged(object sender, TextChangedEventArgs e) {
            VerCode_OnTextChanged(3, sender, e);
        }

        void VerCode4_OnTextChanged(object sender, TextChangedEventArgs e) {
            VerCode_OnTextChanged(4, sender, e);
        }

        void VerCode5_OnTextChanged(object sender, TextChangedEventArgs e) {
            VerCode_OnTextChanged(5, sender, e);
        }

        void VerCode_OnTextChanged(int index, object sender, TextChangedEventArgs e) {
            var entry = (Entry)sender;

            if (e.NewTextValue != null) {
                // A single character advances focus to the next box, and from the last box to the
                // password field; emptying a box leaves focus where it is.
                if (e.NewTextValue.Length == 1) {
                    if (index < entries.Length - 1) {
                        entries[index + 1].Focus();
                    }
                    else {
                        PasswordEntry.Focus();
                    }
                }

                // For example, a box holding "3" that receives "4" becomes "34" (length 2) and is
                // reverted to "3". The handler is detached during the revert so the revert does
                // not re-enter this method or move focus.
                if (e.NewTextValue.Length > 1) {
                    entry.TextChanged -= entryTextChanges[index];
                    entry.Text = e.OldTextValue;
                    entry.TextChanged += entryTextChanges[index];
                }
            }
        }

        /// <summary>
        /// Pressing Enter in the password field submits when the form is valid; otherwise it moves
        /// to the confirmation field.
        /// </summary>
        void PasswordEntry_Completed(object sender, EventArgs e) {
            if (((ResetPasswordViewModel)BindingContext).OKEnabled) {
                // Null sender and arguments are passed because OK_OnClicked uses neither.
                OK_OnClicked(null, null);
            }
            else {
                ConfirmPasswordEntry.Focus();
            }
        }

        /// <summary>
        /// When the form is not valid, completing the confirmation field does nothing.
        /// </summary>
        void ConfirmPasswordEntry_Completed(object sender, EventArgs e) {
            if (((ResetPasswordViewModel)BindingContext).OKEnabled) {
                OK_OnClicked(null, null);
            }
        }

        /// <summary>
        /// Replaces this page with the verification page for the same origin.
        /// </summary>
        void UserVerification() {
            Navigation.PushAsync(new AuthVerificationPage(origin));

            Navigation.RemovePage(this);
        }

        /// <summary>
        /// Resets the error state the same way OK_OnClicked does, then checks the email address
        /// before resending.
        /// </summary>
        void ResendVerification() {
            VerificationError.TextColor = FormsConstants.WorkoutRed;

            var context = (ResetPasswordViewModel)BindingContext;

            context.VerificationError = string.Empty;
            context.VerificationErrorLink = string.Empty;
            verificationLinkAction = null;
            context.IsLoading = true;

            if (!context.EmailAddress.IsValidEmail()) {
                context.VerificationError = AppResources.InvalidEmail;
                context.IsLoading = false;
                return;
            }

            // The resend work runs on a background task, like the confirm call.
            Task.Run(ResendAction);
        }

        /// <summary>
        /// Each blanked box raises TextChanged with empty text, which moves no focus, so focus ends
        /// on the first box.
        /// </summary>
        void ClearCodeEntries() {
            VerCode0.Text = string.Empty;
            VerCode1.Text = string.Empty;
            VerCode2.Text = string.Empty;
            VerCode3.Text = string.Empty;
            VerCode4.Text = string.Empty;
            VerCode5.Text = string.Empty;
            VerCode0.Focus();
        }
    }
}
