/*
 * Adds nothing of its own; all behavior comes from AAuthViewModel.
 */
namespace FenbeVel.FitMate.Forms.ViewModels
{
    public class ForgetPasswordViewModel : AAuthViewModel
    {
    }
}
