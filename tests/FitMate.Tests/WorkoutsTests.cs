/*
 * Tests editing, deleting and picking workouts end to end by driving a simulated phone with text
 * commands and checking the screen text each command returns. Each test gets a fresh data folder
 * and seeds it through StoreWorkouts before the phone starts on that folder. Scripted taps are
 * mixed with direct view-model calls. Results are then read back through the repositories that
 * DependencyService hands out.
 */
using FenbeVel.FitMate.Forms.Models;
using FenbeVel.FitMate.Forms.Repositories;
using FenbeVel.FitMate.Forms.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace FitMate.Tests
{
    public class WorkoutsTests
    {
        [Fact]
        public async Task EditedWorkoutIsStoredAndShownAndDeletingItLeadsToPickingAnother()
        {
            var folder = Phone.NewDataFolder();
            // Seeding must come before phone.Start, because it starts the data layer on the folder
            // and makes Arms the current workout, which the taps below edit.
            var (arms, legs) = await StoreWorkouts(folder);
            var phone = new FitMate.Device.Phone();
            phone.Start(folder);
            phone.Run("tap plusxs");
            phone.Run("tap editsmall");
            phone.Run("type NameInput Arms day");
            // Moves the second exercise, Dips, above Curls, as the stored order Dips, Curls
            // asserted below confirms.
            phone.Run("tap upsmall 2");

            var screen = phone.Run("tap ok");

            Assert.Contains("(MainPage)", screen);
            Assert.Contains("Arms day", screen);
            var stored = await DependencyService.Get<IWorkoutRepository>().GetGroup(arms.GroupId);
            Assert.Equal("Arms day", stored.GroupName);
            Assert.Equal(new[] { "Dips", "Curls" }, stored.Exercises.Select(e => e.ExerciseName));
            // Saving must stamp a newer tick count than the one Arms got when it was seeded.
            Assert.True(stored.LastModifiedUTC > arms.LastModifiedUTC);
            // a run starts with the exercise now first
            screen = phone.Run("tap StartStopButton");
            // Stripping carriage returns lets the check pass whether the screen text uses CRLF or
            // LF line breaks.
            Assert.Contains("Dips\nExercise 1/2", screen.Replace("\r", ""));
            // A second tap stops the run before the menu is used again.
            phone.Run("tap StartStopButton");

            // deleting the current workout: pick another one to go on with
            phone.Run("tap plusxs");
            phone.Run("tap deletesmall");
            screen = phone.Run("answer OK");
            // Once the current workout is deleted, the app shows the selection page instead of the
            // main page, and Arms day is no longer listed.
            Assert.Contains("(WorkoutSelectionPage)", screen);
            Assert.DoesNotContain("Arms day", screen);
            screen = phone.Run("tap Legs");

            Assert.Contains("(MainPage)", screen);
            Assert.Contains("Legs", screen);
            phone.Run("quit");
            Assert.Empty(phone.Errors);
            // Restarting the data layer after quit reads back what was persisted: Legs is now
            // current and is the only workout left.
            Phone.StartDataLayer(folder);
            Assert.Equal(legs.GroupId, (await DependencyService.Get<ISettingsRepository>().GetAsync()).CurrentGroupId);
            Assert.Equal(new[] { "Legs" }, (await DependencyService.Get<IWorkoutRepository>().GetWorkoutsWithExercises()).Select(w => w.GroupName));
        }

        [Fact]
        public async Task EditRules()
        {
            var folder = Phone.NewDataFolder();
            var (arms, _) = await StoreWorkouts(folder, "Push-ups");
            var phone = new FitMate.Device.Phone();
            phone.Start(folder);
            // The asserts below imply it starts on Arms with Curls0, Dips1, Push-ups2; swapping 0
            // and 1 gives Dips, Curls, Push-ups.
            var vm = new WorkoutEditViewModel();
            // Each row is written as name, order, then ^ if it can move up and v if it can move
            // down. For example, Curls1^v is a middle row that can move both ways.
            string Names() => string.Join(",", vm.Exercises.Select(e => $"{e.RoundName}{e.ExerciseOrder}{(e.CanUp ? "^" : "")}{(e.CanDown ? "v" : "")}"));

            // moving the first down and the last up: orders and up/down buttons follow
            vm.SwapExercise(0, 1);
            Assert.Equal("Dips0v,Curls1^v,Push-ups2^", Names());
            vm.SwapExercise(2, 1);
            Assert.Equal("Dips0v,Push-ups1^v,Curls2^", Names());
            // an exercise put first: it can't go up, the one it pushed down can
            vm.InsertExerciseInMemoryAt(0, new ExerciseViewModel { RoundName = "Squats", SetHr = "0", SetMin = "00", SetSec = "00", NoRest = true });
            Assert.Equal("Squats0v,Dips1^v,Push-ups2^v,Curls3^", Names());
            // Removing Squats again restores Dips, Push-ups, Curls, so index 2 below targets
            // Curls.
            vm.RemoveExerciseInMemoryAt(0);
            // deleting the last exercise: the one before becomes last, and the store loses it
            vm.RemoveExerciseInMemoryAt(2);
            Assert.Equal("Dips0v,Push-ups1^", Names());
            Assert.Equal(2, vm.NumOfExercises);
            // Until this commit the removals exist only in memory; afterwards the stored Arms has
            // lost Curls.
            await vm.CommitChange();
            var stored = await DependencyService.Get<IWorkoutRepository>().GetGroup(arms.GroupId);
            Assert.Equal(new[] { "Dips", "Push-ups" }, stored.Exercises.Select(e => e.ExerciseName));

            // saving needs a name, and a warm-up or an exercise
            phone.Run("tap plusxs");
            phone.Run("tap editsmall");
            phone.Run("type NameInput");
            Assert.Contains("Workout name can't be empty.", phone.Run("tap ok"));
            phone.Run("answer OK");
            phone.Run("type NameInput Arms");
            // Deletes both remaining exercises, each confirmed with OK, so Arms, which has no
            // warm-up, is left with nothing to save.
            for (var i = 0; i < 2; i++)
            {
                phone.Run("tap deletesmall");
                phone.Run("answer OK");
            }
            Assert.Contains("A workout without a warm-up needs at least one exercise.", phone.Run("tap ok"));
            Assert.Empty(phone.Errors);

            // an exercise of over an hour shows its hours
            var round = new AddEditRoundViewModel();
            round.Initialize(new ExerciseViewModel { SetHr = "1", SetMin = "00", SetSec = "30", RestHr = "0", RestMin = "00", RestSec = "10" });
            // One hour, zero minutes and 30 seconds formats as h:mm:ss, while a 10-second rest
            // under an hour drops the hours and shows mm:ss.
            Assert.Equal(("1:00:30", "00:10"), (round.SetTimeString, round.RestTimeString));
        }

        [Fact]
        public async Task TwoWorkoutsDeletedInARowLeaveTheThird()
        {
            var folder = Phone.NewDataFolder();
            await StoreWorkouts(folder);
            foreach (var name in new[] { "Back", "Core" })
                await DependencyService.Get<IWorkoutRepository>().InsertGroup(new Workout { GlobalId = Guid.NewGuid().ToString("N"), GroupName = name, NumOfWorkoutSets = 1 });
            var phone = new FitMate.Device.Phone();
            phone.Start(folder);
            var vm = new WorkoutSelectionViewModel();
            vm.LoadData();
            // LoadData is not awaited, so the wait gives it time to fill Workouts before the ids
            // are read.
            phone.Run("wait 0.5");
            var ids = vm.Workouts.Select(w => w.GroupId).ToList();

            // Both deletes are issued back to back without waiting, and the one-second wait lets
            // them finish before checking.
            vm.DeleteWorkout(ids[0]);
            vm.DeleteWorkout(ids[1]);
            phone.Run("wait 1");

            Assert.Equal(new[] { ids[2] }, vm.Workouts.Select(w => w.GroupId));
            var stored = await DependencyService.Get<IWorkoutRepository>().GetWorkoutsWithExercises();
            // Names are sorted on both sides because the store's order isn't fixed. Arms stays in
            // the store beside the one workout still listed.
            Assert.Equal(new[] { "Arms", vm.Workouts[0].WorkoutName }.OrderBy(n => n), stored.Select(w => w.GroupName).OrderBy(n => n));
            Assert.Empty(phone.Errors);
        }

        // "Arms" (current, no warm-up: Curls then Dips and the extra exercises) and "Legs"
        static async Task<(Workout, Workout)> StoreWorkouts(string dataFolder, params string[] extraExercises)
        {
            Phone.StartDataLayer(dataFolder);
            // Every seeded exercise runs 30 seconds with 10 seconds of rest, and its totals match
            // its h/m/s fields.
            Exercise NewExercise(string name, int order) => new Exercise { GlobalId = Guid.NewGuid().ToString("N"), ExerciseName = name, ExerciseOrder = order, SetHr = "0", SetMin = "00", SetSec = "30", TotalSetSec = 30, RestHr = "0", RestMin = "00", RestSec = "10", TotalRestSec = 10 };
            var arms = new Workout
            {
                GlobalId = Guid.NewGuid().ToString("N"),
                GroupName = "Arms",
                NumOfWorkoutSets = 1,
                LastModifiedUTC = DateTime.UtcNow.Ticks,
                Exercises = new[] { "Curls", "Dips" }.Concat(extraExercises).Select(NewExercise).ToList()
            };
            var legs = new Workout
            {
                GlobalId = Guid.NewGuid().ToString("N"),
                GroupName = "Legs",
                NumOfWorkoutSets = 3,
                Exercises = new List<Exercise> { NewExercise("Squats", 0) }
            };
            var repository = DependencyService.Get<IWorkoutRepository>();
            await repository.InsertGroup(arms);
            await repository.InsertGroup(legs);
            var settingsRepo = DependencyService.Get<ISettingsRepository>();
            var settings = await settingsRepo.GetAsync();
            // Arms becomes the current workout that the edit and delete flows act on.
            settings.CurrentGroupId = arms.GroupId;
            settings.DatabaseVersion = 4;
            settings.WelcomePageVersion = 1;
            settings.AnnounceFeature = true;
            await settingsRepo.SaveSettingsAsync();
            return (arms, legs);
        }
    }
}
