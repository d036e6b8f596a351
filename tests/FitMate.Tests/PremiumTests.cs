/*
 * Runs premium and trial paths on the scripted phone, each test starting from a new install that
 * Install brings to the main page with one workout. The tests check a cancelled purchase and a
 * restore that finds nothing, with Strava sign-in sent to the purchase page. They check the trial
 * wall by rewriting FirstUseTick in the stored settings between app starts. They also check a
 * purchase registered with BillingClient before Restore, followed by a Strava sign-in and an
 * upload of a finished stopwatch run, and the message shown when Spotify is missing. Stored reads
 * settings through the app's own repository once the app has quit.
 */
using Android.BillingClient.Api;
using FenbeVel.FitMate.Forms.Models;
using FenbeVel.FitMate.Forms.Repositories;
using Xamarin.Forms;
using Xunit;

namespace FitMate.Tests
{
    public class PremiumTests
    {
        // a new install whose user made a workout of a one-minute warm-up; the phone shows the main page
        static FitMate.Device.Phone Install(string folder)
        {
            var phone = new FitMate.Device.Phone();
            phone.Start(folder);
            // the commands run in order; each must find its target on the screen the one before it
            // left.
            foreach (var command in new[] { "tap ok", "tap Create your first workout", "type NameInput Legs", "toggle HasWarmupTimeSwitch", "tap WarmupTimeButton", "tap ok", "tap ok" })
                phone.Run(command);
            return phone;
        }

        // the settings the app stored in the data folder, read through its own repository (the app closed)
        static Settings Stored(string folder)
        {
            Phone.StartDataLayer(folder);
            // Get is called synchronously, on repositories registered anew for the folder.
            return DependencyService.Get<ISettingsRepository>().Get();
        }

        [Fact]
        public void UnpaidPurchaseIsCancelledAndRestoreFindsNothing()
        {
            var folder = Phone.NewDataFolder();
            var phone = Install(folder);
            phone.Run("tap settingssec");

            Assert.Contains("$2.99", phone.Run("tap Get Premium"));
            // confirming the purchase dialog ends with the billing result UserCanceled for
            // fitmate_premium, and no alert is shown afterwards.
            var screen = phone.Run("answer OK");
            Assert.Contains("[billing] fitmate_premium: UserCanceled", screen);
            Assert.DoesNotContain("-- alert", screen);
            Assert.Contains("No Premium purchase was found", phone.Run("tap Restore Premium"));
            // with no purchase found, an ad appears after the message is dismissed.
            Assert.Contains("[ad]", phone.Run("answer OK"));

            phone.Run("tap connectsec");
            screen = phone.Run("tap Sign in with Strava");
            // without Premium, Strava sign-in leads to the purchase page under the "Premium only"
            // title.
            Assert.Contains("# Premium only (PurchasePage)", screen);
            screen = phone.Run("tap Get Premium");
            Assert.Contains("UserCanceled", screen);
            Assert.DoesNotContain("-- alert", screen);
            Assert.Contains("No Premium purchase was found", phone.Run("tap Restore Premium"));
            phone.Run("answer OK");
            // closing the purchase page returns to the connect screen, where the sign-in button is
            // still there.
            Assert.Contains("[Sign in with Strava]", phone.Run("tap CloseButton"));
            phone.Run("quit");

            // no receipt was stored, as neither the purchase nor the restore succeeded.
            Assert.True(string.IsNullOrEmpty(Stored(folder).PremiumReceiptString));
            Assert.Empty(phone.Errors);
        }

        [Fact]
        public async Task TrialWallStandsAfterSevenDaysNotBefore()
        {
            var folder = Phone.NewDataFolder();
            var phone = Install(folder);
            phone.Run("quit");
            var settings = Stored(folder);
            // FirstUseTick holds UTC ticks stamped at install, within the last ten minutes.
            Assert.InRange(new DateTime(settings.FirstUseTick, DateTimeKind.Utc), DateTime.UtcNow.AddMinutes(-10), DateTime.UtcNow);

            // six days back is still inside the trial, so the app opens on MainPage; the object
            // returned by Stored is the one SaveSettingsAsync writes.
            settings.FirstUseTick = DateTime.UtcNow.AddDays(-6).Ticks;
            await DependencyService.Get<ISettingsRepository>().SaveSettingsAsync();
            Assert.Contains("# FitMate (MainPage)", phone.Start(folder));
            phone.Run("quit");

            settings = Stored(folder);
            // eight days back, the purchase page appears without a CloseButton, and back leaves it
            // in place.
            settings.FirstUseTick = DateTime.UtcNow.AddDays(-8).Ticks;
            await DependencyService.Get<ISettingsRepository>().SaveSettingsAsync();
            var screen = phone.Start(folder);
            Assert.Contains("# Trial ended (PurchasePage)", screen);
            Assert.DoesNotContain("[CloseButton]", screen);
            Assert.Contains("# Trial ended (PurchasePage)", phone.Run("back"));
            phone.Run("quit");
            Assert.Empty(phone.Errors);
        }

        [Fact]
        public async Task PremiumUserConnectsStravaAndAFinishedRunIsUploaded()
        {
            var folder = Phone.NewDataFolder();
            var phone = Install(folder);
            // the purchase is registered before Restore, so the restore finds it and no ad
            // follows.
            BillingClient.AddPurchase("fitmate_premium");
            phone.Run("tap settingssec");
            Assert.DoesNotContain("[ad]", phone.Run("tap Restore Premium"));

            phone.Run("tap connectsec");
            var screen = phone.Run("tap Sign in with Strava");
            // signing in shows the authorize path and the Entries created count, and the sign-in
            // button is gone.
            Assert.Contains("/oauth/mobile/authorize", screen);
            Assert.Contains("Entries created", screen);
            Assert.DoesNotContain("[Sign in with Strava]", screen);

            phone.Run("tap stopwatchsec");
            phone.Run("tap StartStopButton");
            // a stopwatch run of about 3 seconds is finished with MoveNextButton, then the upload
            // is given a second.
            phone.Run("wait 3");
            phone.Run("tap MoveNextButton");
            phone.Run("wait 1");
            // the count under Entries created becomes 1 once the finished run is uploaded.
            Assert.Contains("Entries created" + Environment.NewLine + "1", phone.Run("tap connectsec"));
            phone.Run("quit");

            Phone.StartDataLayer(folder);
            var history = await DependencyService.Get<IWorkoutHistoryRepository>().GetWorkoutHistoriesWithoutChildrenOrderByStartTimeDesc();
            // the single stored run is marked as sent to Strava.
            Assert.True(history.Single().HasStrava);
            Assert.Empty(phone.Errors);
        }

        [Fact]
        public void MusicPopupSaysSpotifyIsNotInstalled()
        {
            var phone = Install(Phone.NewDataFolder());

            var screen = phone.Run("tap music");

            Assert.Contains("The Spotify app is not installed.", screen);
            phone.Run("quit");
            Assert.Empty(phone.Errors);
        }
    }
}
