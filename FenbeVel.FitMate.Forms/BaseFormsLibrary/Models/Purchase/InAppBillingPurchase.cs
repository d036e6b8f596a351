/*
 * One store purchase as PurchaseAsync and RestoreAsync return it: ids, purchase token, UTC
 * transaction time, renewal and acknowledgement flags, state and payload.
 */
using System;

namespace FenbeVel.BaseFormsLibrary.Models.Purchase
{
    public class InAppBillingPurchase
    {
        public string Id { get; set; }
        public DateTime TransactionDateUtc { get; set; }
        public string ProductId { get; set; }
        public bool AutoRenewing { get; set; }
        public string PurchaseToken { get; set; }
        public PurchaseState State { get; set; }
        public bool IsAcknowledged { get; set; }
        public string Payload { get; set; }
    }
}
