/*
 * Records a completed in-app purchase in the settings and commits it. Both the validation time and
 * the purchase time get the current UTC tick count. A PremiumCreateRequest built from the purchase
 * is serialized to JSON and stored as the receipt string.
 */
using System;
using System.Threading.Tasks;
using FenbeVel.BaseFormsLibrary.Models.Purchase;
using FenbeVel.FitMate.Forms.ServerModels;
using Xamarin.Forms;
using Newtonsoft.Json;

namespace FenbeVel.FitMate.Forms.ViewModels
{
    public class PurchaseViewModel : AServiceViewModel
    {
        public async Task SetPremiumValues(InAppBillingPurchase purchase)
        {
            var settings = await settingsRepo.GetAsync();
            // Both timestamps come from one DateTime.UtcNow read, so the purchase date and the
            // last validation time are always identical.
            settings.LastReceiptValidateTick = DateTime.UtcNow.Ticks;
            settings.PurchaseDateTick = settings.LastReceiptValidateTick;
            // The request starts with iOS values; the purchase token becomes Receipt and the
            // purchase Id becomes TransactionId.
            var premiumCreateRequest = new PremiumCreateRequest
            {
                BundleId = "com.ralsavan.ios.FitMate",
                ProductId = purchase.ProductId,
                Platform = "ios",
                Receipt = purchase.PurchaseToken,
                TransactionId = purchase.Id
            };
            // Only Android replaces the platform and bundle id; any other runtime platform keeps
            // the iOS values.
            if (Device.RuntimePlatform == Device.Android)
            {
                premiumCreateRequest.Platform = "android";
                premiumCreateRequest.BundleId = "com.fenbevel.fitmate";
            }

            // The JSON is assigned before CommitPremiumInfo is awaited.
            settings.PremiumReceiptString = JsonConvert.SerializeObject(premiumCreateRequest);
            await settings.CommitPremiumInfo();
        }
    }
}
