/*
 * Picks the app's first page from the stored settings and runs the start, sleep and crash-report
 * housekeeping. The constructor sets the culture on mobile platforms. It then routes to a data
 * update page, an upgrade welcome page, the main page (restoring the current workout in the
 * background), or a new-user welcome page. OnStart hooks up crash reporting and counts boots per
 * UTC day; in the background it revalidates a stored purchase receipt and checks for a newer
 * build. OnSleep saves the clock's current workout and schedules a reminder when flagged. The
 * settings object from the repository is changed by background tasks and then saved.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using FenbeVel.BaseFormsLibrary.Utils;
using FenbeVel.FitMate.Forms.Models;
using FenbeVel.FitMate.Forms.Repositories;
using FenbeVel.FitMate.Forms.Resources;
using FenbeVel.FitMate.Forms.Services;
using FenbeVel.FitMate.Forms.Utils;
using MarcTron.Plugin;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Syncfusion.Licensing;
using Xamarin.Forms;

namespace FenbeVel.FitMate.Forms
{
    public partial class App : Application
    {
        /// <summary>
        /// Assigned only on iOS and Android, so on any other platform it stays null.
        /// </summary>
        public static TranslateExtension Translation { get; private set; }

        /// <summary>
        /// Read by OnSleep, which clears it before scheduling, so each time it is set yields one
        /// reminder.
        /// </summary>
        public static bool ToScheduleReminder { get; set; }

        public App()
        {
            SyncfusionLicenseProvider.RegisterLicense("SYNCFUSION_LICENSE_KEY");
            InitializeComponent();

            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
            {
                var ci = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
                AppResources.Culture = ci;
                DependencyService.Get<ILocalize>().SetLocale(ci);
                Translation = new TranslateExtension();
            }

            var settingRepo = DependencyService.Get<ISettingsRepository>();
            var settings = settingRepo.Get();
            var backgroundService = DependencyService.Get<IBackgroundService>();

            // A missing CurrentGroupId marks a new user. For existing users a pending database
            // migration wins over the upgrade welcome page, which wins over the main page.
            if (settings.CurrentGroupId.HasValue)
            {
                if (settings.DatabaseVersion < Constants.CURRENT_DATABASE_VERSION)
                {
                    MainPage = new NavigationPage(new Views.DataUpdatePage());
                }
                else if (settings.WelcomePageVersion < Constants.CURRENT_WELCOMEPAGE_VERSION)
                {
                    MainPage = new NavigationPage(new Views.UpgradeUserWelcomePage());
                }
                else
                {
                    // Not awaited: the main page is built at once, so the clock state may be empty
                    // until the load finishes, and failures are only logged.
                    Task.Run(async () =>
                    {
                        try
                        {
                            await LoadWorkoutAndHistories(settings);
                        }
                        catch (Exception e)
                        {
                            LogUtil.LogException("FailLoadWorkoutAndHistories", e, null, true);
                        }
                    });
                    MainPage = new NavigationPage(new Views.MainPage());
                }
            }
            else
            {
                // Stamps the current database version so a new user never sees the data update
                // page. An existing FirstUseTick is kept, and the save runs unawaited in the
                // background.
                Task.Run(async () =>
                {
                    settings.AnnounceFeature = true;
                    settings.DatabaseVersion = Constants.CURRENT_DATABASE_VERSION;
                    settings.FirstUseTick = settings.FirstUseTick > 0 ? settings.FirstUseTick : DateTime.UtcNow.Ticks;
                    await settingRepo.SaveSettingsAsync();
                });
                MainPage = new NavigationPage(new Views.NewUserWelcomePage());
            }

            backgroundService.SetScreenTimeOutDisable();
            // Every branch assigns a NavigationPage, so the bar colours apply whichever page was
            // chosen.
            MainPage.SetValue(NavigationPage.BarBackgroundColorProperty, FormsConstants.Primary);
            MainPage.SetValue(NavigationPage.BarTextColorProperty, Color.White);
        }

        protected override void OnStart()
        {
            // Both handlers are set before AppCenter.Start so they are already in place when
            // Crashes starts.
            Crashes.FailedToSendErrorReport += Crashes_FailedToSendErrorReport;
            Crashes.GetErrorAttachments = Crashes_GetErrorAttachments;
            AppCenter.Start("ios=IOS_APP_SECRET;android=ANDROID_APP_SECRET", typeof(Analytics), typeof(Crashes));

            var settingRepo = DependencyService.Get<ISettingsRepository>();
            var settings = settingRepo.Get();

            // Midnight UTC in ticks, so several launches on one UTC day raise BootCount once. The
            // change is only in memory until the background task below saves the settings.
            var today = DateTime.UtcNow.Date.Ticks;
            if (today > settings.LastBootDate)
            {
                settings.BootCount++;
                settings.LastBootDate = today;
                LogUtil.LogEvent("AppStart", new Dictionary<string, string>
                {
                    { "Count", settings.BootCount.ToString() }
                }, true);
            }

            Task.Run(async () =>
            {
                settings.HasCrashPreviousSession = await Crashes.HasCrashedInLastSessionAsync();
                var awsService = DependencyService.Get<IAWSService>();

                // Revalidates only when the purchase is at most 45 days old, the last validation
                // is at least a day old, and a receipt exists. For example, a purchase 10 days ago
                // last validated 2 days ago is checked again.
                var purchaseLimitTick = DateTime.UtcNow.Ticks - TimeSpan.FromDays(45).Ticks;
                var validateLimitTick = DateTime.UtcNow.Ticks - TimeSpan.FromDays(1).Ticks;
                if (purchaseLimitTick <= settings.PurchaseDateTick
                    && settings.LastReceiptValidateTick <= validateLimitTick
                    && !string.IsNullOrWhiteSpace(settings.PremiumReceiptString))
                {
                    await awsService.Validate(settings.PremiumReceiptString);
                }

                // Once ToUpdate is true the remote build check is skipped; this code only ever
                // sets the flag and never clears it.
                var toUpdate = !settings.ToUpdate;
                if (toUpdate)
                {
                    toUpdate = await awsService.Home() > DependencyService.Get<IPlatformSpecificService>().GetInternalBuildNumber();
                }
                if (toUpdate)
                {
                    settings.ToUpdate = true;
                }
                // One save persists the boot count, the crash flag and the update flag together.
                await settingRepo.SaveSettingsAsync();
            });

            CrossMTAdmob.Current.UserPersonalizedAds = true;
        }

        protected override void OnSleep()
        {
            var clockService = DependencyService.Get<IClockStateService>();
            var workoutRepo = DependencyService.Get<IWorkoutRepository>();
            // Fire-and-forget: sleep does not wait for the workout to be written.
            Task.Run(async () =>
            {
                await workoutRepo.UpdateGroupAndExercises(clockService.GetCurrentWorkout());
            });

            if (ToScheduleReminder)
            {
                ToScheduleReminder = false;
                DependencyService.Get<INotificationService>().ScheduleReminderNotification();
            }
        }

        protected override void OnResume()
        {
        }

        /// <summary>
        /// Needs settings.CurrentGroupId to have a value, or .Value throws. Each history is loaded
        /// only when the group holds its id, otherwise null is passed to the clock.
        /// </summary>
        public static async Task LoadWorkoutAndHistories(Settings settings)
        {
            var clockService = DependencyService.Get<IClockStateService>();
            var wo = await DependencyService.Get<IWorkoutRepository>().GetGroup(settings.CurrentGroupId.Value);

            WorkoutHistory woHistory = null;
            if (wo.CurrentWorkoutHistoryId.HasValue)
            {
                woHistory = await DependencyService.Get<IWorkoutHistoryRepository>().GetWorkoutHistoryOnly(wo.CurrentWorkoutHistoryId.Value);
            }

            ExerciseHistory exHistory = null;
            if (wo.CurrentExerciseHistoryId.HasValue)
            {
                exHistory = await DependencyService.Get<IExerciseHistoryRepository>().GetExerciseHistory(wo.CurrentExerciseHistoryId.Value);
            }

            clockService.SetCurrentWorkout(wo, woHistory, exHistory);
        }

        private void Crashes_FailedToSendErrorReport(object sender, FailedToSendErrorReportEventArgs e)
        {
            LogUtil.LogEvent("FailedToSendErrorReport", new Dictionary<string, string>
            {
                { "Report", JsonConvert.SerializeObject(e) }
            }, false);
        }

        /// <summary>
        /// Attaches at most one log file to a crash report: today's UTC log named Log_ plus
        /// yyyyMMdd, else a fallback file. Any exception gives an empty list instead of failing the
        /// report.
        /// </summary>
        private IEnumerable<ErrorAttachmentLog> Crashes_GetErrorAttachments(ErrorReport report)
        {
            try
            {
                var logService = DependencyService.Get<BaseFormsLibrary.Services.ILocalLogService>();
                if (logService == null)
                {
                    return new ErrorAttachmentLog[0];
                }

                var logFolder = logService.GetLogFolder();
                var logPath = Path.Combine(logFolder, string.Format("Log_{0}.log", DateTime.UtcNow.ToString("yyyyMMdd", CultureInfo.InvariantCulture)));
                if (!File.Exists(logPath))
                {
                    // Falls back to the first file Directory.GetFiles returns, whose order is not
                    // specified.
                    foreach (var file in Directory.GetFiles(logFolder))
                    {
                        logPath = file;
                        break;
                    }
                }

                // When the folder is empty, logPath is still the missing dated path, so no
                // attachment is sent.
                if (!File.Exists(logPath))
                {
                    return new ErrorAttachmentLog[0];
                }

                return new[]
                {
                    ErrorAttachmentLog.AttachmentWithBinary(File.ReadAllBytes(logPath), Path.GetFileName(logPath), "text/plain")
                };
            }
            catch
            {
                return new ErrorAttachmentLog[0];
            }
        }
    }
}
