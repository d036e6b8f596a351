using Xunit;

namespace FitMate.Tests
{
    public class AccountTests
    {
        /// <summary>
        /// Nine characters, so it passes the 8-character minimum that AccountPagesShowTheirMessages
        /// checks with "short".
        /// </summary>
        const string Password = "secret123";

        // a new install where the user made a first workout: the phone is on MainPage
        internal static FitMate.Device.Phone PhoneWithWorkout()
        {
            var phone = new FitMate.Device.Phone();
            phone.Start(Phone.NewDataFolder());
            // Dismisses the welcome, then saves a workout "Legs" with one exercise "Squat". The
            // account tests need an existing workout before they reach Settings.
            foreach (var command in new[] { "tap ok", "tap Create your first workout", "type NameInput Legs", "tap addsmall", "type NameInput Squat", "tap ok", "tap ok" })
            {
                phone.Run(command);
            }
            return phone;
        }

        // fills the sign-up page and taps OK
        static string SignUp(FitMate.Device.Phone phone, string email, string password, string confirmation)
        {
            phone.Run($"type EmailEntry {email}");
            phone.Run($"type PasswordEntry {password}");
            phone.Run($"type ConfirmPasswordEntry {confirmation}");
            // Returns the screen after OK, so callers can assert either the next page or the
            // message shown on the same page.
            return phone.Run("tap OKButton");
        }

        [Fact]
        public void SignUpVerifyAndSignInFromSettings()
        {
            var phone = PhoneWithWorkout();
            phone.Run("tap settingssec");
            phone.Run("tap signupsmall");
            // a top-level domain of four letters
            var email = Server.NewEmail().Replace(".com", ".info");

            Assert.Contains("(AuthVerificationPage)", SignUp(phone, email, Password, Password));
            // The code the test server issued for this exact address; a code for any other address
            // would be rejected.
            phone.Run($"type VerificationCodeEntry {Server.CodeFor(email)}");
            phone.Run("tap OKButton");
            // Only the password is typed next: the test relies on the sign-in page keeping the
            // email from sign-up.
            Assert.Contains("(SignInPage)", phone.Run("answer OK"));
            phone.Run($"type PasswordEntry {Password}");
            var screen = phone.Run("tap OKButton");

            Assert.Contains("(SettingsPage)", screen);
            Assert.Contains(email, screen);
            Assert.Contains("Last sync:", screen);
            // Errors collects what went wrong on the phone during the run; the flow must finish
            // with none.
            Assert.Empty(phone.Errors);
        }

        [Fact]
        public void AccountPagesShowTheirMessages()
        {
            var phone = PhoneWithWorkout();
            phone.Run("tap settingssec");
            phone.Run("tap signupsmall");
            var email = Server.NewEmail();

            // Each failed attempt leaves the sign-up page open, so the same page is filled again
            // for the next case.
            Assert.Contains("Invalid email address.", SignUp(phone, "a@example", Password, Password));
            Assert.Contains("Password must be at least 8 characters.", SignUp(phone, email, "short", "short"));
            Assert.Contains("Passwords do not match.", SignUp(phone, email, Password, "secret124"));
            SignUp(phone, email, Password, Password);
            // Picks a code that surely differs from the issued one: 111111 if the issued code
            // happens to be 000000.
            phone.Run("type VerificationCodeEntry " + ("000000" == Server.CodeFor(email) ? "111111" : "000000"));
            Assert.Contains("Invalid verification code.", phone.Run("tap OKButton"));

            // The account now exists but is unverified, which is what the sign-in attempt below
            // needs.
            phone.Run("back");
            phone.Run("tap signinsmall");
            phone.Run($"type EmailEntry {email}");
            phone.Run($"type PasswordEntry {Password}");
            Assert.Contains("Your account is not verified yet.", phone.Run("tap OKButton"));
            Assert.Contains("(AuthVerificationPage)", phone.Run("tap Verify account"));
            phone.Run($"type VerificationCodeEntry {Server.CodeFor(email)}");
            phone.Run("tap OKButton");
            // Same alert as after the first verification; answering it lands on the sign-in page.
            phone.Run("answer OK");
            phone.Run("type PasswordEntry wrong-password");
            Assert.Contains("Invalid email address or password.", phone.Run("tap OKButton"));

            phone.Run("back");
            phone.Run("tap signupsmall");
            // The address is registered and verified by now, so a second sign-up must be refused.
            Assert.Contains("This email address is already in use.", SignUp(phone, email, Password, Password));

            // a code past its lifetime, from a user pool that keeps codes for no time
            using (var pool = new OtherServer("--CodeTtlSeconds 0"))
            {
                // AWS_ENDPOINT_URL is process-wide and read by the AWS SDK, so the old value is
                // kept and restored in finally even if an assert fails. A null value restored
                // deletes the variable again.
                var endpoint = Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL");
                Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL", pool.Url + "/");
                try
                {
                    var late = Server.NewEmail();
                    SignUp(phone, late, Password, Password);
                    // The code comes from the short-lived pool, because that is where this sign-up
                    // went while the endpoint pointed there.
                    phone.Run($"type VerificationCodeEntry {pool.CodeFor(late)}");
                    Assert.Contains("The verification code has expired.", phone.Run("tap OKButton"));
                }
                finally
                {
                    Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL", endpoint);
                }
            }
            Assert.Empty(phone.Errors);
        }
    }
}
