using FenbeVel.FitMate.Forms.Models;
using FenbeVel.FitMate.Forms.Repositories;
using FenbeVel.FitMate.Forms.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace FitMate.Tests
{
    public class CreateWorkoutTests
    {
        [Fact]
        public async Task FirstWorkoutIsSavedWithItsExercisesAndShownOnMainPage()
        {
            var folder = Phone.NewDataFolder();
            var phone = new FitMate.Device.Phone();
            phone.Start(folder);
            phone.Run("tap ok");
            phone.Run("tap Create your first workout");
            phone.Run("type NameInput Legs");
            // The warm-up time is left untouched, so its default of 60 s is what gets stored.
            phone.Run("toggle HasWarmupTimeSwitch");
            phone.Run("pick NumOfWorkoutSetsPicker 3");
            phone.Run("tap ExerciseOrderButton");
            phone.Run("tap Station");
            phone.Run("tap addsmall");
            phone.Run("type NameInput Squats");
            phone.Run("tap SetTimeButton");
            // Picking a set time makes the exercise time-based: 40 s set and 20 s rest.
            phone.Run("pick DurationPicker 00 40");
            phone.Run("tap ok");
            phone.Run("tap RestTimeButton");
            phone.Run("pick DurationPicker 00 20");
            phone.Run("tap ok");
            phone.Run("tap ok");
            phone.Run("tap addsmall");
            phone.Run("type NameInput Lunges");
            // The quantity switch makes this one quantity-based with a goal of 15.
            phone.Run("toggle HasQuantityGoalSwitch");
            phone.Run("type QuantityGoalEntry 15");
            Assert.Contains("Lunges", phone.Run("tap ok"));

            // The second OK saves the whole workout. The first one only closed the exercise page.
            var screen = phone.Run("tap ok");

            Assert.Contains("(MainPage)", screen);
            Assert.Contains("Legs", screen);
            // The app is quit before its database is read through freshly started repositories on
            // the same folder.
            phone.Run("quit");
            Assert.Empty(phone.Errors);
            Phone.StartDataLayer(folder);
            var settings = await DependencyService.Get<ISettingsRepository>().GetAsync();
            var stored = await DependencyService.Get<IWorkoutRepository>().GetGroup(settings.CurrentGroupId.Value);
            Assert.Equal("Legs", stored.GroupName);
            Assert.True(stored.HasWarmupTime);
            // the warm-up time shown at first, 1:00
            Assert.Equal(60, stored.TotalWarmupSec);
            Assert.Equal(3, stored.NumOfWorkoutSets);
            Assert.Equal(ExerciseTrainingOrder.Station, stored.ExerciseOrder);
            Assert.Equal(new[] { "Squats", "Lunges" }, stored.Exercises.Select(e => e.ExerciseName));
            Assert.Equal((40, 20, ExerciseType.TimeBased), (stored.Exercises[0].TotalSetSec, stored.Exercises[0].TotalRestSec, stored.Exercises[0].Type));
            Assert.Equal((ExerciseType.QuantityBased, 15d), (stored.Exercises[1].Type, stored.Exercises[1].QuantityGoal));
        }

        [Fact]
        public async Task ANewInstallStartedAgainKeepsItsDataWithoutTheUpgrade()
        {
            var folder = Phone.NewDataFolder();
            var phone = new FitMate.Device.Phone();
            phone.Start(folder);
            // One workout, one run started, stopped after 2 s and moved on. Stored later uses
            // Single, so exactly one of each must exist.
            foreach (var command in new[] { "tap ok", "tap Create your first workout", "type NameInput Legs", "tap addsmall", "type NameInput Squats", "tap ok", "tap ok", "tap StartStopButton", "wait 2", "tap StartStopButton", "tap MoveNextButton", "quit" })
                phone.Run(command);

            var before = await Stored(folder);
            // Starting again on the same folder must change none of the snapshot values,
            // identifiers included.
            var screen = phone.Start(folder);
            phone.Run("quit");

            Assert.Contains("(MainPage)", screen);
            Assert.Equal(before, await Stored(folder));
            Assert.Empty(phone.Errors);
        }

        static async Task<string> Stored(string folder)
        {
            Phone.StartDataLayer(folder);
            var workout = (await DependencyService.Get<IWorkoutRepository>().GetWorkoutsWithExercises()).Single();
            var run = (await DependencyService.Get<IWorkoutHistoryRepository>().GetWorkoutHistoriesWithChildren()).Single();
            var round = run.Rounds.Single();
            // One joined string lets a single equality compare every value.
            return string.Join(" ", workout.GlobalId, workout.Exercises[0].GlobalId, workout.EstimateTotalWorkoutSec, workout.AutoMoveNext, run.GlobalId, round.GlobalId, round.SetGoalSec, round.RestGoalSec);
        }

        [Fact]
        public void ExerciseNameSuggestionsFollowTheTextAndOneCanBePicked()
        {
            // the names used before are read once an app process: the runner as its own program
            var printed = Phone.RunAsProgram("", Server.Url, "tap ok", "tap Create your first workout", "type NameInput Legs", "tap addsmall", "type NameInput Side Lunges", "tap ok", "tap addsmall", "type NameInput Squats", "tap ok", "tap ok",
                "tap plusxs", "tap editsmall", "tap addsmall", "tap ok", "answer OK", "type NameEditInput Lun", "type NameEditInput Squ", "tap Squats", "quit");
            // Cuts the output from a command's echo line to the next echo. The command must not be
            // the last one: IndexOf would return -1 there. A command run twice is found at its
            // first echo.
            string Shown(string command)
            {
                var from = printed.IndexOf("> " + command + "\n", StringComparison.Ordinal);
                return printed.Substring(from, printed.IndexOf("\n> ", from, StringComparison.Ordinal) - from);
            }

            // "Lun" matches "Side Lunges" in the middle of the name, not only at its start.
            Assert.Contains("Side Lunges", Shown("type NameEditInput Lun"));
            Assert.DoesNotContain("Squats", Shown("type NameEditInput Lun"));
            Assert.DoesNotContain("Side Lunges", Shown("type NameEditInput Squ"));
            Assert.Contains("<NameInput: Squats>", Shown("tap Squats"));
        }

        [Fact]
        public void NamesUsedBeforeKeepTheirLimit()
        {
            // more names than are kept, read at once: the latest stay
            var names = Enumerable.Range(0, InMemoryHistories.MAX_HISTORY_IN_MEMORY + 1).Select(i => new ExerciseNameViewModel { Text = Guid.NewGuid().ToString("N") }).ToList();
            InMemoryHistories.InsertAtEnd(names, names.Count);
            Assert.Equal(InMemoryHistories.MAX_HISTORY_IN_MEMORY, InMemoryHistories.Size);
            Assert.Equal(names.Last().Text, InMemoryHistories.Get(InMemoryHistories.MAX_HISTORY_IN_MEMORY - 1).Text);

            // a name cut off to make room can be taken again
            InMemoryHistories.InsertAtEnd(new[] { new ExerciseNameViewModel { Text = "Plank" } }, 1);
            // This overload puts the single name in the last slot.
            InMemoryHistories.InsertAtEnd(names.Last());
            Assert.Equal(names.Last().Text, InMemoryHistories.Get(InMemoryHistories.MAX_HISTORY_IN_MEMORY - 1).Text);
        }

        [Fact]
        public void SetupSaysWhatIsMissing()
        {
            var phone = new FitMate.Device.Phone();
            phone.Start(Phone.NewDataFolder());
            phone.Run("tap ok");
            phone.Run("tap Create your first workout");

            // a workout needs a warm-up or an exercise, and a name
            Assert.Contains("Add a warm-up or at least one exercise to your workout.", phone.Run("tap ok"));
            phone.Run("answer OK");
            phone.Run("toggle HasWarmupTimeSwitch");
            Assert.Contains("Please enter a name for your workout.", phone.Run("tap ok"));
            phone.Run("answer OK");
            // a time of 00:00 can't be taken
            phone.Run("tap WarmupTimeButton");
            // 00:00 leaves OK disabled, and cancel keeps the earlier warm-up time.
            Assert.Contains("[ok] (disabled)", phone.Run("pick DurationPicker 00 00"));
            phone.Run("tap cancel");
            // an exercise needs a name (asked for in the name edit) and a quantity goal above zero
            phone.Run("tap addsmall");
            Assert.Contains("Exercise name can't be empty.", phone.Run("tap ok"));
            // After the alert the name edit opens, so the name is typed there.
            Assert.Contains("<NameEditInput:", phone.Run("answer OK"));
            phone.Run("type NameEditInput Squats");
            phone.Run("tap leftsecsmall");
            phone.Run("toggle HasQuantityGoalSwitch");
            Assert.Contains("Your exercise goal can't be zero.", phone.Run("tap ok"));
            phone.Run("answer OK");
            phone.Run("type QuantityGoalEntry 15");

            var screen = phone.Run("tap ok");

            Assert.Contains("(SecondSetupPage)", screen);
            Assert.Contains("Squats", screen);
            Assert.Empty(phone.Errors);
        }
    }
}
