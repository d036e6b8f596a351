/*
 * Drives the app through FitMate.Device.Phone, whose Run takes a text command and returns the
 * resulting screen as text, over workouts and runs stored beforehand by StoreWorkoutAndRuns. The
 * first test goes through the history tab. It deletes a run, taps calendar days, opens a run's
 * rounds, edits a quantity, and then reads the saved value back through the repositories. The
 * second test starts the app, then drives HistoryViewModel directly to check the six-week calendar
 * grid, the day colours and the list for the chosen week. Both tests end by requiring that the
 * phone recorded no errors.
 */
using System.Globalization;
using FenbeVel.FitMate.Forms.Models;
using FenbeVel.FitMate.Forms.Repositories;
using FenbeVel.FitMate.Forms.Utils;
using FenbeVel.FitMate.Forms.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace FitMate.Tests
{
    public class HistoryTests
    {
        [Fact]
        public async Task TodaysRunIsListedWithItsTotalsAndOpensItsRounds()
        {
            var folder = Phone.NewDataFolder();
            // one minute past midnight keeps the run on today's date; a second run at midnight and
            // a third one week earlier are stored with it.
            var today = DateTime.Today.AddMinutes(1);
            await StoreWorkoutAndRuns(folder, today, today.AddDays(-7), DateTime.Today);
            var phone = new FitMate.Device.Phone();
            // a start-up alert, if one is shown, is dismissed so that the following taps reach the
            // main page.
            if (phone.Start(folder).Contains("-- alert"))
                phone.Run("answer Maybe later");

            var screen = phone.Run("tap historysec");

            // the start as the list shows it in en-US, e.g. "Mar 5, 2024, 12:01 AM" for a run at
            // 00:01 on March 5.
            var when = today.ToString("MMM d, yyyy, h:mm tt", CultureInfo.CreateSpecificCulture("en-US"));
            // the totals come from the stored history fields NumOfExercises 2, NumOfSets 4 and the
            // time digits TMin2 3, TSec1 3, TSec2 8; carriage returns are removed so that only
            // "\n" separates lines.
            Assert.Contains($"Legs\n{when}\n2 exercises, 4 sets, 3:38 min\n", screen.Replace("\r", ""));
            // the run from a week earlier must not appear anywhere on this screen.
            Assert.DoesNotContain(today.AddDays(-7).ToString("MMM d, yyyy", CultureInfo.CreateSpecificCulture("en-US")), screen);
            // the day's first run deleted: the week tapped again lists only the other, whose Details opens it
            phone.Run("tap detailssmall");
            // Delete chosen from the run's menu, then confirmed.
            phone.Run("answer Delete");
            phone.Run("answer OK");
            // taps a day a week away that stays in the same month: before the 15th it goes 7 days
            // forward (day 14 becomes 21), otherwise 7 days back (day 20 becomes 13), so the last
            // tap reloads today's week.
            phone.Run(TapDay(today.Day < 15 ? today.AddDays(7) : today.AddDays(-7)));
            screen = phone.Run(TapDay(today));
            Assert.Contains(when, screen);
            // the deleted run was the midnight one, shown at "12:00 AM"; only the 12:01 AM run is
            // left.
            Assert.DoesNotContain("12:00 AM", screen);
            phone.Run("tap detailssmall");
            // the round page opens both from the menu's Details and, below, by tapping the run's
            // date text.
            Assert.Contains("(RoundHistoryPage)", phone.Run("answer Details"));
            phone.Run("back");
            screen = phone.Run("tap " + when);
            Assert.Contains("(RoundHistoryPage)", screen);
            Assert.Contains("Set 2", screen);
            // Push-ups set 1 stored Quantity 16 (15 + 1), goal 20 and SetSec "31".
            Assert.Contains("16 rep(s) (goal 20 rep(s)), 31 sec set", screen);
            // Squat set 2 stored 41 sec against a goal of 40 and RestSec "22" (from "2" + 2)
            // against a goal of 20.
            Assert.Contains("41 sec set (goal 40 sec), 22 sec rest (goal 20 sec)", screen);

            // a quantity of 0 keeps the old one; another is saved
            phone.Run("tap detailssecsmall");
            phone.Run("answer Edit goal");
            // entering 0 leaves the shown quantity at 16.
            Assert.Contains("16 rep(s) (goal", phone.Run("prompt 0"));
            phone.Run("tap detailssecsmall");
            phone.Run("answer Edit goal");
            Assert.Contains("25 rep(s)", phone.Run("prompt 25"));
            phone.Run("quit");
            // the app has quit, so the data layer is started on the folder again to read what the
            // edit saved.
            Phone.StartDataLayer(folder);
            var stored = await DependencyService.Get<IExerciseHistoryRepository>().GetExerciseHistories(1);
            Assert.Equal(25, stored[0].Quantity);
            Assert.Empty(phone.Errors);
        }

        // taps a day of the month's calendar, which starts on the Sunday on or before the 1st (a number may stand twice)
        static string TapDay(DateTime day)
        {
            // for example, March 2024 starts on a Friday (DayOfWeek 5), so the cells run from Feb
            // 25 to Apr 6.
            var first = new DateTime(day.Year, day.Month, 1);
            // collects the grid cells up to the target day; with 42 cells (six weeks) a day of the
            // same month is always reached.
            var before = Enumerable.Range(0, 42).Select(i => first.AddDays(i - (int)first.DayOfWeek)).TakeWhile(d => d != day.Date);
            // for March 26, 2024 the Feb 26 cell comes first, so this gives "tap 26 2"; for March
            // 1 it gives "tap 1 1".
            return $"tap {day.Day} {before.Count(d => d.Day == day.Day) + 1}";
        }

        [Fact]
        public async Task CalendarGroupsRunsIntoWeeksAndDays()
        {
            var folder = Phone.NewDataFolder();
            // runs are stored on Mar 7, Mar 5 at 10:00 and 11:00, and Feb 26; only Feb 26 falls
            // outside March.
            var march5 = new DateTime(2024, 3, 5, 10, 0, 0, DateTimeKind.Local);
            await StoreWorkoutAndRuns(folder, march5.AddDays(2), march5, march5.AddHours(1), new DateTime(2024, 2, 26, 9, 0, 0, DateTimeKind.Local));
            var phone = new FitMate.Device.Phone();
            phone.Start(folder);

            var vm = new HistoryViewModel();
            vm.InitData();
            vm.CurrentMonthDate = new DateTime(2024, 3, 1);
            // the refresh completes asynchronously, so IsRefreshing is polled up to 100 times with
            // 0.2-second waits, about 20 seconds in all.
            vm.RefreshCommand.Execute(null);
            for (var i = 0; i < 100 && vm.IsRefreshing; i++)
                phone.Run("wait 0.2");
            // week 1 runs from Sunday, Mar 3 to Saturday, Mar 9 and holds three of the runs.
            vm.CurrentWeek = vm.Weeks[1];

            // March 2024 starts on a Friday: its calendar starts on Sunday, February 25th, for six weeks
            Assert.Equal(new DateTime(2024, 2, 25), vm.Weeks[0].StartWeekDateLocal);
            Assert.Equal(new[] { "25", "26", "27", "28", "29", "1", "2" }, new[] { vm.Weeks[0].Day1, vm.Weeks[0].Day2, vm.Weeks[0].Day3, vm.Weeks[0].Day4, vm.Weeks[0].Day5, vm.Weeks[0].Day6, vm.Weeks[0].Day7 });
            // column 1 of week 0 is Feb 25, outside March, and gets the secondary text colour;
            // column 6 is Mar 1 and gets the primary.
            Assert.Equal(FormsConstants.SecondaryText, vm.Weeks[0].IsMonth1);
            Assert.Equal(FormsConstants.PrimaryText, vm.Weeks[0].IsMonth6);
            // the sixth week runs from Mar 31 to Apr 6.
            Assert.Equal("6", vm.Weeks[5].Day7);
            // a day with runs gets the workout's colour
            var color = Color.FromHex("#497FEB");
            // Feb 26 is outside the month but still coloured for its run.
            Assert.Equal(color, vm.Weeks[0].DayColor2);
            // Tue Mar 5 (column 3) and Thu Mar 7 (column 5) are the days with runs in week 1.
            Assert.Equal(new[] { Color.Transparent, Color.Transparent, color, Color.Transparent, color, Color.Transparent, Color.Transparent },
                new[] { vm.Weeks[1].DayColor1, vm.Weeks[1].DayColor2, vm.Weeks[1].DayColor3, vm.Weeks[1].DayColor4, vm.Weeks[1].DayColor5, vm.Weeks[1].DayColor6, vm.Weeks[1].DayColor7 });
            // the week's list: its runs day by day in start order, each with its totals
            Assert.Equal(new[] { march5, march5.AddHours(1), march5.AddDays(2) }, vm.Workouts.Select(w => w.StartLocalTime));
            // the part before '_' numbers the runs 0, 1, 2 across the list, even though two of
            // them share a day.
            Assert.Equal(new[] { "0", "1", "2" }, vm.Workouts.Select(w => w.GroupedIndex.Split('_')[0]));
            Assert.All(vm.Workouts, w => Assert.Equal("2 exercises, 4 sets, 3:38 min", w.Summary));
            // 30 + 145 + 43 = 218 seconds, which is the 3:38 in the summary.
            Assert.All(vm.Workouts, w => Assert.Equal((30, 145, 43), (w.TWarmupSec, w.TSetSec, w.TRestSec)));
            vm.CurrentWeek = vm.Weeks[2];
            // week 2, Mar 10 to 16, has no runs.
            Assert.True(vm.IsWorkoutHistoryEmpty);
            Assert.Empty(phone.Errors);
        }

        // a current workout "Legs" (a quantity Push-ups goal of 20, a timed Squat, two sets) and runs of it stored through
        // the app's repositories, one at each local start time given; the app then opens MainPage
        public static async Task<Workout> StoreWorkoutAndRuns(string dataFolder, params DateTime[] localStarts)
        {
            // the repositories are registered on the folder before anything is written.
            Phone.StartDataLayer(dataFolder);
            var workout = new Workout
            {
                GlobalId = Guid.NewGuid().ToString("N"),
                GroupName = "Legs",
                NumOfWorkoutSets = 2,
                ColorCode = "497FEB",
                ExerciseOrder = ExerciseTrainingOrder.Circuit,
                Exercises = new List<Exercise>
                {
                    new Exercise { GlobalId = Guid.NewGuid().ToString("N"), ExerciseName = "Push-ups", ExerciseOrder = 0, Type = ExerciseType.QuantityBased, QuantityGoal = 20, NoRest = true },
                    new Exercise { GlobalId = Guid.NewGuid().ToString("N"), ExerciseName = "Squat", ExerciseOrder = 1, SetMin = "00", SetSec = "40", TotalSetSec = 40, RestMin = "00", RestSec = "20", TotalRestSec = 20 }
                }
            };
            // the GroupId assigned here is what settings.CurrentGroupId is set to below.
            await DependencyService.Get<IWorkoutRepository>().InsertGroup(workout);
            foreach (var start in localStarts)
            {
                var history = new WorkoutHistory
                {
                    GlobalId = Guid.NewGuid().ToString("N"),
                    WorkoutGlobalId = workout.GlobalId,
                    WorkoutName = workout.GroupName,
                    ColorCode = workout.ColorCode,
                    ExerciseOrder = workout.ExerciseOrder,
                    StartTime = start.ToUniversalTime().Ticks,
                    NumOfExercises = 2,
                    NumOfSets = 4,
                    TSetSec = 145,
                    NumOfRests = 2,
                    TRestSec = 43,
                    TMin2 = 3, TSec1 = 3, TSec2 = 8,
                    Rounds = new List<ExerciseHistory>()
                };
                // each of the two sets adds one Push-ups round and one Squat round, so every run
                // has four rounds.
                for (var set = 1; set <= 2; set++)
                {
                    // set 1 stores 16 reps in 31 sec and set 2 stores 17 reps in 32 sec.
                    history.Rounds.Add(new ExerciseHistory { GlobalId = Guid.NewGuid().ToString("N"), WorkoutHistoryGlobalId = history.GlobalId, ExerciseGlobalId = workout.Exercises[0].GlobalId, RoundName = "Push-ups", WorkoutSetNumber = set, ExerciseOrder = 0, StartTime = history.StartTime, Type = ExerciseType.QuantityBased, Quantity = 15 + set, QuantityGoal = 20, NoRest = true, SetMin = "00", SetSec = "3" + set });
                    // both sets store 41 sec against a 40-sec goal; the rest is 21 sec in set 1
                    // and 22 sec in set 2, against a goal of 20.
                    history.Rounds.Add(new ExerciseHistory { GlobalId = Guid.NewGuid().ToString("N"), WorkoutHistoryGlobalId = history.GlobalId, ExerciseGlobalId = workout.Exercises[1].GlobalId, RoundName = "Squat", WorkoutSetNumber = set, ExerciseOrder = 1, StartTime = history.StartTime, SetMin = "00", SetSec = "41", SetGoalMin = "00", SetGoalSec = "40", SetGoalReached = true, RestMin = "00", RestSec = "2" + set, RestGoalMin = "00", RestGoalSec = "20", RestGoalReached = true });
                }
                await DependencyService.Get<IWorkoutHistoryRepository>().InsertWorkoutHistory(history);
            }
            var settingsRepo = DependencyService.Get<ISettingsRepository>();
            var settings = await settingsRepo.GetAsync();
            settings.CurrentGroupId = workout.GroupId;
            // these values go into the same save as CurrentGroupId.
            settings.DatabaseVersion = 4;
            settings.WelcomePageVersion = 1;
            await settingsRepo.SaveSettingsAsync();
            return workout;
        }
    }
}
