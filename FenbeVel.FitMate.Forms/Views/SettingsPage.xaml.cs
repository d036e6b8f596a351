/*
 * Code-behind for the settings screen that turns button taps into navigation, external links,
 * privacy consent prompts, account actions, data sync and in-app purchases. Two services are
 * resolved once in the constructor: a platform service for consent and build info, and a purchase
 * service for store product lookup, purchase and restore. Account, sync, connectivity and premium
 * state live in the SettingsViewModel. Handlers cast BindingContext to that type and set its flags
 * (IsLoading, IsSyncing, IsConnected), so the binding context must be set before the buttons are
 * used. A consent-status message subscription is added on appearing and removed on disappearing.
 */
using Amazon.CognitoIdentityProvider.Model;
using FenbeVel.BaseFormsLibrary;
using FenbeVel.BaseFormsLibrary.Models.Purchase;
using FenbeVel.BaseFormsLibrary.Services;
using FenbeVel.BaseFormsLibrary.Utils;
using FenbeVel.FitMate.Forms.Models;
using FenbeVel.FitMate.Forms.Repositories;
using FenbeVel.FitMate.Forms.Resources;
using FenbeVel.FitMate.Forms.Services;
using FenbeVel.FitMate.Forms.Utils;
using FenbeVel.FitMate.Forms.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FenbeVel.FitMate.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : NoStatusBarPage
    {
        /// <summary>
        /// Both services are taken from DependencyService in the constructor and reused by every
        /// handler below.
        /// </summary>
        private readonly IPlatformSpecificService platformService;
        private readonly IPurchaseService purchaseService;

        public SettingsPage()
        {
            InitializeComponent();
            // The empty back title applies to the back button of pages pushed from here, while
            // this page itself shows no back button.
            NavigationPage.SetBackButtonTitle(this, string.Empty);
            NavigationPage.SetHasBackButton(this, false);
            platformService = DependencyService.Get<IPlatformSpecificService>();
            purchaseService = DependencyService.Get<IPurchaseService>();
            // Every platform except Android replaces the XAML label of the consent button; Android
            // keeps the XAML text.
            if (Device.RuntimePlatform != Device.Android)
            {
                EditPrivacyConsentButton.Text = "App Tracking Transparency";
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Visibility is checked again each time the page appears, so the button disappears
            // once consent is no longer required.
            EditPrivacyConsentButton.IsVisible = platformService.IsPrivacyConsentRequired();
            // The message sender is the string payload, which reaches ShowConsentStatus as its
            // argument; the matching Unsubscribe in OnDisappearing prevents duplicate handlers
            // when the page reappears.
            MessagingCenter.Subscribe<string>(this, "ShowConsentStatus", ShowConsentStatus);

            if (Device.RuntimePlatform == Device.Android)
            {
                // On Android the purchase service is initialised on every appearance; OnAppearing
                // does not wait for it to finish.
                Device.BeginInvokeOnMainThread(async () => await purchaseService.Init());
            }
        }

        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<string>(this, "ShowConsentStatus");
            base.OnDisappearing();
        }

        private void ShowConsentStatus(string obj)
        {
            // The alert text joins the localized prefix and the payload with ": ".
            DisplayAlert("App Tracking Transparency", AppResources.ATTMessage + ": " + obj, AppResources.OK);
        }

        private void Main_OnClicked(object sender, EventArgs e)
        {
            // Each navigation handler logs an analytics event before pushing a fresh page
            // instance.
            LogUtil.LogEvent("SettingsToMain", null);
            Navigation.PushAsync(new MainPage());
        }
        private void History_OnClicked(object sender, EventArgs e)
        {
            LogUtil.LogEvent("SettingsToHistory", null);
            Navigation.PushAsync(new HistoryPage());
        }

        private void Highscore_OnClicked(object sender, EventArgs e)
        {
            LogUtil.LogEvent("SettingsToHighscore", null);
            Navigation.PushAsync(new HighscorePage());
        }

        private void Export_OnClicked(object sender, EventArgs e)
        {
            LogUtil.LogEvent("SettingsToExport", null);
            Navigation.PushAsync(new ExportPage());
        }

        private void RateThisApp_OnClicked(object sender, EventArgs e)
        {
            // Any platform other than Android gets the App Store review link; Android replaces it
            // with the Play Store page.
            string url = "itms-apps://itunes.apple.com/us/app/fitmate-stopwatch/idYOUR_APP_ID?mt=8&action=write-review";
            if (Device.RuntimePlatform == Device.Android)
                url = "https://play.google.com/store/apps/details?id=YOUR_PACKAGE_NAME";
            Launcher.OpenAsync(new Uri(url));
        }

        private void TnC_OnClicked(object sender, EventArgs e)
        {
            Launcher.OpenAsync(new Uri("https://vendor.example/terms"));
        }

        private void Privacy_OnClicked(object sender, EventArgs e)
        {
            Launcher.OpenAsync(new Uri("https://vendor.example/privacy"));
        }

        private void EditPrivacyConsent_OnClicked(object sender, EventArgs e)
        {
            // make sure it is called on Main Thread
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The form is awaited first so that the visibility check on the next line sees the
                // consent state after the user has answered.
                await platformService.PresentPrivacyConsentForm();
                EditPrivacyConsentButton.IsVisible = platformService.IsPrivacyConsentRequired();
            });
        }

        private void SendFeedback_OnClicked(object sender, EventArgs e)
        {
            // The feedback page is used only when the device has internet and the stored refresh
            // token is valid; otherwise the email fallback builds a subject such as "FitMate iOS
            // 42 feedback:" from the platform and build number, with an empty body.
            Settings settings = DependencyService.Get<ISettingsRepository>().Get();
            if (Connectivity.NetworkAccess == NetworkAccess.Internet
                && settings.UserAccount.IsRefreshTokenValid())
            {
                Navigation.PushAsync(new FeedbackPage());
            }
            else
            {
                DependencyService.Get<IEmailService>().SendEmail("connect@vendor.example",
                    string.Format("FitMate {0} {1} feedback:", Device.RuntimePlatform,
                        DependencyService.Get<IPlatformSpecificService>().GetCustomerBuildNumber()), string.Empty);
            }
        }

        private void SignUp_OnClicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new SignUpPage());
        }

        private void SignOut_OnClicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Confirmation runs on the main thread; sign-out then runs on the thread pool
                // without being awaited, so this handler returns before it completes.
                if (await DisplayAlert(AppResources.Confirmation, AppResources.ConfirmSignOut, AppResources.OK, AppResources.Cancel))
                {
                    Task.Run(async () => await ((SettingsViewModel)BindingContext).SignOut());
                }
            });
        }

        private void SignIn_OnClicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new SignInPage(SignInPageOrigin.Settings, false));
        }

        private void Sync_OnClicked(object sender, EventArgs e)
        {
            // The view model is read here, on the UI thread, so the background task never reads
            // BindingContext itself.
            SettingsViewModel context = (SettingsViewModel)BindingContext;
            // Every change to view-model state from the background task is sent back through
            // BeginInvokeOnMainThread.
            Task.Run(async () =>
            {
                try
                {
                    await context.Sync();
                }
                catch (NotAuthorizedException)
                {
                    // An expired Cognito session sends the user to the sign-in page with a
                    // session-expired message instead of showing an error.
                    Device.BeginInvokeOnMainThread(() =>
                        Navigation.PushAsync(new SignInPage(SignInPageOrigin.Settings,
                            AppResources.YourSessionExpired, false)));
                }
                catch (Exception ex)
                {
                    // Other failures are shown to the user through VerificationError and also
                    // logged.
                    Device.BeginInvokeOnMainThread(() =>
                        context.VerificationError = AppResources.ErrorOccurredTryAgainLater + ": " + ex.Message);
                    LogUtil.LogException("FailSync", ex, null);
                }
                finally
                {
                    // IsSyncing is cleared on every outcome, so the UI never stays in the syncing
                    // state.
                    Device.BeginInvokeOnMainThread(() => context.IsSyncing = false);
                }
            });
        }

        private void ChangePassword_OnClicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new ChangePasswordPage());
        }

        private void InternetRetry_OnClicked(object sender, EventArgs e)
        {
            // The button is disabled during the check, and result starts false, so an exception
            // counts as disconnected; finally stores the result and re-enables the button either
            // way.
            InternetRetry.IsEnabled = false;
            bool result = false;
            try
            {
                result = Connectivity.NetworkAccess == NetworkAccess.Internet;
            }
            catch (Exception ex)
            {
                LogUtil.LogException("FailInternetRetry", ex, null);
            }
            finally
            {
                ((SettingsViewModel)BindingContext).IsConnected = result;
                InternetRetry.IsEnabled = true;
            }
        }

        private void GetPremium_OnClicked(object sender, EventArgs e)
        {
            SettingsViewModel vm = (SettingsViewModel)BindingContext;
            // IsLoading is raised before the dispatch and cleared at the end of the block on every
            // path; the catch blocks clear it earlier as well.
            vm.IsLoading = true;
            Device.BeginInvokeOnMainThread(async () =>
            {
                InAppBillingProduct product = await purchaseService.GetProductInfoAsync();
                // With description "Remove ads" and price "$1.99" the message becomes "Remove
                // ads.\n$1.99"; a blank price leaves only the description.
                string message = string.IsNullOrWhiteSpace(product.LocalizedPrice) ? product.Description :
                    product.Description + ".\n" + product.LocalizedPrice;
                if (await DisplayAlert(product.Name, message, AppResources.OK, AppResources.Cancel))
                {
                    try
                    {
                        InAppBillingPurchase purchase = await purchaseService.PurchaseAsync();
                        // A null purchase or a blank token counts as failure, so SetPremiumValues
                        // only receives a purchase that carries a token.
                        if (purchase == null || string.IsNullOrWhiteSpace(purchase.PurchaseToken))
                        {
                            LogUtil.LogEvent("IAPPurchaseNull", null);
                            DisplayAlert(AppResources.Error, AppResources.IAPError + ". " + AppResources.TryAgainLaterOrContactSupport, AppResources.OK);
                        }
                        else
                        {
                            await vm.SetPremiumValues(purchase);
                        }
                    }
                    catch (InAppBillingPurchaseException ex)
                    {
                        vm.IsLoading = false;
                        // A cancellation by the user ends the flow silently; every other billing
                        // error is shown with its message.
                        if (ex.PurchaseError != PurchaseError.UserCancelled)
                        {
                            DisplayAlert(AppResources.Error, AppResources.IAPError + ": " + ex.Message + ". " +
                                AppResources.TryAgainLaterOrContactSupport, AppResources.OK);
                        }
                    }
                    catch (Exception ex)
                    {
                        vm.IsLoading = false;
                        LogUtil.LogException("FailGetPremium", ex, null);
                        DisplayAlert(AppResources.Error, ex.Message, AppResources.OK);
                    }
                }
                vm.IsLoading = false;
            });
        }

        private void RestorePremium_OnClicked(object sender, EventArgs e)
        {
            SettingsViewModel vm = (SettingsViewModel)BindingContext;
            vm.IsLoading = true;
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    // A non-empty result grants premium from its first purchase only; a null or
                    // empty result shows the not-found alert.
                    System.Collections.Generic.IEnumerable<InAppBillingPurchase> purchases = await purchaseService.RestoreAsync();
                    if (purchases != null && purchases.Any())
                    {
                        await vm.SetPremiumValues(purchases.First());
                    }
                    else
                    {
                        LogUtil.LogEvent("IAPRestoreNull", null);
                        DisplayAlert(AppResources.IAPError, AppResources.IAPPremiumNotFound + ". " + AppResources.TryAgainLaterOrContactSupport,
                            AppResources.OK);
                    }
                }
                catch (InAppBillingPurchaseException ex)
                {
                    vm.IsLoading = false;
                    // As in GetPremium, user cancellation produces no alert.
                    if (ex.PurchaseError != PurchaseError.UserCancelled)
                    {
                        DisplayAlert(AppResources.Error, AppResources.IAPError + ": " + ex.Message + ". " +
                            AppResources.TryAgainLaterOrContactSupport, AppResources.OK);
                    }
                }
                catch (Exception ex)
                {
                    LogUtil.LogException("FailRestorePremium", ex, null);
                    // Unexpected restore errors are logged and then shown through a further
                    // main-thread dispatch.
                    Device.BeginInvokeOnMainThread(() => DisplayAlert(AppResources.Error, ex.Message, AppResources.OK));
                }
                vm.IsLoading = false;
            });
        }
    }
}
