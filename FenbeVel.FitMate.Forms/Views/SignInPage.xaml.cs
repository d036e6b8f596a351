/*
 * Runs the sign-in screen: it checks the email and password held in the bound SignInViewModel,
 * then signs in through IAWSService on a background task. On success it syncs data and replaces
 * itself in the navigation stack with a page chosen from the origin. The OK button and the
 * Completed events of both entries share the same steps: clear the errors, show loading, drop any
 * stored verification page, then start SignInAsync. Work on the background task reaches the UI
 * through Device.BeginInvokeOnMainThread. Each sign-in failure becomes a message, and an
 * unconfirmed account also gets a verification page that the error link opens.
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
    public partial class SignInPage : ContentPage
    {
        /// <summary>
        /// Resolved from DependencyService in the constructor and used only by SignInAsync to
        /// perform the sign-in.
        /// </summary>
        private readonly IAWSService awsService;
        
        /// <summary>
        /// Set only when sign-in fails with UserNotConfirmedException. Each new attempt clears it
        /// so an old link cannot open. While it is null, tapping the error link does nothing.
        /// </summary>
        private ContentPage verificationLinkPage;
        
        /// <summary>
        /// Chooses the page shown after a successful sign-in and whether a current workout is
        /// picked. It is also passed on to the forgotten-password and verification pages.
        /// </summary>
        private readonly SignInPageOrigin origin;

        /// <summary>
        /// Chains to the full constructor with no navigation instruction.
        /// </summary>
        public SignInPage(
            SignInPageOrigin origin,
            bool guestButtonVisible) : this(origin, null, guestButtonVisible)
        {
        }

        public SignInPage(
            SignInPageOrigin origin,
            string navInstruction,
            bool guestButtonVisible)
        {
            InitializeComponent();

            // The cast relies on InitializeComponent having set a SignInViewModel as the
            // BindingContext, so it must stay after that call.
            var vm = (SignInViewModel) BindingContext;

            vm.GuestButtonVisible = guestButtonVisible;
            vm.NavigationInstruction = navInstruction;

            this.origin = origin;

            // Gives pages pushed from here an empty back-button title.
            NavigationPage.SetBackButtonTitle(this, string.Empty);

            this.awsService = DependencyService.Get<IAWSService>();

            EmailEntry.Completed += EmailEntry_Completed;
            PasswordEntry.Completed += PasswordEntry_Completed;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        private void OK_OnClicked(object sender, EventArgs e)
        {
            var vm = (SignInViewModel) BindingContext;        
            vm.VerificationError = string.Empty;
            vm.VerificationErrorLink = string.Empty;
            // Loading is shown before validation, so the invalid-input branch below must turn it
            // off again.
            vm.IsLoading = true;
            
            verificationLinkPage = null;

            // Bad input is rejected here without contacting the service. A password shorter than
            // MIN_PASSWORD_LENGTH gets the same InvalidCredentials message as a wrong password.
            if (!vm.EmailAddress.IsValidEmail()
                || string.IsNullOrWhiteSpace(vm.Password)
                || vm.Password.Length < Constants.MIN_PASSWORD_LENGTH)
            {
                vm.VerificationError = AppResources.InvalidCredentials;
                vm.IsLoading = false;

                return;
            }

            // Runs sign-in off the UI thread, which is why SignInAsync sends its view-model
            // updates back through the main thread.
            Task.Run(SignInAsync);
        }

        private void VerificationError_OnClicked(object sender, EventArgs e)
        {
            if (verificationLinkPage != null)
            {
                // Pushes the verification page and then removes this page, so going back skips the
                // sign-in screen.
                Navigation.PushAsync(verificationLinkPage);
                Navigation.RemovePage(this);
            }
        }

        private void ForgetPassword_OnClicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new ForgetPasswordPage(origin));
        }

        private void EmailEntry_Completed(object sender, EventArgs e)
        {
            var context = (SignInViewModel) BindingContext;

            // Pressing enter in the email field moves focus to the password field until the
            // password is long enough. With a valid password but an invalid email, nothing happens
            // and no error is shown.
            if (string.IsNullOrWhiteSpace(context.Password)
                || context.Password.Length < Constants.MIN_PASSWORD_LENGTH)
            {
                PasswordEntry.Focus();
                return;
            }
            
            if (context.EmailAddress.IsValidEmail())
            {
                context.VerificationError = string.Empty;
                context.VerificationErrorLink = string.Empty;
                context.IsLoading = true;
                
                verificationLinkPage = null;

                Task.Run(SignInAsync);
            }
        }

        private void PasswordEntry_Completed(object sender, EventArgs e)
        {
            var context = (SignInViewModel) BindingContext;

            // Signs in only when both fields pass the same checks as the OK button. Otherwise it
            // stays silent.
            if (context.EmailAddress.IsValidEmail()
                && !string.IsNullOrWhiteSpace(context.Password)
                && context.Password.Length>=Constants.MIN_PASSWORD_LENGTH)
            {
                context.VerificationError = string.Empty;
                context.VerificationErrorLink = string.Empty;
                context.IsLoading = true;
                
                verificationLinkPage = null;

                Task.Run(SignInAsync);
            }
        }

        private void SignUp_OnClicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new SignUpPage(), true);
        }

        private void ContinueGuest_OnClicked(object sender, EventArgs e)
        {
            // Guest mode simply returns to the page that opened sign-in.
            Navigation.PopAsync();
        }

        private async Task SignInAsync()
        {
            var context = (SignInViewModel) BindingContext;

            context.ButtonsEnabled = false;

            try
            {
                // Cognito failures thrown here are mapped to messages by the catch blocks below.
                await awsService.SignIn(context.EmailAddress, context.Password);

                // Loading is cleared before the sync starts. IsSyncing is reset only in the final
                // block at the end of the method.
                Device.BeginInvokeOnMainThread(() =>
                {
                    context.IsLoading = false;
                });

                await context.Sync();
                
                var currentWorkoutAvailable = true;
                
                // Only the MainPage origin checks for a current workout. Every other origin keeps
                // true and goes straight to its destination.
                if (origin == SignInPageOrigin.MainPage)
                { 
                    currentWorkoutAvailable = await context.PickCurrentWorkoutAndSetDBVersion();
                }
                
                // When no current workout is available, the user is sent to the first-run workout
                // setup instead.
                if (currentWorkoutAvailable)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // The MainPage and Home origins lead to MainPage and Settings leads to
                        // SettingsPage. Any other origin goes to HighscorePage.
                        if (origin == SignInPageOrigin.MainPage
                            || origin == SignInPageOrigin.Home)
                        {
                            Navigation.PushAsync(new MainPage());
                        }
                        else if (origin == SignInPageOrigin.Settings)
                        {
                            Navigation.PushAsync(new SettingsPage());
                        }
                        else
                        {
                            Navigation.PushAsync(new HighscorePage());
                        }

                        Navigation.RemovePage(this);
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Navigation.PushAsync(new SecondSetupPage(WorkoutSetupPageOrigin.FirstRun));
                        Navigation.RemovePage(this);
                    });
                }
            }
            catch (UserNotFoundException)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    context.VerificationError = AppResources.InvalidCredentials;   
                });
            }
            catch (NotAuthorizedException)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    context.VerificationError = AppResources.InvalidCredentials;
                });
            }
            catch (UserNotConfirmedException)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    context.VerificationError = AppResources.UnverifiedAccount;
                    context.VerificationErrorLink = AppResources.VerifyAccount;
                    
                    // Built on the main thread and opened later, when the user taps the error
                    // link.
                    verificationLinkPage = new AuthVerificationPage(origin);
                });
            }
            catch (Exception ex) when (
                ex is TooManyRequestsException
                || ex is TooManyFailedAttemptsException
                || ex is LimitExceededException)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    context.VerificationError = AppResources.AttemptLimitExceeded;
                });
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    context.VerificationError = $"{AppResources.ErrorOccurredTryAgainLater}: {ex.Message}";
                });

                // Only unexpected exceptions are logged. Credential and limit errors are expected
                // and only shown to the user.
                LogUtil.LogException("FailSignIn", ex, null, true);
            }
            
            // Runs after success and after every caught failure, so the buttons are always enabled
            // again and the indicators cleared.
            Device.BeginInvokeOnMainThread(() =>
            {
                context.IsLoading = false;
                context.IsSyncing = false;
                context.ButtonsEnabled = true;
            });
        }
    }
}
