/*
 * Backs the settings screen. It exposes silent mode, the build number and a per-platform ad unit
 * id, and enables buttons from connectivity and loading state. It also handles sign-out and
 * records premium purchases. Platform services are resolved from DependencyService in the
 * constructor. The IsConnected and IsLoading overrides also notify the button-state properties
 * that depend on them.
 */
using System;
using System.Threading.Tasks;
using FenbeVel.BaseFormsLibrary.Models.Purchase;
using FenbeVel.BaseFormsLibrary.Utils;
using FenbeVel.FitMate.Forms.ServerModels;
using FenbeVel.FitMate.Forms.Services;
using FenbeVel.FitMate.Forms.Utils;
using FenbeVel.FitMate.Forms.Resources;
using Xamarin.Forms;
using Newtonsoft.Json;

namespace FenbeVel.FitMate.Forms.ViewModels
{
    public class SettingsViewModel : AServiceViewModel
    {
        readonly IToastService toastService;
        readonly IPlatformSpecificService platformService;

        public SettingsViewModel()
        {
            toastService = DependencyService.Get<IToastService>();
            platformService = DependencyService.Get<IPlatformSpecificService>();
        }

        public bool SilentMode
        {
            // Every read and write goes through settingsRepo.Get() rather than a cached copy.
            get => settingsRepo.Get().SilentMode;
            set {
                if (settingsRepo.Get().SilentMode != value) {
                    // On a change the setter logs the new value, updates and announces it, then
                    // saves on a worker thread without awaiting. The setter therefore returns
                    // before the save finishes, and save errors are not observed here.
                    LogUtil.LogEvent("SilentMode", new System.Collections.Generic.Dictionary<string, string>() {
                        {"NewValue", value.ToString()}
                    }, true);
                    settingsRepo.Get().SilentMode = value;
                    OnPropertyChanged(nameof(SilentMode));
                    Task.Run(async () => {
                        await settingsRepo.SaveSettingsAsync();
                    });
                }
            }
        }

        public string Version => platformService.GetCustomerBuildNumber();

        public override bool IsConnected
        {
            get { return isConnected; }
            set {
                // Also notifies IsSyncButtonEnabled and IsPremiumButtonsEnabled, whose values
                // depend on the connection.
                if (isConnected != value) {
                    isConnected = value;
                    OnPropertyChanged(nameof(IsConnected));
                    OnPropertyChanged(nameof(IsSyncButtonEnabled));
                    OnPropertyChanged(nameof(IsPremiumButtonsEnabled));
                }
            }
        }

        public override bool IsLoading
        {
            get { return isLoading; }
            set {
                if (isLoading != value)
                {
                    isLoading = value;
                    OnPropertyChanged(nameof(IsLoading));
                    OnPropertyChanged(nameof(IsPremiumButtonsEnabled));
                }
            }
        }

        /// <summary>
        /// Example: connected but loading gives false; disconnected gives false whether or not it
        /// is loading.
        /// </summary>
        public bool IsPremiumButtonsEnabled => IsConnected && !IsLoading;

        

        public string AdId
        {
            // iOS gets one id and every other runtime platform gets the other.
            get => Device.RuntimePlatform == Device.iOS
                ? "ca-app-pub-0000000000000000/1111111111"
                : "ca-app-pub-0000000000000000/2222222222";
        }

        /// <summary>
        /// Shadows are cleared first, then the account data. The notifications then refresh every
        /// bound property that depends on sign-in state.
        /// </summary>
        public async Task SignOut()
        {
            await shadowRepo.ClearShadows();
            var settings = await settingsRepo.GetAsync();
            await settings.ClearUserAccountAsync();
            OnPropertyChanged(nameof(SignInUser));
            OnPropertyChanged(nameof(IsSignedOut));
            OnPropertyChanged(nameof(LastSyncString));
            OnPropertyChanged(nameof(IsSyncButtonEnabled));
        }

        /// <summary>
        /// Records the purchase with the same steps as PurchaseViewModel.SetPremiumValues, then
        /// raises IsPremium so premium-dependent bindings refresh.
        /// </summary>
        public async Task SetPremiumValues(InAppBillingPurchase purchase)
        {
            var settings = await settingsRepo.GetAsync();
            settings.LastReceiptValidateTick = DateTime.UtcNow.Ticks;
            settings.PurchaseDateTick = settings.LastReceiptValidateTick;
            var premiumCreateRequest = new PremiumCreateRequest
            {
                BundleId = "com.ralsavan.ios.FitMate",
                ProductId = purchase.ProductId,
                Platform = "ios",
                Receipt = purchase.PurchaseToken,
                TransactionId = purchase.Id
            };

            if (Device.RuntimePlatform == Device.Android)
            {
                premiumCreateRequest.Platform = "android";
                premiumCreateRequest.BundleId = "com.fenbevel.fitmate";
            }
            settings.PremiumReceiptString = JsonConvert.SerializeObject(premiumCreateRequest);
            await settings.CommitPremiumInfo();
            OnPropertyChanged(nameof(IsPremium));
        }
    }
}
