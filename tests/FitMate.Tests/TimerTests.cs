/*
 * Runs the interval timer inside a started app and checks what it shows, prints, speaks and
 * stores. It covers warm-up and pause, going to the background with reminders, the order of sets
 * and rests in circuit and station workouts, automatic moves at goals, silent mode, clock pace
 * across a quick stop and start, the recorded rest length and quantity-based exercises. StartOn
 * stores a built workout through the repositories and restarts the app on it. The tests then drive
 * the phone with script commands or call IBackgroundService and IClockStateService directly. Shown
 * parses the clock from screen text, RunUntil lets time pass in small steps, and StoredRun and
 * Rounds read back the saved history.
 */
using System.Diagnostics;
using System.Text.RegularExpressions;
using FenbeVel.FitMate.Forms.Models;
using FenbeVel.FitMate.Forms.Repositories;
using FenbeVel.FitMate.Forms.Services;
using Xamarin.Forms;
using Xunit;

namespace FitMate.Tests
{
    // the interval timer on MainPage, the app started on a stored workout
    public class TimerTests
    {
        /// <summary>
        /// Set and rest are given both as two-digit second strings and as totals, with hours and
        /// minutes zero; for example, setSec 5 gives SetSec "05" and TotalSetSec 5.
        /// </summary>
        static Exercise NewExercise(string name, int order, int setSec, int restSec, bool noRest = false) => new Exercise
        {
            GlobalId = Guid.NewGuid().ToString("N"),
            ExerciseName = name,
            ExerciseOrder = order,
            SetHr = "0", SetMin = "00", SetSec = setSec.ToString("00"), TotalSetSec = setSec,
            RestHr = "0", RestMin = "00", RestSec = restSec.ToString("00"), TotalRestSec = restSec,
            NoRest = noRest,
            ColorCode = "03A9F4", RestColorCode = "81D4FA"
        };

        /// <summary>
        /// The params array becomes the exercise list; order selects circuit or station sequencing,
        /// which the theory below traces step by step.
        /// </summary>
        static Workout NewWorkout(ExerciseTrainingOrder order, int sets, params Exercise[] exercises) => new Workout
        {
            GlobalId = Guid.NewGuid().ToString("N"),
            GroupName = "Legs",
            NumOfWorkoutSets = sets,
            ExerciseOrder = order,
            ColorCode = "E91E63",
            Exercises = exercises.ToList()
        };

        static async Task<FitMate.Device.Phone> StartOn(Workout workout)
        {
            // installed and started once, the workout stored through the app's repositories, then started again on it
            var folder = Phone.NewDataFolder();
            var phone = new FitMate.Device.Phone();
            // The first start creates the app's data in the folder; only after it is the workout
            // stored through the repositories from DependencyService.
            phone.Start(folder);
            await DependencyService.Get<IWorkoutRepository>().InsertGroup(workout);
            var settingsRepo = DependencyService.Get<ISettingsRepository>();
            var settings = await settingsRepo.GetAsync();
            // Set after InsertGroup so the stored workout's GroupId is the one used.
            settings.CurrentGroupId = workout.GroupId;
            // Version 4 is the value UpgradeTests expects after every upgrade step. These settings
            // are chosen so that the second start opens on MainPage, which the assertion below
            // checks.
            settings.DatabaseVersion = 4;
            settings.WelcomePageVersion = 1;
            settings.AnnounceFeature = true;
            await settingsRepo.SaveSettingsAsync();
            Assert.Contains("(MainPage)", phone.Start(folder));
            return phone;
        }

        // the main clock as shown, H:MM:SS.t, in seconds
        static double Shown(string screen)
        {
            // Each clock digit and separator is on its own line. Carriage returns are stripped so
            // that Multiline ^ and $ match. For the digits 0, 0, 1, 3, 5, 2, this gives 0 h, 01
            // min, 35 s and 0.2 s, returning 95.2.
            var m = Regex.Match(screen.Replace("\r", ""), @"^(\d)\n:\n(\d)\n(\d)\n:\n(\d)\n(\d)\n\.\n(\d)$", RegexOptions.Multiline);
            // A screen without the clock fails here, with the screen text as the message.
            Assert.True(m.Success, screen);
            // Skip(1) drops group 0, the whole match, leaving the six digits in order.
            var d = m.Groups.Values.Skip(1).Select(g => int.Parse(g.Value)).ToArray();
            return d[0] * 3600 + (d[1] * 10 + d[2]) * 60 + d[3] * 10 + d[4] + d[5] / 10.0;
        }

        // lets the app's clock run until done() or 20 s; returns what the phone printed meanwhile
        static string RunUntil(FitMate.Device.Phone phone, Func<bool> done)
        {
            var printed = "";
            var clock = Stopwatch.StartNew();
            // done() is checked before each 0.2 s wait, so nothing runs if it is already true. The
            // 20 s limit is wall-clock time from the Stopwatch, not the app's clock.
            while (!done() && clock.Elapsed.TotalSeconds < 20)
                printed += phone.Run("wait 0.2");
            return printed;
        }

        /// <summary>
        /// Single fails the test unless exactly one history is stored, so each caller must leave
        /// exactly one run.
        /// </summary>
        static async Task<WorkoutHistory> StoredRun() => (await DependencyService.Get<IWorkoutHistoryRepository>().GetWorkoutHistoriesWithChildren()).Single();

        /// <summary>
        /// Rounds are listed in RoundHistoryId order as name plus set number: A's set 1 and then
        /// B's set 1 give "A1 B1".
        /// </summary>
        static string Rounds(WorkoutHistory history) => string.Join(" ", history.Rounds.OrderBy(r => r.RoundHistoryId).Select(r => r.RoundName + r.WorkoutSetNumber));

        [Fact]
        public async Task RunWarmupAndSetThenResetStoresTheRun()
        {
            var workout = NewWorkout(ExerciseTrainingOrder.Circuit, 1, NewExercise("Squats", 0, 30, 10));
            // Warm-up is switched on with its own length, so the first start shows Warm-up rather
            // than the exercise.
            workout.HasWarmupTime = true;
            workout.WarmupSec1 = 3;
            workout.TotalWarmupSec = 30;
            var phone = await StartOn(workout);

            var screen = phone.Run("tap StartStopButton");
            Assert.Contains("Warm-up", screen);
            var started = Shown(screen);
            phone.Run("wait 2");
            // Stopping after the two-second wait must show at least 1.5 s more than at the start.
            // Half a second later, still paused, the clock must not have moved.
            var paused = Shown(phone.Run("tap StartStopButton"));
            Assert.InRange(paused - started, 1.5, 60);
            Assert.Equal(paused, Shown(phone.Run("wait 0.5")));

            phone.Run("tap StartStopButton");
            // Next while running ends the warm-up and begins the only set of the only exercise.
            screen = phone.Run("tap MoveNextButton");
            Assert.Contains("Squats", screen);
            Assert.Contains("Exercise 1/1, set 1/1", screen);
            phone.Run("wait 1.5");
            phone.Run("tap StartStopButton");
            // After 1.5 s of the set, stop and then next on the last set end the run. The clock
            // returns to zero, and the history is saved as not ongoing with at least 2 s of
            // warm-up and 1 s of set.
            screen = phone.Run("tap MoveNextButton");

            Assert.Equal(0, Shown(screen));
            var run = await StoredRun();
            Assert.False(run.IsOngoing);
            Assert.True(int.Parse(run.WarmupSec) >= 2);
            Assert.Equal("Squats1", Rounds(run));
            Assert.True(int.Parse(run.Rounds[0].SetSec) >= 1);
            Assert.Empty(phone.Errors);
        }

        [Fact]
        public async Task GoingToTheBackgroundKeepsTheRunAndSchedulesTheReminder()
        {
            var squats = NewExercise("Squats", 0, 4, 30);
            // Auto-move on the set lets the 4 s set pass into rest while the app is in the
            // background, with no taps.
            squats.AutoMoveNextSet = true;
            var phone = await StartOn(NewWorkout(ExerciseTrainingOrder.Circuit, 1, squats));
            var clock = DependencyService.Get<IClockStateService>();
            phone.Run("tap StartStopButton");

            var printed = phone.Run("sleep");
            Assert.Contains("[alarm] set for", printed);
            // Waits, at most 20 s, until the timer reaches rest; the notification and the rest
            // sound are looked for in what was printed meanwhile.
            printed = RunUntil(phone, () => clock.GetProgress() == ProgressType.Rest);
            Assert.Contains("[notification] Legs: ", printed);
            Assert.Contains("[sound] rest", printed);

            // The workout read back from storage, not the clock's object, must already hold its
            // position and the elapsed time.
            var stored = await DependencyService.Get<IWorkoutRepository>().GetGroup(clock.GetCurrentWorkout().GroupId);
            Assert.Equal(0, stored.CurrentExerciseIndex);
            Assert.True(stored.TotalSec >= 1);
            // Firing the alarm gives the reminder notification, and resuming shows the rest still
            // running; the last tap stops the clock.
            Assert.Contains("[notification] Let's work out!: Consistency is key.", phone.Run("alarm"));
            Assert.Contains("Rest", phone.Run("resume"));
            phone.Run("tap StartStopButton");
        }

        [Theory]
        [InlineData(ExerciseTrainingOrder.Circuit, "A1 Set, A1 Rest, B1 Set, A2 Set, A2 Rest, B2 Set", "A1 B1 A2 B2")]
        [InlineData(ExerciseTrainingOrder.Station, "A1 Set, A1 Rest, A2 Set, A2 Rest, B1 Set, B2 Set", "A1 A2 B1 B2")]
        public async Task NextGoesThroughSetsAndRestsInTheWorkoutsOrder(ExerciseTrainingOrder order, string expected, string rounds)
        {
            // A has a rest and B is marked no rest, with two sets, so B never produces a Rest
            // step.
            var phone = await StartOn(NewWorkout(order, 2, NewExercise("A", 0, 60, 60), NewExercise("B", 1, 60, 60, noRest: true)));
            var clock = DependencyService.Get<IClockStateService>();
            var service = DependencyService.Get<IBackgroundService>();
            phone.Run("tap StartStopButton");
            // Tapped twice, start then stop, so the clock stands still and only MoveNext advances
            // the steps.
            phone.Run("tap StartStopButton");

            var workout = clock.GetCurrentWorkout();
            var steps = new List<string>();
            // Capped at ten steps, so a sequence that never ends fails the comparison instead of
            // looping forever.
            while (!workout.IsWorkoutRunEnd && steps.Count < 10)
            {
                // Each step is recorded as exercise name, set number and progress, such as "A1
                // Set", before moving on.
                steps.Add($"{workout.Exercises[workout.CurrentExerciseIndex.Value].ExerciseName}{workout.CurrentWorkoutSet} {clock.GetProgress()}");
                await service.MoveNext();
            }

            Assert.Equal(expected, string.Join(", ", steps));
            var run = await StoredRun();
            // The run is stored as not ongoing, with its rounds in step order. Circuit alternates
            // A and B within a set, while station finishes both sets of A before B.
            Assert.False(run.IsOngoing);
            Assert.Equal(rounds, Rounds(run));
        }

        [Fact]
        public async Task AutoNextMovesOnAtTheGoalOnlyWhereTheExerciseSaysSo()
        {
            // A moves on automatically after its set but not after its rest; B has no rest and
            // moves on after its set.
            var a = NewExercise("A", 0, 1, 1);
            a.AutoMoveNextSet = true;
            var b = NewExercise("B", 1, 1, 0, noRest: true);
            b.AutoMoveNextSet = true;
            var phone = await StartOn(NewWorkout(ExerciseTrainingOrder.Circuit, 1, a, b));
            var clock = DependencyService.Get<IClockStateService>();
            var workout = clock.GetCurrentWorkout();
            phone.Run("tap StartStopButton");

            // Waiting stops when the timer has left A, or is in rest with at least 3 s of
            // progress, past the 1 s set and 1 s rest goals. Still being on A in rest then shows
            // that the rest did not move on by itself.
            RunUntil(phone, () => workout.CurrentExerciseIndex != 0 || (clock.GetProgress() == ProgressType.Rest && workout.TotalProgressSec >= 3));
            Assert.Equal(0, workout.CurrentExerciseIndex);
            Assert.Equal(ProgressType.Rest, clock.GetProgress());

            // One tap moves to B, whose 1 s set ends the run automatically with the completion
            // sound.
            var printed = phone.Run("tap MoveNextButton") + RunUntil(phone, () => workout.IsWorkoutRunEnd);
            Assert.True(workout.IsWorkoutRunEnd);
            Assert.Contains("[sound] complete", printed);
            var run = await StoredRun();
            Assert.False(run.IsOngoing);
            Assert.Equal("A1 B1", Rounds(run));
            // Both rounds reached their set goal, since each 1 s set ran to its end.
            Assert.All(run.Rounds, r => Assert.True(r.SetGoalReached));
        }

        [Fact]
        public async Task ASilentRunEndsWithoutTheCompletionSound()
        {
            var a = NewExercise("A", 0, 1, 0, noRest: true);
            a.AutoMoveNextSet = true;
            var phone = await StartOn(NewWorkout(ExerciseTrainingOrder.Circuit, 1, a));
            var workout = DependencyService.Get<IClockStateService>().GetCurrentWorkout();
            // Silent mode is set on the object Get returns, without saving, before the run starts.
            DependencyService.Get<ISettingsRepository>().Get().SilentMode = true;

            var printed = phone.Run("tap StartStopButton") + RunUntil(phone, () => workout.IsWorkoutRunEnd);

            Assert.True(workout.IsWorkoutRunEnd);
            Assert.DoesNotContain("[sound]", printed);
            // Only the output after the last notification is checked; it must include a vibration,
            // while no sound appears anywhere.
            Assert.Contains("[vibrate]", printed.Substring(printed.LastIndexOf("[notification]", StringComparison.Ordinal)));
        }

        [Fact]
        public async Task StoppedAndStartedAtOnceTheClockKeepsItsPace()
        {
            var phone = await StartOn(NewWorkout(ExerciseTrainingOrder.Circuit, 1, NewExercise("Squats", 0, 60, 10)));
            var workout = DependencyService.Get<IClockStateService>().GetCurrentWorkout();
            var service = DependencyService.Get<IBackgroundService>();
            phone.Run("tap StartStopButton");

            // a pause and a resume quicker than a tick, while the clock's loop waits for it
            service.Stop(true);
            service.Start();
            // Progress is counted from after the quick stop and start, so only the time run since
            // then is measured.
            var from = workout.TotalProgressSec;
            var clock = Stopwatch.StartNew();
            phone.Run("wait 3");
            var ran = workout.TotalProgressSec - from;
            var elapsed = clock.Elapsed.TotalSeconds;
            phone.Run("tap StartStopButton");

            // Over the three-second wait, the clock's progress may lag the wall-clock time by up
            // to 1.5 s or lead it by 1 s.
            Assert.InRange(ran, elapsed - 1.5, elapsed + 1);
        }

        [Fact]
        public async Task ARestAfterALongerSetRunsItsOwnLengthThenMovesOn()
        {
            // A's 5 s set is longer than its 1 s rest, and both move on automatically, so with no
            // taps the timer passes through A's rest to B.
            var a = NewExercise("A", 0, 5, 1);
            a.AutoMoveNextSet = a.AutoMoveNextRest = true;
            var phone = await StartOn(NewWorkout(ExerciseTrainingOrder.Circuit, 1, a, NewExercise("B", 1, 60, 0, noRest: true)));
            var workout = DependencyService.Get<IClockStateService>().GetCurrentWorkout();
            phone.Run("tap StartStopButton");

            RunUntil(phone, () => workout.CurrentExerciseIndex == 1);
            phone.Run("tap StartStopButton");

            Assert.Equal(1, workout.CurrentExerciseIndex);
            var round = (await StoredRun()).Rounds.OrderBy(r => r.RoundHistoryId).First();
            // The first stored round keeps the set's "05" and the rest's own "01", not the set's
            // length.
            Assert.Equal(("05", "01"), (round.SetSec, round.RestSec));
        }

        /// <summary>
        /// A quantity exercise whose set announcements follow the step; the 60 s set and 30 s rest
        /// come from NewExercise.
        /// </summary>
        static Exercise NewQuantityExercise(int goal, int stepSec)
        {
            var exercise = NewExercise("Push-ups", 0, 60, 30);
            exercise.Type = ExerciseType.QuantityBased;
            exercise.QuantityGoal = goal;
            exercise.QuantityStepGoal = stepSec;
            exercise.SetAnnouncementType = ExerciseSetAnnouncementType.QuantityStep;
            exercise.SetAnnouncement = stepSec;
            return exercise;
        }

        [Fact]
        public async Task QuantityStepsDownToZeroAndTheAchievedQuantityIsKept()
        {
            var phone = await StartOn(NewWorkout(ExerciseTrainingOrder.Circuit, 1, NewQuantityExercise(10, 5)));
            // Starting shows the goal, 10, in the quantity entry.
            Assert.Contains("<CurrentQuantityEntry: 10>", phone.Run("tap StartStopButton"));
            phone.Run("type CurrentQuantityEntry 1");
            // Trace: typed 1, then minus gives 0 and a second minus stays at 0; plus gives 1 and
            // then 2. Each tap changes the count by one, not by the step of 5, and the count never
            // goes below zero.
            phone.Run("tap minussmall");
            Assert.Contains("<CurrentQuantityEntry: 0>", phone.Run("tap minussmall"));
            phone.Run("tap plussmall");
            Assert.Contains("<CurrentQuantityEntry: 2>", phone.Run("tap plussmall"));
            phone.Run("tap StartStopButton");

            var clock = DependencyService.Get<IClockStateService>();
            // Next after stopping ends the set and starts the rest, saving the round with 2
            // achieved against the goal of 10.
            await DependencyService.Get<IBackgroundService>().MoveNext();

            Assert.Equal(ProgressType.Rest, clock.GetProgress());
            var history = await DependencyService.Get<IExerciseHistoryRepository>().GetExerciseHistory(clock.GetTempExerciseHistory().RoundHistoryId);
            Assert.Equal(2, history.Quantity);
            Assert.Equal(10, history.QuantityGoal);
        }

        [Fact]
        public async Task QuantityStepsAreCountedAloudAtEachStep()
        {
            // a run left 9 s into the set: at 10 s the first 5-second step after the 5 s start is spoken
            var workout = NewWorkout(ExerciseTrainingOrder.Circuit, 1, NewQuantityExercise(10, 5));
            workout.CurrentExerciseIndex = 0;
            workout.CurrentWorkoutSet = 1;
            // Sec2, TSec2 and both progress totals are set to 9 before storing, so the started run
            // continues from that point.
            workout.Sec2 = workout.TSec2 = 9;
            workout.TotalProgressSec = workout.TotalSec = 9;
            var phone = await StartOn(workout);
            var clock = DependencyService.Get<IClockStateService>();

            // Waits for at least 11 s of progress, so the 10 s point has passed but the next step
            // at 15 s has not.
            var printed = phone.Run("tap StartStopButton") + RunUntil(phone, () => clock.GetCurrentWorkout().TotalProgressSec >= 11);
            phone.Run("tap StartStopButton");

            Assert.Contains("[speak] 1", printed);
            Assert.DoesNotContain("[speak] 2", printed);
        }
    }
}
