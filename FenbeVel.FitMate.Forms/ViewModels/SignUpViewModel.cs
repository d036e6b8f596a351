/*
 * Holds the password and confirmation typed on a sign-up form. Each raises a change notification
 * only when its value actually differs. Neither value is validated here.
 */
using System.Net.Http;
using FenbeVel.FitMate.Forms.Resources;
using FenbeVel.FitMate.Forms.ServerModels;
using FenbeVel.FitMate.Forms.Services;
using FenbeVel.FitMate.Forms.Utils;

namespace FenbeVel.FitMate.Forms.ViewModels
{
    public class SignUpViewModel : AAuthViewModel
    {
        private string password;
        private string confirmPassword;

        public string Password
        {
            get { return password; }
            set {
                if (password != value) {
                    password = value;
                    OnPropertyChanged(nameof(Password));
                }
            }
        }

        public string ConfirmPassword
        {
            get { return confirmPassword; }
            set {
                if (confirmPassword != value) {
                    confirmPassword = value;
                    OnPropertyChanged(nameof(ConfirmPassword));
                }
            }
        }

        /// <summary>
        /// Passes false to the AAuthViewModel constructor; what that flag controls is decided
        /// there.
        /// </summary>
        public SignUpViewModel()
            :base(false)
        {
        }
    }
}
