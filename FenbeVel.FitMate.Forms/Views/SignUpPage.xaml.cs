/*
 * Code-behind for the sign-up screen, which checks the entered email and passwords and then
 * registers the account through the injected AWS service on a background task. UI updates from
 * that task are marshalled back to the main thread. A successful sign-up replaces this page with
 * the verification page. If the address is already registered, the page prepares a sign-in page
 * that the error link can open later.
 */
using Amazon.CognitoIdentityProvider.Model;
using Amazon.Runtime;
using FenbeVel.BaseFormsLibrary.Utils;
using FenbeVel.FitMate.Forms.Repositories;
using FenbeVel.FitMate.Forms.Resources;
using FenbeVel.FitMate.Forms.Services;
using FenbeVel.FitMate.Forms.Utils;
using FenbeVel.FitMate.Forms.ViewModels;
using System;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace FenbeVel.FitMate.Forms.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignUpPage : ContentPage {
        private readonly IAWSService awsService;
        /// <summary>
        /// Set only when sign-up fails because the address is taken; otherwise it stays null, so
        /// the error link does nothing.
        /// </summary>
        private ContentPage verificationLinkPage = null;

        protected readonly ISettingsRepository settingsRepo;

        public SignUpPage() {
            InitializeComponent();
            NavigationPage.SetBackButtonTitle(this, string.Empty);

            awsService = DependencyService.Get<IAWSService>();
            settingsRepo = DependencyService.Get<ISettingsRepository>();
        }
        /// <summary>
        /// Checks run in order and stop at the first failure: email format, then password length,
        /// then confirmation match. So a short password that also mismatches reports only the
        /// length error.
        /// </summary>
        private void OK_OnClicked(object sender, EventArgs e) {
            var context = (SignUpViewModel)BindingContext;
            // Error text, the link and any stored link target are cleared first, so messages and
            // pages from an earlier attempt don't carry over.
            context.VerificationError = string.Empty;
            context.VerificationErrorLink = string.Empty;
            verificationLinkPage = null;
            context.IsLoading = true;

            if (!context.EmailAddress.IsValidEmail()) {
                context.VerificationError = AppResources.InvalidEmail;
                context.IsLoading = false;
                return;
            } else if (string.IsNullOrWhiteSpace(context.Password) || context.Password.Length < Constants.MIN_PASSWORD_LENGTH) {
                context.VerificationError = AppResources.InvalidPasswordLength;
                context.IsLoading = false;
                return;
            } else if (!string.Equals(context.Password, context.ConfirmPassword, StringComparison.Ordinal)) {
                context.VerificationError = AppResources.MismatchPassword;
                context.IsLoading = false;
                return;
            }

            // The sign-up call runs without being awaited, so the handler returns at once. Every
            // change to the bound view model is therefore posted to the main thread.
            _ = Task.Run(async () => {
                try {
                    var response = await awsService.SignUp(context.EmailAddress, context.Password);
                    Device.BeginInvokeOnMainThread(() => {
                        context.IsLoading = false;
                        if (response.HttpStatusCode == HttpStatusCode.OK) {
                            // Pushing and then removing this page takes sign-up out of the back
                            // stack, so going back from verification skips it.
                            Navigation.PushAsync(new AuthVerificationPage(SignInPageOrigin.Settings));
                            Navigation.RemovePage(this);
                        } else {
                            context.VerificationError = AppResources.RequestFailedHttpCode + response.HttpStatusCode.ToString();
                            LogUtil.LogEvent("FailSignUp", response.ResponseMetadata.Metadata, true);
                        }
                    });
                }
                catch (UsernameExistsException) {
                    Device.BeginInvokeOnMainThread(() => {
                        context.VerificationError = AppResources.EmailAddressAlreadyUsed;
                        context.VerificationErrorLink = AppResources.SignIn2;
                        verificationLinkPage = new SignInPage(SignInPageOrigin.Settings, false);
                    });
                }
                catch (Exception ex) {
                    Device.BeginInvokeOnMainThread(() => {
                        context.VerificationError = AppResources.ErrorOccurredTryAgainLater + ": " + ex.Message;
                    });
                    LogUtil.LogException("FailSignUp", ex);
                }
                // Runs after either catch block, which is what clears the loading indicator on
                // failures.
                Device.BeginInvokeOnMainThread(() => {
                    context.IsLoading = false;
                });
            });
        }
        private void TnC_OnClicked(object sender, EventArgs e) => Launcher.OpenAsync(new Uri("https://vendor.example/terms"));
        private void Privacy_OnClicked(object sender, EventArgs e) => Launcher.OpenAsync(new Uri("https://vendor.example/privacy"));
        /// <summary>
        /// Does something only after a "username exists" failure; it swaps this page for the stored
        /// sign-in page.
        /// </summary>
        private void VerificationError_OnClicked(object sender, EventArgs e) {
            if (verificationLinkPage != null) {
                Navigation.PushAsync(verificationLinkPage);
                Navigation.RemovePage(this);
            }
        }
    }
}
