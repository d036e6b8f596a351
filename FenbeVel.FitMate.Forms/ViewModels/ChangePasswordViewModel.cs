/*
 * Holds the old, new and confirmation passwords for a password change as bindable strings. Each
 * setter raises change notification only when the value actually differs. This class performs no
 * comparison or validation between the three values.
 */
using FenbeVel.FitMate.Forms.Utils;

namespace FenbeVel.FitMate.Forms.ViewModels
{
    public class ChangePasswordViewModel : AAuthViewModel
    {
        private string oldPassword;
        public string OldPassword
        {
            get => oldPassword;
            set
            {
                if (oldPassword != value)
                {
                    oldPassword = value;
                    OnPropertyChanged(nameof(OldPassword));
                }
            }
        }

        private string password;
        public string Password
        {
            get => password;
            set
            {
                if (password != value)
                {
                    password = value;
                    OnPropertyChanged(nameof(Password));
                }
            }
        }

        private string confirmPassword;
        public string ConfirmPassword
        {
            get => confirmPassword;
            set
            {
                if (confirmPassword != value)
                {
                    confirmPassword = value;
                    OnPropertyChanged(nameof(ConfirmPassword));
                }
            }
        }
    }
}
