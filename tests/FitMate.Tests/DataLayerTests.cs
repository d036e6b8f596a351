/*
 * Checks that workouts, workout histories and settings written through the app's repositories can
 * be read back from the data folder. Each test makes a new data folder and starts the data layer
 * on it. It writes through a repository taken from DependencyService, then in three of the four
 * tests starts the data layer again on the same folder before reading back. Because of that
 * restart, the assertions check what reached storage rather than objects still held in memory. The
 * last test reads back without a restart and checks that a note update moves LastModifiedUTC
 * forward on the workout and on its shadow copy.
 */
using FenbeVel.FitMate.Forms.Models;
using FenbeVel.FitMate.Forms.Repositories;
using Xamarin.Forms;
using Xunit;

namespace FitMate.Tests
{
    public class DataLayerTests
    {
        /// <summary>
        /// each exercise gets a fresh 32-hex-digit GlobalId (format "N" has no hyphens) and a
        /// 40-second set, with the "00" minutes and "40" seconds agreeing with TotalSetSec 40.
        /// </summary>
        static Exercise NewExercise(string name, int order) => new Exercise { GlobalId = Guid.NewGuid().ToString("N"), ExerciseName = name, ExerciseOrder = order, SetMin = "00", SetSec = "40", TotalSetSec = 40 };

        [Fact]
        public async Task WorkoutWithExercisesComesBackInOrder()
        {
            var folder = Phone.NewDataFolder();
            Phone.StartDataLayer(folder);
            var workout = new Workout
            {
                GlobalId = Guid.NewGuid().ToString("N"),
                GroupName = "Legs",
                NumOfWorkoutSets = 3,
                ExerciseOrder = ExerciseTrainingOrder.Station,
                Exercises = new List<Exercise> { NewExercise("Squat", 0), NewExercise("Lunge", 1), NewExercise("Plank", 2) }
            };
            // the read below uses workout.GroupId, so the insert must set it on the object passed
            // in.
            await DependencyService.Get<IWorkoutRepository>().InsertGroup(workout);

            // started again on the same folder, so GetGroup reads what the insert left on disk.
            Phone.StartDataLayer(folder);
            var stored = await DependencyService.Get<IWorkoutRepository>().GetGroup(workout.GroupId);

            Assert.Equal("Legs", stored.GroupName);
            Assert.Equal(ExerciseTrainingOrder.Station, stored.ExerciseOrder);
            // the names must come back in insertion order, which is also their ExerciseOrder of 0,
            // 1 and 2.
            Assert.Equal(new[] { "Squat", "Lunge", "Plank" }, stored.Exercises.Select(e => e.ExerciseName));
            // every stored exercise must carry its workout's GroupId as _GroupId.
            Assert.All(stored.Exercises, e => Assert.Equal(workout.GroupId, e._GroupId));
        }

        [Fact]
        public async Task WorkoutHistoryWithRoundsComesBack()
        {
            var folder = Phone.NewDataFolder();
            Phone.StartDataLayer(folder);
            var history = new WorkoutHistory
            {
                GlobalId = Guid.NewGuid().ToString("N"),
                WorkoutName = "Legs",
                StartTime = DateTime.UtcNow.Ticks,
                NumOfSets = 2,
                Rounds = new List<ExerciseHistory>
                {
                    new ExerciseHistory { GlobalId = Guid.NewGuid().ToString("N"), RoundName = "Squat", WorkoutSetNumber = 1, SetSec = "40" },
                    new ExerciseHistory { GlobalId = Guid.NewGuid().ToString("N"), RoundName = "Squat", WorkoutSetNumber = 2, Quantity = 15 }
                }
            };
            await DependencyService.Get<IWorkoutHistoryRepository>().InsertWorkoutHistory(history);

            Phone.StartDataLayer(folder);
            // like GroupId above, HistoryId is read from the object after InsertWorkoutHistory has
            // run.
            var stored = await DependencyService.Get<IWorkoutHistoryRepository>().GetWorkoutHistoryWithChildren(history.HistoryId);

            Assert.Equal("Legs", stored.WorkoutName);
            // the set numbers are sorted before the comparison, so the test does not depend on the
            // order in which rounds are returned.
            Assert.Equal(new[] { 1, 2 }, stored.Rounds.Select(r => r.WorkoutSetNumber).OrderBy(n => n));
            // only the second round has a Quantity; the first is timed with SetSec "40".
            Assert.Equal(15, stored.Rounds.Single(r => r.WorkoutSetNumber == 2).Quantity);
        }

        [Fact]
        public async Task SavedSettingIsReadByANewRepository()
        {
            var folder = Phone.NewDataFolder();
            Phone.StartDataLayer(folder);
            var repository = DependencyService.Get<ISettingsRepository>();
            // SaveSettingsAsync takes no argument, so the object changed here is the one GetAsync
            // handed out.
            var settings = await repository.GetAsync();
            settings.CurrentGroupId = 7;
            settings.SilentMode = true;
            await repository.SaveSettingsAsync();
            // a second save must overwrite the first: SilentMode comes back false while
            // CurrentGroupId 7 from the first save is kept.
            settings.SilentMode = false;
            await repository.SaveSettingsAsync();

            Phone.StartDataLayer(folder);
            var stored = await DependencyService.Get<ISettingsRepository>().GetAsync();

            Assert.Equal(7, stored.CurrentGroupId);
            Assert.False(stored.SilentMode);
        }

        [Fact]
        public async Task WorkoutNoteChangeMovesLastModifiedForward()
        {
            var folder = Phone.NewDataFolder();
            Phone.StartDataLayer(folder);
            // LastModifiedUTC starts at 1 tick, far in the past, so the later checks can only pass
            // if the update stamps a new time.
            var workout = new Workout { GlobalId = Guid.NewGuid().ToString("N"), GroupName = "Arms", LastModifiedUTC = 1 };
            var workouts = DependencyService.Get<IWorkoutRepository>();
            await workouts.InsertGroup(workout);
            var shadows = DependencyService.Get<IShadowRepository>();
            // the shadow row is built from the same workout, so it can be checked for the same
            // timestamp change.
            await shadows.InsertWorkouts(new[] { new ShadowWorkout(workout.ToTransportObject()) });

            workout.WarmupNote = "slow";
            // taken just before the update, so any time the update stamps is at least this value.
            var before = DateTime.UtcNow.Ticks;
            await workouts.UpdateWorkoutNote(workout);

            var stored = await workouts.GetGroup(workout.GroupId);
            Assert.Equal("slow", stored.WarmupNote);
            Assert.True(stored.LastModifiedUTC >= before);
            // the note update must also move the shadow copy's timestamp, not only the workout's.
            Assert.True((await shadows.GetWorkouts()).Single().LastModifiedUTC >= before);
        }
    }
}
