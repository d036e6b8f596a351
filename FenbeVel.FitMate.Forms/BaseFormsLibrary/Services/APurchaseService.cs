using System.Collections.Generic;
using System.Threading.Tasks;
using FenbeVel.BaseFormsLibrary.Models.Purchase;

namespace FenbeVel.BaseFormsLibrary.Services
{
    // the store's purchase of the app's one product; the platform's service talks to the store, the app names the product
    public abstract class APurchaseService : IPurchaseService
    {
        /// <summary>
        /// left for subclasses to fill from the store; nothing in this class sets it
        /// </summary>
        protected InAppBillingProduct productInfo;

        /// <summary>
        /// each app names its one product and its default details; the store calls are left to the
        /// platform subclass
        /// </summary>
        protected abstract string GetProductId();
        protected abstract InAppBillingProduct GetDefaultProduct();

        public abstract Task Init();
        public abstract void Cleanup();
        public abstract bool IsAuthorizedForPayments();
        public abstract Task<InAppBillingProduct> GetProductInfoAsync();
        public abstract Task<InAppBillingPurchase> PurchaseAsync();
        public abstract Task<IEnumerable<InAppBillingPurchase>> RestoreAsync();
    }
}
