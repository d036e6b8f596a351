/*
 * Drives the app as a user would, sending script commands such as tap and type to
 * FitMate.Device.Phone instances. It checks restoring an account on a new install, repeated
 * syncing, changes passing between two data folders, the highscore list and the update banner.
 * Helpers create verified accounts with the server's code, sign in through the entry screens, run
 * the background sync worker directly, and prepare accounts whose runs are already synced. The
 * static Phone helpers start the data layer on a given folder, and tests that switch folders
 * restart it before each sync so the repositories act on that folder.
 */
using FenbeVel.FitMate.Forms.Droid.Services;
using FenbeVel.FitMate.Forms.Models;
using FenbeVel.FitMate.Forms.Repositories;
using FenbeVel.FitMate.Forms.Services;
using Xamarin.Forms;
using Xunit;

namespace FitMate.Tests
{
    public class SyncSocialTests
    {
        const string Password = "secret123";

        static string SignIn(FitMate.Device.Phone phone, string email)
        {
            // Each Run returns what the screen shows after the command; only the last tap's result
            // is passed back, so callers see the screen that sign-in leads to.
            phone.Run($"type EmailEntry {email}");
            phone.Run($"type PasswordEntry {Password}");
            return phone.Run("tap OKButton");
        }

        // a new install restored from the account: welcome, "restore your workouts", sign in
        static string Restore(FitMate.Device.Phone phone, string email)
        {
            // A new folder each time, so the install holds nothing but what the account restores.
            phone.Start(Phone.NewDataFolder());
            phone.Run("tap ok");
            phone.Run("tap Restore your workouts");
            return SignIn(phone, email);
        }

        static async Task<string> NewAccount(string email)
        {
            var aws = DependencyService.Get<IAWSService>();
            await aws.SignUp(email, Password);
            await aws.VerifyAccount(email, Server.CodeFor(email));
            return email;
        }

        // the app's own background sync, as WorkManager runs it
        static void Sync() => new BackgroundSyncWorker(Android.App.Application.Context, new AndroidX.Work.WorkerParameters()).DoWork();

        // an account whose phone synced a workout and the given number of completed runs of it
        static async Task SyncedAccount(string email, int runs)
        {
            Phone.StartDataLayer(Phone.NewDataFolder());
            await NewAccount(email);
            await DependencyService.Get<IAWSService>().SignIn(email, Password);
            // One workout per account. Each loop pass adds a completed run of it, and the
            // highscore test reads that count back as points: 5 runs give "5 pts".
            var workout = new Workout { GlobalId = Guid.NewGuid().ToString("N"), GroupName = "Legs", NumOfWorkoutSets = 1 };
            await DependencyService.Get<IWorkoutRepository>().InsertGroup(workout);
            // Start times step back one hour per run, for i from 0 to runs - 1, so no two runs
            // share a start.
            for (var i = 0; i < runs; i++)
            {
                await DependencyService.Get<IWorkoutHistoryRepository>().InsertWorkoutHistory(new WorkoutHistory
                {
                    GlobalId = Guid.NewGuid().ToString("N"),
                    WorkoutGlobalId = workout.GlobalId,
                    WorkoutName = "Legs",
                    StartTime = DateTime.UtcNow.AddHours(-i).Ticks,
                    LastModifiedUTC = DateTime.UtcNow.Ticks
                });
            }
            // Without this sync the runs stay in the folder and the account has nothing on the
            // server.
            Sync();
        }

        [Fact]
        public async Task RestoreBringsTheWorkoutsAndTheRunToANewInstall()
        {
            var phone = AccountTests.PhoneWithWorkout();
            var email = await NewAccount(Server.NewEmail());
            // Start, one second of timing, stop and next record a run before sign-in, so the sync
            // that follows has a run to upload.
            phone.Run("tap StartStopButton");
            phone.Run("wait 1");
            phone.Run("tap StartStopButton");
            phone.Run("tap MoveNextButton");
            phone.Run("tap settingssec");
            phone.Run("tap signinsmall");
            // The screen after sign-in must show a last-sync line, meaning the upload finished
            // before the second phone restores.
            Assert.Contains("Last sync:", SignIn(phone, email));
            Assert.Empty(phone.Errors);

            var restored = new FitMate.Device.Phone();
            var screen = Restore(restored, email);

            Assert.Contains("(MainPage)", screen);
            Assert.Contains("Legs", screen);
            // Expanding the workout and opening its progress shows the restored run as one
            // exercise and one set.
            restored.Run("tap plusxs");
            screen = restored.Run("tap progresssmall");
            Assert.Contains("(WorkoutProgressPage)", screen);
            Assert.Contains("1 exercise, 1 set", screen);
            Assert.Empty(restored.Errors);
        }

        [Fact]
        public async Task RestoreOfAnEmptyAccountStartsTheFirstWorkout()
        {
            Phone.StartDataLayer(Phone.NewDataFolder());
            var email = await NewAccount(Server.NewEmail());
            var phone = new FitMate.Device.Phone();

            // An account with nothing to restore leads to setting up a first workout instead of to
            // the main page.
            Assert.Contains("(SecondSetupPage)", Restore(phone, email));
            Assert.Empty(phone.Errors);
        }

        [Fact]
        public async Task SyncsAgainAfterTheRunningWorkoutIsSaved()
        {
            Phone.StartDataLayer(Phone.NewDataFolder());
            var email = await NewAccount(Server.NewEmail());
            await DependencyService.Get<IAWSService>().SignIn(email, Password);
            var workout = new Workout { GlobalId = Guid.NewGuid().ToString("N"), GroupName = "Legs", NumOfWorkoutSets = 1 };
            await DependencyService.Get<IWorkoutRepository>().InsertGroup(workout);
            var settings = DependencyService.Get<ISettingsRepository>().Get();
            Sync();
            // The time is copied before the second sync; settings is the same object across both
            // syncs, so reading it later shows whether the second sync moved it forward.
            var firstSync = settings.LastSyncUTC;

            // as App.OnSleep saves the current workout
            await DependencyService.Get<IWorkoutRepository>().UpdateGroupAndExercises(workout);
            Sync();

            // This is checked first so the comparison below, which is false when either side is
            // null, cannot hide a missing first sync.
            Assert.NotNull(firstSync);
            Assert.True(settings.LastSyncUTC > firstSync);
        }

        // a phone signed in to the account, its data synced
        static async Task<string> SignedInPhone(string email)
        {
            var folder = Phone.NewDataFolder();
            Phone.StartDataLayer(folder);
            await DependencyService.Get<IAWSService>().SignIn(email, Password);
            Sync();
            return folder;
        }

        [Fact]
        public async Task AnExerciseAndARoundAddedOnOnePhoneReachTheOther()
        {
            Phone.StartDataLayer(Phone.NewDataFolder());
            var email = await NewAccount(Server.NewEmail());
            // The first folder signs in before the workout exists, so its first sync runs on empty
            // data; the workout and run go up in the sync below.
            var first = await SignedInPhone(email);
            var workout = new Workout { GlobalId = Guid.NewGuid().ToString("N"), GroupName = "Legs", NumOfWorkoutSets = 1, LastModifiedUTC = DateTime.UtcNow.Ticks };
            await DependencyService.Get<IWorkoutRepository>().InsertGroup(workout);
            var run = new WorkoutHistory { GlobalId = Guid.NewGuid().ToString("N"), WorkoutGlobalId = workout.GlobalId, WorkoutName = "Legs", StartTime = DateTime.UtcNow.Ticks, LastModifiedUTC = DateTime.UtcNow.Ticks };
            await DependencyService.Get<IWorkoutHistoryRepository>().InsertWorkoutHistory(run);
            Sync();
            // The second folder starts with the workout and the run as they stood, with no
            // exercise and no round.
            var second = await SignedInPhone(email);

            // the first phone adds an exercise to the workout and a round to the run, as the edit page and the timer do
            Phone.StartDataLayer(first);
            await DependencyService.Get<IExerciseRepository>().InsertExercise(new Exercise { GlobalId = Guid.NewGuid().ToString("N"), ExerciseName = "Squats", _GroupId = workout.GroupId, WorkoutGlobalId = workout.GlobalId, LastModifiedUTC = DateTime.UtcNow.Ticks });
            // The parent is updated after each child insert, in the order the edit page and the
            // timer use. Both children must then arrive in the other folder.
            await DependencyService.Get<IWorkoutRepository>().UpdateGroup(workout);
            await DependencyService.Get<IExerciseHistoryRepository>().InsertExerciseHistory(new ExerciseHistory { GlobalId = Guid.NewGuid().ToString("N"), RoundName = "Squats", WorkoutSetNumber = 1, _HistoryId = run.HistoryId, WorkoutHistoryGlobalId = run.GlobalId }, false);
            await DependencyService.Get<IWorkoutHistoryRepository>().UpdateHistoryOnly(run);
            Sync();
            Phone.StartDataLayer(second);
            Sync();

            Assert.Equal("Squats", (await DependencyService.Get<IWorkoutRepository>().GetWorkoutsWithExercises()).Single().Exercises.Single().ExerciseName);
            Assert.Equal("Squats", (await DependencyService.Get<IWorkoutHistoryRepository>().GetWorkoutHistoriesWithChildren()).Single().Rounds.Single().RoundName);
        }

        [Fact]
        public async Task HighscoreShowsTwoUsersInOrderWithTheirRanks()
        {
            // The prefixes keep the two masked addresses distinct in the list; the lines searched
            // for below begin with them.
            var ahead = "x" + Server.NewEmail();
            var caller = "y" + Server.NewEmail();
            await SyncedAccount(ahead, 5);
            await SyncedAccount(caller, 4);

            var phone = new FitMate.Device.Phone();
            Restore(phone, caller);
            // The list is read line by line: a rank sits on the line before an address, and the
            // points on the line after.
            var lines = phone.Run("tap trophysec").Split('\n').Select(l => l.Trim()).ToList();

            var first = lines.IndexOf("xu***@example.com");
            var second = lines.IndexOf("yu***@example.com");
            // first > 0 makes sure a rank line exists above the leader; the whole list is the
            // failure message.
            Assert.True(first > 0 && second > first, string.Join("\n", lines));
            Assert.Equal("5 pts", lines[first + 1]);
            Assert.Equal("4 pts", lines[second + 1]);
            // Adjacent ranks: with 5 points against 4, the caller is exactly one place behind the
            // leader.
            Assert.Equal(int.Parse(lines[first - 1]) + 1, int.Parse(lines[second - 1]));
            Assert.Empty(phone.Errors);
        }

        // the runner as its own program, pointed at a server that names the latest version; the banner shows on the
        // next main page after the start's check
        static string MainPageAfterStart(string serverUrl, int versionCode)
        {
            // Each call is a separate run of the program with its own version code. The script
            // sets up a first workout to reach the main page, then taps settingssec and
            // stopwatchsec. Only the output from that last tap onward is returned.
            var text = Phone.RunAsProgram($"--version-code {versionCode}", serverUrl, "tap ok", "tap Create your first workout", "type NameInput Legs", "tap addsmall", "type NameInput Squat", "tap ok", "tap ok", "tap settingssec", "tap stopwatchsec", "quit");
            return text.Substring(text.LastIndexOf("> tap stopwatchsec", StringComparison.Ordinal));
        }

        [Fact]
        public void UpdateBannerOnlyForANewerVersion()
        {
            // The server names version 3 as the latest; disposing it when the test ends stops it.
            using var server = new OtherServer("--AndroidVersion 3");

            // Version code 2 is below the server's 3 and must get the banner; 3 equals it and must
            // not.
            var older = MainPageAfterStart(server.Url, 2);
            var latest = MainPageAfterStart(server.Url, 3);

            Assert.Contains("(MainPage)", older);
            Assert.Contains("A better version of FitMate is available.", older);
            Assert.Contains("(MainPage)", latest);
            Assert.DoesNotContain("A better version of FitMate is available.", latest);
        }
    }
}
