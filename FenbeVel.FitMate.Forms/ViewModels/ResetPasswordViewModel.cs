/*
 * Holds the state of a password-reset form: a new password, its confirmation and six
 * verification-code boxes. Every setter does nothing when the value is unchanged. On a change it
 * raises a notification for itself and for OKEnabled, so a bound confirm button is re-evaluated
 * after each keystroke. OKEnabled is the only validation done here.
 */
using System;
using FenbeVel.FitMate.Forms.Models;
using FenbeVel.FitMate.Forms.Resources;
using FenbeVel.FitMate.Forms.ServerModels;
using FenbeVel.FitMate.Forms.Services;
using FenbeVel.FitMate.Forms.Utils;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace FenbeVel.FitMate.Forms.ViewModels
{
    public class ResetPasswordViewModel : AAuthViewModel
    {
        private string password;
        private string confirmPassword;
        /// <summary>
        /// Each of the six code fields holds one character of the verification code; OKEnabled
        /// accepts a box only when it holds exactly one non-whitespace character.
        /// </summary>
        private string verCode0;
        private string verCode1;
        private string verCode2;
        private string verCode3;
        private string verCode4;
        private string verCode5;

        public string Password
        {
            get { return password; }
            set {
                // Comparing before assigning avoids redundant notifications when a binding writes
                // back the same text.
                if (password != value) {
                    password = value;
                    OnPropertyChanged(nameof(Password));
                    OnPropertyChanged(nameof(OKEnabled));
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
                    OnPropertyChanged(nameof(OKEnabled));
                }
            }
        }

        public string VerCode0 {
            get { return verCode0; }
            set {
                if (verCode0 != value) {
                    verCode0 = value;
                    OnPropertyChanged(nameof(VerCode0));
                    OnPropertyChanged(nameof(OKEnabled));
                }
            }
        }
        public string VerCode1 {
            get { return verCode1; }
            set {
                if (verCode1 != value) {
                    verCode1 = value;
                    OnPropertyChanged(nameof(VerCode1));
                    OnPropertyChanged(nameof(OKEnabled));
                }
            }
        }
        public string VerCode2 {
            get { return verCode2; }
            set {
                if (verCode2 != value) {
                    verCode2 = value;
                    OnPropertyChanged(nameof(VerCode2));
                    OnPropertyChanged(nameof(OKEnabled));
                }
            }
        }
        public string VerCode3 {
            get { return verCode3; }
            set {
                if (verCode3 != value) {
                    verCode3 = value;
                    OnPropertyChanged(nameof(VerCode3));
                    OnPropertyChanged(nameof(OKEnabled));
                }
            }
        }
        public string VerCode4 {
            get { return verCode4; }
            set {
                if (verCode4 != value) {
                    verCode4 = value;
                    OnPropertyChanged(nameof(VerCode4));
                    OnPropertyChanged(nameof(OKEnabled));
                }
            }
        }
        public string VerCode5 {
            get { return verCode5; }
            set {
                if (verCode5 != value) {
                    verCode5 = value;
                    OnPropertyChanged(nameof(VerCode5));
                    OnPropertyChanged(nameof(OKEnabled));
                }
            }
        }

        /// <summary>
        /// True only when all of these hold: not loading, each code box filled, the password
        /// non-blank and at least Constants.MIN_PASSWORD_LENGTH long, and the confirmation equal to
        /// it. Example: boxes "1" to "6", password and confirmation both "abc12345", and a minimum
        /// of 8 gives true; "Abc12345" against "abc12345" gives false.
        /// </summary>
        public bool OKEnabled
        {
            get {
                return 
                    !IsLoading 
                    && !string.IsNullOrWhiteSpace(verCode0) && verCode0.Length == 1
                    && !string.IsNullOrWhiteSpace(verCode1) && verCode1.Length == 1
                    && !string.IsNullOrWhiteSpace(verCode2) && verCode2.Length == 1
                    && !string.IsNullOrWhiteSpace(verCode3) && verCode3.Length == 1
                    && !string.IsNullOrWhiteSpace(verCode4) && verCode4.Length == 1
                    && !string.IsNullOrWhiteSpace(verCode5) && verCode5.Length == 1
                    && !string.IsNullOrWhiteSpace(password) && password.Length >= Constants.MIN_PASSWORD_LENGTH
                    && string.Equals(password, confirmPassword, StringComparison.Ordinal);
            }
        }
    }
}
