/*
 * Carries a PurchaseError kind beside the message, so callers can branch on the failure without
 * parsing text.
 */
using System;

namespace FenbeVel.BaseFormsLibrary.Models.Purchase
{
    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(PurchaseError error, string message) : base(message)
        {
            PurchaseError = error;
        }

        public PurchaseError PurchaseError { get; }
    }
}
