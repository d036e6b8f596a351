/*
 * Checks the upgrade of data left by older database versions. One test starts the app on version 1
 * data and follows the welcome page to the upgraded workouts. The other calls each upgrade step of
 * DataUpdateViewModel in turn on version 0 data and checks the stored rows after each one.
 * StoreOldDatabase writes the old data through the current repositories, leaves unset the fields a
 * version lacked, and stores the old version number in the settings. The steps build on one
 * another, so they are called in order from V1 to V4.
 */
using FenbeVel.FitMate.Forms.Models;
using FenbeVel.FitMate.Forms.Repositories;
using FenbeVel.FitMate.Forms.Utils;
using FenbeVel.FitMate.Forms.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace FitMate.Tests
{
    public class UpgradeTests
    {
        [Fact]
        public async Task Version1DataIsUpgradedThenWelcomeLeadsToTheWorkouts()
        {
            var folder = Phone.NewDataFolder();
            await StoreOldDatabase(folder, 1);
            var phone = new FitMate.Device.Phone();

            var screen = phone.Start(folder);

            // Old data with welcome page version 0 sends the start to the upgrade welcome page.
            Assert.Contains("(UpgradeUserWelcomePage)", screen);
            screen = phone.Run("tap ok");
            Assert.Contains("(MainPage)", screen);
            // An alert may or may not appear on the main page, so it is answered only when the
            // screen shows one.
            if (screen.Contains("-- alert"))
                phone.Run("answer Maybe later");
            Assert.Contains("2:30 min warm-up, 2 exercises", phone.Run("tap plusxs"));
            // The unnamed workout is listed under the name the upgrade generated for it.
            phone.Run("tap " + SecondSetupViewModel.GenerateWorkoutName());
            // Stretch, which had no warm-up and no exercises, now shows the one-minute warm-up the
            // upgrade gave it.
            Assert.Contains("Stretch\n1 min warm-up, no exercise", phone.Run("tap plusxs").Replace("\r", ""));
            phone.Run("quit");
            // The data layer starts again on the same folder after quitting, so the version is
            // read from storage; 4 is the version after all the steps.
            Phone.StartDataLayer(folder);
            Assert.Equal(4, (await DependencyService.Get<ISettingsRepository>().GetAsync()).DatabaseVersion);
            Assert.Empty(phone.Errors);
        }

        [Fact]
        public async Task EachVersionStepUpgradesTheStoredRows()
        {
            var folder = Phone.NewDataFolder();
            // Version 0 data also lacks global ids and colours, so every step has something to
            // change.
            await StoreOldDatabase(folder, 0);
            var vm = new DataUpdateViewModel();
            var workouts = DependencyService.Get<IWorkoutRepository>();
            var histories = DependencyService.Get<IWorkoutHistoryRepository>();

            // v1: global ids and colours, the run linked to its workout by name and its rounds to the exercises
            await vm.UpgradeDatabaseToV1();
            var stored = await workouts.GetWorkoutsWithExercises();
            // stored[1] is the unnamed workout, and its first exercise is Squat, the exercise the
            // stored round refers to.
            var squat = stored[1].Exercises[0];
            var run = (await histories.GetWorkoutHistoriesWithChildren()).Single();
            // Every workout got one of the default colours, and the run and its round copy the ids
            // and colours of their workout and exercise.
            Assert.All(stored, w => Assert.Contains(w.ColorCode, Constants.DefaultColorCodes));
            Assert.Equal((stored[1].GlobalId, stored[1].ColorCode), (run.WorkoutGlobalId, run.ColorCode));
            Assert.Equal((squat.GlobalId, squat.ColorCode, squat.RestColorCode), (run.Rounds[0].ExerciseGlobalId, run.Rounds[0].ColorCode, run.Rounds[0].RestColorCode));
            Assert.Equal(run.GlobalId, run.Rounds[0].WorkoutHistoryGlobalId);

            // v2: a name for the unnamed workout, a one-minute warm-up for the one without warm-up or exercises
            await vm.UpgradeDatabaseToV2();
            stored = await workouts.GetWorkoutsWithExercises();
            // The empty name is replaced by the generated one. Stretch gets HasWarmupTime, 1 in
            // WarmupMin2 and 60 total seconds, while Min2 stays 0. The unnamed workout's 2:30
            // warm-up is left as stored.
            Assert.Equal(SecondSetupViewModel.GenerateWorkoutName(), stored[1].GroupName);
            Assert.Equal((true, 1, 60, 0), (stored[0].HasWarmupTime, stored[0].WarmupMin2, stored[0].TotalWarmupSec, stored[0].Min2));
            Assert.Equal((2, 3, 150), (stored[1].WarmupMin2, stored[1].WarmupSec1, stored[1].TotalWarmupSec));

            // v3: modification times and estimates (warm-up, sets and the rests taken)
            await vm.UpgradeDatabaseToV3();
            stored = await workouts.GetWorkoutsWithExercises();
            run = (await histories.GetWorkoutHistoriesWithChildren()).Single();
            // Stretch's estimate is its 60 s warm-up. The unnamed one's adds the 150 s warm-up,
            // Squat's 40 s set and 20 s rest, and Plank's 30 s set, 240 in all. Plank's 10 s rest
            // is left out because it is marked no rest.
            Assert.Equal(new[] { 60, 150 + 40 + 20 + 30 }, stored.Select(w => w.EstimateTotalWorkoutSec));
            // Exercises is null for Stretch, hence the empty list. Every exercise, Stretch itself,
            // the run and its round must then carry a modification time above zero.
            Assert.All(stored.SelectMany(w => w.Exercises ?? new List<Exercise>()).Select(e => e.LastModifiedUTC).Concat(new[] { stored[0].LastModifiedUTC, run.LastModifiedUTC, run.Rounds[0].LastModifiedUTC }), t => Assert.True(t > 0));

            // v4: auto-move on, and the goals of past runs are what was done
            await vm.UpgradeDatabaseToV4();
            stored = await workouts.GetWorkoutsWithExercises();
            run = (await histories.GetWorkoutHistoriesWithChildren()).Single();
            Assert.All(stored, w => Assert.True(w.AutoMoveNext));
            Assert.All(stored[1].Exercises, e => Assert.True(e.AutoMoveNextSet && e.AutoMoveNextRest));
            // The past run's goals are copied from what it did: the 2:30 warm-up, and Squat's 40 s
            // set and 20 s rest, in the same string fields.
            Assert.Equal(("0", "02", "30"), (run.WarmupGoalHr, run.WarmupGoalMin, run.WarmupGoalSec));
            Assert.Equal(("00", "40", "00", "20"), (run.Rounds[0].SetGoalMin, run.Rounds[0].SetGoalSec, run.Rounds[0].RestGoalMin, run.Rounds[0].RestGoalSec));
        }

        // a database as version 0 or 1 left it (version 1 gave the global ids and colours; neither gave a warm-up to a
        // workout without exercises, an estimate, modification times, goals or auto-move), with the current workout
        // "Stretch" and the welcome page of the upgrade not yet seen. Returns the workouts: "Stretch" (no warm-up, no
        // exercises) and an unnamed one (a 2:30 warm-up, two exercises) with a run.
        public static async Task<Workout[]> StoreOldDatabase(string dataFolder, int version)
        {
            // The data layer is started on the folder first, so the repositories below write into
            // it.
            Phone.StartDataLayer(dataFolder);
            var workouts = DependencyService.Get<IWorkoutRepository>();
            var stretch = new Workout { GlobalId = Guid.NewGuid().ToString("N"), GroupName = "Stretch", NumOfWorkoutSets = 1, ColorCode = "BD3E37" };
            var unnamed = new Workout
            {
                GlobalId = Guid.NewGuid().ToString("N"),
                GroupName = "",
                HasWarmupTime = true,
                WarmupMin2 = 2,
                WarmupSec1 = 3,
                TotalWarmupSec = 150,
                NumOfWorkoutSets = 2,
                ColorCode = "497FEB",
                Exercises = new List<Exercise>
                {
                    new Exercise { GlobalId = Guid.NewGuid().ToString("N"), ExerciseName = "Squat", ExerciseOrder = 0, SetMin = "00", SetSec = "40", TotalSetSec = 40, RestMin = "00", RestSec = "20", TotalRestSec = 20, ColorCode = "497FEB", RestColorCode = "A5E6FC" },
                    new Exercise { GlobalId = Guid.NewGuid().ToString("N"), ExerciseName = "Plank", ExerciseOrder = 1, SetMin = "00", SetSec = "30", TotalSetSec = 30, NoRest = true, RestSec = "10", TotalRestSec = 10, ColorCode = "E91E63", RestColorCode = "F6BCBB" }
                }
            };
            if (version == 0)
            {
                foreach (var workout in new[] { stretch, unnamed })
                {
                    // Version 0 rows had no global ids or colours, so these are cleared on both
                    // workouts and on every exercise; Exercises is null for Stretch, hence the ?.
                    // operator.
                    workout.GlobalId = workout.ColorCode = null;
                    workout.Exercises?.ForEach(e => e.GlobalId = e.ColorCode = e.RestColorCode = null);
                }
            }
            // InsertGroup runs before the settings are saved, since CurrentGroupId takes the
            // GroupId of the stored Stretch.
            await workouts.InsertGroup(stretch);
            await workouts.InsertGroup(unnamed);
            // The run points to the unnamed workout's global id, which is null at version 0, and
            // its one round points to Squat the same way.
            var history = new WorkoutHistory
            {
                GlobalId = version == 0 ? null : Guid.NewGuid().ToString("N"),
                WorkoutGlobalId = unnamed.GlobalId,
                WorkoutName = "",
                ColorCode = unnamed.ColorCode,
                StartTime = DateTime.UtcNow.AddDays(-30).Ticks,
                WarmupHr = "0", WarmupMin = "02", WarmupSec = "30",
                Rounds = new List<ExerciseHistory>
                {
                    new ExerciseHistory { GlobalId = version == 0 ? null : Guid.NewGuid().ToString("N"), ExerciseGlobalId = unnamed.Exercises[0].GlobalId, RoundName = "Squat", WorkoutSetNumber = 1, SetHr = "0", SetMin = "00", SetSec = "40", RestHr = "0", RestMin = "00", RestSec = "20" }
                }
            };
            await DependencyService.Get<IWorkoutHistoryRepository>().InsertWorkoutHistory(history);
            var settingsRepo = DependencyService.Get<ISettingsRepository>();
            var settings = await settingsRepo.GetAsync();
            settings.CurrentGroupId = stretch.GroupId;
            // Storing the old version with welcome page 0 marks the data as old for the next start
            // or for the upgrade steps.
            settings.DatabaseVersion = version;
            settings.WelcomePageVersion = 0;
            await settingsRepo.SaveSettingsAsync();
            return new[] { stretch, unnamed };
        }
    }
}
