/*
 * Lets the user buy or restore a premium in-app purchase through an injected purchase service.
 * Both button handlers turn on the bound view model's loading flag and run the store call on the
 * main thread. On success they save the purchase into the view model, set MainPage.ReloadPremium
 * and close the modal. Failures show an alert, except user cancellations, which are silent. On
 * Android the service is initialised whenever the page appears.
 */
using System;
using System.Linq;
using FenbeVel.BaseFormsLibrary.Models.Purchase;
using FenbeVel.BaseFormsLibrary.Services;
using FenbeVel.BaseFormsLibrary.Utils;
using FenbeVel.FitMate.Forms.Resources;
using FenbeVel.FitMate.Forms.ViewModels;
using Xamarin.Forms;

namespace FenbeVel.FitMate.Forms.Views
{
    public partial class PurchasePage : ContentPage
    {
        /// <summary>
        /// Resolved once in the constructor and shared by OnAppearing and both button handlers.
        /// </summary>
        private readonly IPurchaseService purchaseService;

        public PurchasePage(string title, string message, bool closeVisible)
        {
            InitializeComponent();
            Title = title;
            purchaseService = DependencyService.Get<IPurchaseService>();

            // A null, empty or whitespace message leaves the Message label with the text set by
            // InitializeComponent.
            if (!string.IsNullOrWhiteSpace(message))
            {
                Message.Text = message;
            }

            CloseButton.IsVisible = closeVisible;
        }

        protected override void OnAppearing()
        {
            LogUtil.LogEvent("PurchasePage", null, true);

            // Init is queued with BeginInvokeOnMainThread and not awaited, so base.OnAppearing
            // runs without waiting for Init to complete.
            if (Device.RuntimePlatform == Device.Android)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await purchaseService.Init();
                });
            }

            base.OnAppearing();
        }

        private void Close_OnClicked(object sender, EventArgs e)
        {
            Navigation.PopModalAsync();
        }

        private void GetPremium_OnClicked(object sender, EventArgs e)
        {
            // The cast requires BindingContext to be a PurchaseViewModel; any other non-null type
            // throws InvalidCastException before loading is turned on.
            var vm = (PurchaseViewModel) BindingContext;
            vm.IsLoading = true;

            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    var inAppBillingPurchase = await purchaseService.PurchaseAsync();

                    // A purchase with no token is treated like no purchase, so SetPremiumValues is
                    // skipped.
                    if (inAppBillingPurchase == null || string.IsNullOrWhiteSpace(inAppBillingPurchase.PurchaseToken))
                    {
                        LogUtil.LogEvent("IAPPurchaseNull");
                        DisplayAlert(AppResources.Error, 
                            AppResources.IAPError + ". " + AppResources.TryAgainLaterOrContactSupport, 
                            AppResources.OK);

                        vm.IsLoading = false;
                        return;
                    }

                    // Premium values are saved before ReloadPremium is set and the page is popped.
                    await vm.SetPremiumValues(inAppBillingPurchase);

                    MainPage.ReloadPremium = true;

                    Navigation.PopModalAsync();
                }
                catch (InAppBillingPurchaseException inEx)
                {
                    vm.IsLoading = false;

                    // A user cancellation only clears the loading flag; every other store error is
                    // shown together with its message.
                    if (inEx.PurchaseError != PurchaseError.UserCanceled)
                    {
                        DisplayAlert(AppResources.Error,
                            AppResources.IAPError + ": " + inEx.Message + ". " + AppResources.TryAgainLaterOrContactSupport, 
                            AppResources.OK);
                    }
                }
                catch (Exception ex)
                {
                    vm.IsLoading = false;

                    LogUtil.LogException("FailGetPremium", ex);
                    DisplayAlert(AppResources.Error, ex.Message, AppResources.OK);
                }

                // Reached after a success or after either catch block; the early return above
                // clears the flag itself.
                vm.IsLoading = false;
            });
        }

        private void RestorePremium_OnClicked(object sender, EventArgs e)
        {
            var vm = (PurchaseViewModel) BindingContext;
            vm.IsLoading = true;

            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    var inAppBillingPurchases = await purchaseService.RestoreAsync();

                    // A null or empty result leads to the "premium not found" alert; otherwise
                    // only the first restored purchase is applied.
                    if (inAppBillingPurchases != null && inAppBillingPurchases.Any())
                    {
                        await vm.SetPremiumValues(inAppBillingPurchases.First());
                        MainPage.ReloadPremium = true;
                        Navigation.PopModalAsync();
                    }
                    else
                    {
                        LogUtil.LogEvent("IAPRestoreNull");
                        DisplayAlert(AppResources.IAPError, 
                            AppResources.IAPPremiumNotFound + ". " + AppResources.TryAgainLaterOrContactSupport,
                            AppResources.OK);
                    }
                }
                catch (InAppBillingPurchaseException inEx)
                {
                    vm.IsLoading = false;

                    if (inEx.PurchaseError != PurchaseError.UserCanceled)
                    {
                        DisplayAlert(AppResources.Error,
                            AppResources.IAPError + ": " + inEx.Message + ". " + AppResources.TryAgainLaterOrContactSupport, 
                            AppResources.OK);
                    }
                }
                catch (Exception ex)
                {
                    LogUtil.LogException("FailRestorePremium", ex);

                    // Unlike the purchase handler, this catch block does not clear the loading
                    // flag; that happens at the end of the lambda.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        DisplayAlert(AppResources.Error, ex.Message, AppResources.OK);
                    });
                }

                vm.IsLoading = false;
            });
        }
    }
}
