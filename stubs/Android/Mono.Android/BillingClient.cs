// Stand-in for Android.BillingClient.Api (Xamarin.Android.Google.BillingClient, Play Billing): the store always
// answers unpaid. The account owns no purchase; a product asked for is listed as the store lists it; a purchase flow
// ends cancelled by the user (or "already owned"). Only a test's own call to BillingClient.AddPurchase puts a purchase in,
// into the account of the phone running now (each data folder is a phone with its own account).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.BillingClient.Api
{
    public enum BillingResponseCode
    {
        ServiceTimeout = -3,
        FeatureNotSupported = -2,
        ServiceDisconnected = -1,
        Ok = 0,
        UserCanceled = 1,
        ServiceUnavailable = 2,
        BillingUnavailable = 3,
        ItemUnavailable = 4,
        DeveloperError = 5,
        Error = 6,
        ItemAlreadyOwned = 7,
        ItemNotOwned = 8
    }

    public enum PurchaseState
    {
        Purchased = 1,
        Pending = 2
    }

    public class BillingResult : Java.Lang.Object
    {
        internal BillingResult(BillingResponseCode code) => ResponseCode = code;

        public BillingResponseCode ResponseCode { get; }
    }

    public interface IPurchasesUpdatedListener
    {
        void OnPurchasesUpdated(BillingResult billingResult, IList<Purchase> purchases);
    }

    public class Purchase : Java.Lang.Object
    {
        public string OrderId { get; internal set; }
        public string PurchaseToken { get; internal set; }
        public string Sku { get; internal set; }
        public long PurchaseTime { get; internal set; }
        public PurchaseState PurchaseState { get; internal set; }
        public bool IsAcknowledged { get; internal set; }
        public bool IsAutoRenewing => false;
        public string DeveloperPayload => string.Empty;

        public class PurchasesResult : Java.Lang.Object
        {
            public int ResponseCode { get; internal set; }
            public IList<Purchase> PurchasesList { get; internal set; }
        }
    }

    public class SkuDetails : Java.Lang.Object
    {
        public string Sku { get; internal set; }
        public string Title { get; internal set; }
        public string Description { get; internal set; }
        public string Price { get; internal set; }
        public long PriceAmountMicros { get; internal set; }
        public string PriceCurrencyCode { get; internal set; }
    }

    public class SkuDetailsParams : Java.Lang.Object
    {
        internal IList<string> Skus;

        public static Builder NewBuilder() => new Builder();

        public class Builder : Java.Lang.Object
        {
            readonly SkuDetailsParams built = new SkuDetailsParams();

            public Builder SetSkusList(IList<string> skusList)
            {
                built.Skus = skusList;
                return this;
            }

            public Builder SetType(string type) => this;

            public SkuDetailsParams Build() => built;
        }
    }

    public class QuerySkuDetailsResult
    {
        public BillingResult Result { get; internal set; }
        public IList<SkuDetails> SkuDetails { get; internal set; }
    }

    public class BillingFlowParams : Java.Lang.Object
    {
        internal SkuDetails SkuDetails;

        public static Builder NewBuilder() => new Builder();

        public class Builder : Java.Lang.Object
        {
            readonly BillingFlowParams built = new BillingFlowParams();

            public Builder SetSkuDetails(SkuDetails skuDetails)
            {
                built.SkuDetails = skuDetails;
                return this;
            }

            public BillingFlowParams Build() => built;
        }
    }

    public class AcknowledgePurchaseParams : Java.Lang.Object
    {
        internal string PurchaseToken;

        public static Builder NewBuilder() => new Builder();

        public class Builder : Java.Lang.Object
        {
            readonly AcknowledgePurchaseParams built = new AcknowledgePurchaseParams();

            public Builder SetPurchaseToken(string purchaseToken)
            {
                built.PurchaseToken = purchaseToken;
                return this;
            }

            public AcknowledgePurchaseParams Build() => built;
        }
    }

    public class BillingClient : Java.Lang.Object
    {
        static readonly Dictionary<string, List<Purchase>> accounts = new Dictionary<string, List<Purchase>>();
        static readonly HashSet<IPurchasesUpdatedListener> listeners = new HashSet<IPurchasesUpdatedListener>();
        IPurchasesUpdatedListener listener;

        public bool IsReady { get; private set; }

        public static class SkuType
        {
            public const string Inapp = "inapp";
        }

        public static Builder NewBuilder(Context context) => new Builder();

        public class Builder : Java.Lang.Object
        {
            readonly BillingClient built = new BillingClient();

            public Builder EnablePendingPurchases() => this;

            public Builder SetListener(IPurchasesUpdatedListener listener)
            {
                built.listener = listener;
                return this;
            }

            /// <summary>
            /// Builds without a listener or without EnablePendingPurchases, where Play Billing's
            /// Build throws IllegalArgumentException when either is missing.
            /// </summary>
            public BillingClient Build() => built;
        }

        // The test hook: the user's account now owns this product (bought elsewhere); the app is told through its listener.
        public static Purchase AddPurchase(string sku)
        {
            var purchase = new Purchase
            {
                OrderId = "GPA." + Guid.NewGuid().ToString("N").Substring(0, 16),
                PurchaseToken = Guid.NewGuid().ToString("N"),
                Sku = sku,
                PurchaseTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                PurchaseState = PurchaseState.Purchased
            };
            lock (accounts)
                Account().Add(purchase);
            foreach (var l in Listeners())
                Looper.Post(() => l.OnPurchasesUpdated(new BillingResult(BillingResponseCode.Ok), new List<Purchase> { purchase }));
            return purchase;
        }

        /// <summary>
        /// Connects at once with Ok, never failing or disconnecting as the store can. The client's
        /// listener joins a process-wide set that AddPurchase calls, and nothing here takes it out.
        /// </summary>
        public Task<BillingResult> StartConnectionAsync()
        {
            IsReady = true;
            lock (listeners)
                listeners.Add(listener);
            return Task.FromResult(new BillingResult(BillingResponseCode.Ok));
        }

        public Task<QuerySkuDetailsResult> QuerySkuDetailsAsync(SkuDetailsParams skuDetailsParams)
        {
            // Every SKU asked for gets the same details, 2990000 micros in USD, even one the store
            // does not list, where Play Billing leaves unknown SKUs out of the result.
            var details = skuDetailsParams.Skus.Select(sku => new SkuDetails
            {
                Sku = sku,
                Title = "FitMate Premium (FitMate)",
                Description = "FitMate Premium",
                Price = "$2.99",
                PriceAmountMicros = 2990000,
                PriceCurrencyCode = "USD"
            }).ToList();
            return Task.FromResult(new QuerySkuDetailsResult { Result = new BillingResult(BillingResponseCode.Ok), SkuDetails = details });
        }

        public BillingResult LaunchBillingFlow(Activity activity, BillingFlowParams @params)
        {
            var sku = @params.SkuDetails.Sku;
            var code = Owned().Any(p => p.Sku == sku) ? BillingResponseCode.ItemAlreadyOwned : BillingResponseCode.UserCanceled;
            Shown.Line("billing", sku + ": " + code);
            Looper.Post(() => listener.OnPurchasesUpdated(new BillingResult(code), null));
            return new BillingResult(BillingResponseCode.Ok);
        }

        /// <summary>
        /// The SKU type is ignored; the list is a copy of the current phone's purchases,
        /// acknowledged or not.
        /// </summary>
        public Purchase.PurchasesResult QueryPurchases(string skuType) =>
            new Purchase.PurchasesResult { ResponseCode = (int)BillingResponseCode.Ok, PurchasesList = Owned() };

        public Task<BillingResult> AcknowledgePurchaseAsync(AcknowledgePurchaseParams @params)
        {
            var purchase = Owned().FirstOrDefault(p => p.PurchaseToken == @params.PurchaseToken);
            if (purchase != null)
                purchase.IsAcknowledged = true;
            return Task.FromResult(new BillingResult(purchase != null ? BillingResponseCode.Ok : BillingResponseCode.ItemNotOwned));
        }

        static List<Purchase> Owned()
        {
            lock (accounts)
                return Account().ToList();
        }

        static List<Purchase> Account()
        {
            var phone = Environment.GetEnvironmentVariable("HOME") ?? "";
            if (!accounts.TryGetValue(phone, out var purchases))
                accounts[phone] = purchases = new List<Purchase>();
            return purchases;
        }

        static List<IPurchasesUpdatedListener> Listeners()
        {
            lock (listeners)
                return listeners.ToList();
        }
    }
}
