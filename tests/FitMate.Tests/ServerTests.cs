/*
 * Exercises the app's account and sync code against a test server. It covers sign-up, verification
 * and sign-in through IAWSService, the exceptions that service passes on, restoring synced
 * workouts and history into a second data folder, a deletion reaching that folder, and clearing a
 * refused premium receipt. Each test starts the data layer on a folder from Phone.NewDataFolder
 * before it fetches any service from DependencyService. To move between two folders, a test starts
 * the data layer again on the other one. BackgroundSync runs the sync worker synchronously and
 * reports whether it moved the last-sync time forward.
 */
using Amazon.CognitoIdentityProvider.Model;
using FenbeVel.FitMate.Forms.Droid.Services;
using FenbeVel.FitMate.Forms.Models;
using FenbeVel.FitMate.Forms.Repositories;
using FenbeVel.FitMate.Forms.Services;
using Xamarin.Forms;
using Xunit;

namespace FitMate.Tests
{
    public class ServerTests
    {
        const string Password = "secret123";

        /// <summary>
        /// Signs up a fresh address and verifies it with the code the test server holds for it, so
        /// the account can sign in at once. The service comes from DependencyService, so the caller
        /// must have started a data layer first.
        /// </summary>
        static async Task<string> NewAccount()
        {
            var email = Server.NewEmail();
            var aws = DependencyService.Get<IAWSService>();
            await aws.SignUp(email, Password);
            await aws.VerifyAccount(email, Server.CodeFor(email));
            return email;
        }

        // the app's own background sync, as WorkManager runs it; true when it synced to the end
        static bool BackgroundSync()
        {
            var settings = DependencyService.Get<ISettingsRepository>().Get();
            // A null last-sync time counts as DateTime.MinValue, so the first sync of a new
            // install still reads as progress. The later read goes through this same settings
            // object, so the result depends on the worker updating that instance.
            var before = settings.LastSyncUTC ?? DateTime.MinValue;
            new BackgroundSyncWorker(Android.App.Application.Context, new AndroidX.Work.WorkerParameters()).DoWork();
            return (settings.LastSyncUTC ?? DateTime.MinValue) > before;
        }

        [Fact]
        public async Task SignUpVerifyAndSignIn()
        {
            Phone.StartDataLayer(Phone.NewDataFolder());
            var email = await NewAccount();

            await DependencyService.Get<IAWSService>().SignIn(email, Password);

            var settings = DependencyService.Get<ISettingsRepository>().Get();
            Assert.Equal(email, settings.SignInUser);
            Assert.True(settings.UserAccount.IsAccessTokenValid());
            Assert.True(settings.UserAccount.IsRefreshTokenValid());
        }

        [Fact]
        public async Task AccountErrorsReachTheApp()
        {
            Phone.StartDataLayer(Phone.NewDataFolder());
            var aws = DependencyService.Get<IAWSService>();
            var email = Server.NewEmail();
            await aws.SignUp(email, Password);

            // Signing in before verification must surface the server's own exception type to the
            // app.
            await Assert.ThrowsAsync<UserNotConfirmedException>(() => aws.SignIn(email, Password));
            // The wrong code is certain to differ from the real one: if the real code equals the
            // first candidate, the second is sent instead.
            await Assert.ThrowsAsync<CodeMismatchException>(() => aws.VerifyAccount(email, "000000" == Server.CodeFor(email) ? "111111" : "000000"));
            await aws.VerifyAccount(email, Server.CodeFor(email));
            await Assert.ThrowsAsync<NotAuthorizedException>(() => aws.SignIn(email, "wrong-password"));
            await Assert.ThrowsAsync<UsernameExistsException>(() => aws.SignUp(email, Password));
        }

        [Fact]
        public async Task SyncedWorkoutsAndHistoryAreRestoredOnANewInstall()
        {
            var first = Phone.NewDataFolder();
            Phone.StartDataLayer(first);
            var email = await NewAccount();
            await DependencyService.Get<IAWSService>().SignIn(email, Password);
            var workout = new Workout
            {
                GlobalId = Guid.NewGuid().ToString("N"),
                GroupName = "Legs",
                NumOfWorkoutSets = 2,
                LastModifiedUTC = DateTime.UtcNow.Ticks,
                Exercises = new List<Exercise>
                {
                    new Exercise { GlobalId = Guid.NewGuid().ToString("N"), ExerciseName = "Squat", ExerciseOrder = 0, LastModifiedUTC = DateTime.UtcNow.Ticks },
                    new Exercise { GlobalId = Guid.NewGuid().ToString("N"), ExerciseName = "Lunge", ExerciseOrder = 1, LastModifiedUTC = DateTime.UtcNow.Ticks }
                }
            };
            // The exercises get the workout's global id before InsertGroup, so they are stored
            // linked to it; the restore below reads them back under that workout.
            workout.Exercises.ForEach(e => e.WorkoutGlobalId = workout.GlobalId);
            await DependencyService.Get<IWorkoutRepository>().InsertGroup(workout);
            var historyId = Guid.NewGuid().ToString("N");
            await DependencyService.Get<IWorkoutHistoryRepository>().InsertWorkoutHistory(new WorkoutHistory
            {
                GlobalId = historyId,
                WorkoutGlobalId = workout.GlobalId,
                WorkoutName = "Legs",
                StartTime = DateTime.UtcNow.Ticks,
                LastModifiedUTC = DateTime.UtcNow.Ticks,
                Rounds = workout.Exercises.Select(e => new ExerciseHistory { GlobalId = Guid.NewGuid().ToString("N"), WorkoutHistoryGlobalId = historyId, ExerciseGlobalId = e.GlobalId, RoundName = e.ExerciseName, LastModifiedUTC = DateTime.UtcNow.Ticks }).ToList()
            });
            // The first folder's sync must finish before the second folder is used, or the account
            // would hold nothing to restore.
            Assert.True(BackgroundSync());

            var second = Phone.NewDataFolder();
            // A second, empty folder stands for a new install; signing in there and syncing is the
            // only way the workout can arrive.
            Phone.StartDataLayer(second);
            await DependencyService.Get<IAWSService>().SignIn(email, Password);
            Assert.True(BackgroundSync());

            var restored = Assert.Single(await DependencyService.Get<IWorkoutRepository>().GetWorkoutsWithExercises());
            Assert.Equal(workout.GlobalId, restored.GlobalId);
            Assert.Equal(new[] { "Squat", "Lunge" }, restored.Exercises.Select(e => e.ExerciseName));
            var history = Assert.Single(await DependencyService.Get<IWorkoutHistoryRepository>().GetWorkoutHistoriesWithChildren());
            // Rounds are sorted before comparing because their stored order is not checked;
            // descending string order puts Squat before Lunge, which matches the expected array.
            Assert.Equal(new[] { "Squat", "Lunge" }, history.Rounds.Select(r => r.RoundName).OrderByDescending(n => n));

            // deleted on the first phone as WorkoutSelectionViewModel.DeleteWorkout does it, then gone from the second at its next sync
            Phone.StartDataLayer(first);
            var shadows = DependencyService.Get<IShadowRepository>();
            // Shadow rows with the global ids and a new modification time are written before the
            // local delete, the order the selection view model uses, so the next sync can report
            // the deletion.
            await shadows.UpdateWorkouts(new[] { new ShadowWorkout { GlobalId = workout.GlobalId, LastModifiedUTC = DateTime.UtcNow.Ticks } });
            await shadows.UpdateExercises(workout.Exercises.Select(e => new ShadowExercise { GlobalId = e.GlobalId, LastModifiedUTC = DateTime.UtcNow.Ticks }));
            await DependencyService.Get<IWorkoutRepository>().DeleteWorkout(workout.GroupId);
            Assert.True(BackgroundSync());
            Phone.StartDataLayer(second);
            // Two syncs are needed: the first folder pushes the deletion, then the second pulls it
            // and must end with no workouts.
            Assert.True(BackgroundSync());
            Assert.Empty(await DependencyService.Get<IWorkoutRepository>().GetWorkoutsWithExercises());
        }

        [Fact]
        public async Task RefusedPremiumReceiptIsCleared()
        {
            var folder = Phone.NewDataFolder();
            Phone.StartDataLayer(folder);
            var email = await NewAccount();
            await DependencyService.Get<IAWSService>().SignIn(email, Password);
            var settings = DependencyService.Get<ISettingsRepository>().Get();
            // A receipt holding only a product id, which the test expects the server to refuse.
            // CommitPremiumInfo stores it before validation, so there is something to clear.
            settings.PremiumReceiptString = "{\"ProductId\":\"premium\"}";
            settings.PurchaseDateTick = DateTime.UtcNow.Ticks;
            await settings.CommitPremiumInfo();

            await DependencyService.Get<IAWSService>().Validate(settings.PremiumReceiptString);

            // After a fixed half-second pause, the data layer starts again on the same folder. The
            // receipt is then read from storage through GetAsync, not from the settings object
            // held above.
            await Task.Delay(500);
            Phone.StartDataLayer(folder);
            Assert.True(string.IsNullOrEmpty((await DependencyService.Get<ISettingsRepository>().GetAsync()).PremiumReceiptString));
        }
    }
}
