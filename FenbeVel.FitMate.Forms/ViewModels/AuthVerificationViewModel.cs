/*
 * Verification screen model that starts with the email address held in settings.
 */
using FenbeVel.FitMate.Forms.Utils;

namespace FenbeVel.FitMate.Forms.ViewModels
{
    public class AuthVerificationViewModel : AAuthViewModel
    {
        public AuthVerificationViewModel()
        {
            EmailAddress = settingsRepo.Get().InMemorySignInEmailAddress;
        }
    }
}
