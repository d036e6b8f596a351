using Xunit;

namespace FitMate.Tests
{
    public class AppStartTests
    {
        [Fact]
        public void FirstStartShowsWelcomeThenRestoration()
        {
            var phone = new FitMate.Device.Phone();
            var screen = phone.Start(Phone.NewDataFolder());
            Assert.Contains("(NewUserWelcomePage)", screen);

            // Dismissing the welcome on a brand-new data folder must lead to restoration, not
            // straight to MainPage.
            screen = phone.Run("tap ok");

            Assert.Contains("(RestorationPage)", screen);
            Assert.Empty(phone.Errors);
        }
    }
}
