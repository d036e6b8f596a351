/*
 * Keeps the e-mail field of the account view models in step with the Settings object. The
 * constructor reads the address, and every change writes it back and notifies the view. The
 * parameterless constructor prefills the field; passing false leaves it empty.
 */
namespace FenbeVel.FitMate.Forms.ViewModels
{
    // the account pages: the e-mail address typed on one is remembered for the next (sign-up, verification, sign-in, reset),
    // else the signed-in account's
    public abstract class AAuthViewModel : AServiceViewModel
    {
        private string emailAddress;
        private string verificationErrorLink;

        public AAuthViewModel() : this(true)
        {
        }

        public AAuthViewModel(bool prefillEmailAddress)
        {
            if (prefillEmailAddress)
            {
                // The ?? falls back only on null, so an empty in-memory address still takes
                // precedence over SignInUser.
                emailAddress = settingsRepo.Get().InMemorySignInEmailAddress ?? settingsRepo.Get().SignInUser;
            }
        }

        public string EmailAddress
        {
            get => emailAddress;
            set
            {
                // An unchanged value neither writes the settings nor raises a change.
                if (emailAddress != value)
                {
                    emailAddress = value;
                    settingsRepo.Get().InMemorySignInEmailAddress = value;
                    OnPropertyChanged(nameof(EmailAddress));
                }
            }
        }

        public string VerificationErrorLink
        {
            get => verificationErrorLink;
            set
            {
                if (verificationErrorLink != value)
                {
                    verificationErrorLink = value;
                    OnPropertyChanged(nameof(VerificationErrorLink));
                }
            }
        }
    }
}
