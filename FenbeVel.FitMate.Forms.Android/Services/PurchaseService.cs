/*
 * Gives the shared Android purchase base the one Google Play product id and the default product
 * from Constants. On initialization it builds the billing client for that same id.
 */
using FenbeVel.BaseDroidLibrary.Services;
using FenbeVel.BaseDroidLibrary.Services.Purchase;
using FenbeVel.BaseFormsLibrary.Models.Purchase;
using FenbeVel.FitMate.Forms.Utils;

namespace FenbeVel.FitMate.Forms.Droid.Services
{
    // FitMate Premium on Google Play
    public class PurchaseService : ADroidPurchaseService
    {
        private const string PREMIUM_SKU = "fitmate_premium";

        protected override void InitInternal()
        {
            client = new IABClient(GetProductId());
        }

        protected override string GetProductId() => PREMIUM_SKU;

        protected override InAppBillingProduct GetDefaultProduct() => Constants.DefaultProduct;
    }
}
