/*
 * Purchase failure kinds. UserCanceled shares UserCancelled's value 1, so Billing is 2.
 */
namespace FenbeVel.BaseFormsLibrary.Models.Purchase
{
    public enum PurchaseError
    {
        General,
        UserCancelled,
        UserCanceled = UserCancelled,
        Billing,
        ItemUnavailable,
        Developer,
        AlreadyOwned,
        NotOwned
    }
}
