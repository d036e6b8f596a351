/*
 * A purchase's state, numbered 0, 1 and 2 in order.
 */
namespace FenbeVel.BaseFormsLibrary.Models.Purchase
{
    public enum PurchaseState
    {
        Purchased,
        Pending,
        Other
    }
}
