/*
 * The app's store contract: set-up, clean-up, a payment permission check, product details, a
 * purchase, and a restore of earlier purchases.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using FenbeVel.BaseFormsLibrary.Models.Purchase;

namespace FenbeVel.BaseFormsLibrary.Services
{
    public interface IPurchaseService
    {
        Task Init();
        void Cleanup();
        bool IsAuthorizedForPayments();
        Task<InAppBillingProduct> GetProductInfoAsync();
        Task<InAppBillingPurchase> PurchaseAsync();
        Task<IEnumerable<InAppBillingPurchase>> RestoreAsync();
    }
}
