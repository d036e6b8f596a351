/*
 * Holds the state of the workout clock that is running: the current Workout, its two digit clocks,
 * the phase limits and the temporary workout and exercise history records. SetCurrentWorkout picks
 * the phase (warmup, set or rest) from the current exercise index and copies that phase's limit,
 * auto-advance flag and announcement onto the workout, then informs the wear service. The
 * Increment methods tick single digits. IncrementSec2 and IncrementTSec2 also count the seconds
 * that drive the phase and total progress. The progress getters turn these counters into phases
 * and percentages, and ResetClock puts everything back to warmup.
 */
using FenbeVel.FitMate.Forms.Models;
using FenbeVel.FitMate.Forms.Resources;
using System.Linq;
using Xamarin.Forms;
using FenbeVel.FitMate.Forms.Repositories;

namespace FenbeVel.FitMate.Forms.Services
{
    public class ClockStateService : IClockStateService
    {
        /// <summary>
        /// Starts as an empty Workout so the getters work before the first SetCurrentWorkout. It
        /// becomes null only when null is passed to SetCurrentWorkout.
        /// </summary>
        private Workout currentGroup = new Workout();
        private WorkoutHistory tempWorkoutHistory;
        private ExerciseHistory tempExerciseHistory;
        private bool IsRunning;

        public Workout GetCurrentWorkout() => currentGroup;

        /// <summary>
        /// A null group skips the phase setup and leaves the temporary histories unchanged, but it
        /// is still sent to the wear service.
        /// </summary>
        public void SetCurrentWorkout(Workout group, WorkoutHistory woHistory, ExerciseHistory exHistory)
        {
            currentGroup = group;
            if (currentGroup != null)
            {
                // An index beyond the list, or a null Exercises list (the lifted comparison is
                // then false), falls through to the warmup values.
                if (currentGroup.CurrentExerciseIndex.HasValue && currentGroup.CurrentExerciseIndex < currentGroup.Exercises?.Count)
                {
                    Exercise exercise = currentGroup.Exercises[currentGroup.CurrentExerciseIndex.Value];
                    if (exercise.IsCurrentlyRest)
                    {
                        currentGroup.MaxTotalProgressSec = exercise.TotalRestSec;
                        currentGroup.CurrentAutoMoveNext = exercise.AutoMoveNextRest;
                        currentGroup.CurrentAnnouncement = exercise.RestAnnouncement;
                    }
                    else
                    {
                        currentGroup.MaxTotalProgressSec = exercise.TotalSetSec;
                        currentGroup.CurrentAutoMoveNext = exercise.AutoMoveNextSet;
                        currentGroup.CurrentAnnouncement = exercise.SetAnnouncement;
                        currentGroup.CurrentQuantity = exercise.QuantityGoal;
                    }
                }
                else
                {
                    currentGroup.MaxTotalProgressSec = currentGroup.TotalWarmupSec;
                    currentGroup.CurrentAutoMoveNext = currentGroup.AutoMoveNext;
                    currentGroup.CurrentAnnouncement = currentGroup.WarmupAnnouncement;
                }

                // The workout history must be set first, because SetTempExerciseHistory copies
                // tempWorkoutHistory's HistoryId into the exercise history.
                SetTempWorkoutHistory(woHistory);
                SetTempExerciseHistory(exHistory);
            }
            // The user's IdToken is read synchronously from the settings repository on every call,
            // including the call from ResetClock.
            DependencyService.Get<IWearService>().SendCurrentWorkout(group, DependencyService.Get<ISettingsRepository>().Get().IdToken);
        }

        public int GetHour() => currentGroup.Hour;

        /// <summary>
        /// Each Increment method advances one digit and wraps to 0 without carrying: Hour 0-9, Min1
        /// 0-5, Min2 0-9, Sec1 0-5, Sec2 0-9, so the largest value is 9:59:59. The caller decides
        /// when a wrap triggers the next digit.
        /// </summary>
        public void IncrementHour()
        {
            currentGroup.Hour = (currentGroup.Hour + 1) % 10;
        }

        public int GetMin1() => currentGroup.Min1;

        public void IncrementMin1()
        {
            currentGroup.Min1 = (currentGroup.Min1 + 1) % 6;
        }

        public int GetMin2() => currentGroup.Min2;

        public void IncrementMin2()
        {
            currentGroup.Min2 = (currentGroup.Min2 + 1) % 10;
        }

        public int GetSec1() => currentGroup.Sec1;

        public void IncrementSec1()
        {
            currentGroup.Sec1 = (currentGroup.Sec1 + 1) % 6;
        }

        public int GetSec2() => currentGroup.Sec2;

        /// <summary>
        /// Each call counts one second of the current phase, which GetProgressProgress compares
        /// with MaxTotalProgressSec.
        /// </summary>
        public void IncrementSec2()
        {
            currentGroup.Sec2 = (currentGroup.Sec2 + 1) % 10;
            currentGroup.TotalProgressSec++;
        }

        public int GetTenth() => currentGroup.Tenth;

        public void IncrementTenth()
        {
            currentGroup.Tenth = (currentGroup.Tenth + 1) % 10;
        }

        public bool GetIsRunning() => IsRunning;

        public void SetIsRunning(bool value)
        {
            IsRunning = value;
        }

        /// <summary>
        /// An index inside the exercise list means Set or Rest, depending on that exercise's
        /// IsCurrentlyRest flag. With no valid index the result is Warmup while the clock runs or
        /// has counted any total seconds, and NA otherwise.
        /// </summary>
        public ProgressType GetProgress()
        {
            if (currentGroup != null)
            {
                if ((currentGroup.Exercises?.Count > currentGroup.CurrentExerciseIndex))
                {
                    return currentGroup.Exercises[currentGroup.CurrentExerciseIndex.Value].IsCurrentlyRest ? ProgressType.Rest : ProgressType.Set;
                }
                else
                {
                    return (IsRunning || currentGroup.TotalSec != 0) ? ProgressType.Warmup : ProgressType.NA;
                }
            }
            return ProgressType.NA;
        }

        public int GetTHour() => currentGroup.THour;
        public int GetTMin1() => currentGroup.TMin1;
        public int GetTMin2() => currentGroup.TMin2;
        public int GetTSec1() => currentGroup.TSec1;
        public int GetTSec2() => currentGroup.TSec2;
        /// <summary>
        /// The T digits form a second, total-duration clock with the same ranges and the same
        /// no-carry rule as the main clock.
        /// </summary>
        public void IncrementTHour() => currentGroup.THour = (currentGroup.THour + 1) % 10;
        public void IncrementTMin1() => currentGroup.TMin1 = (currentGroup.TMin1 + 1) % 6;
        public void IncrementTMin2() => currentGroup.TMin2 = (currentGroup.TMin2 + 1) % 10;
        public void IncrementTSec1() => currentGroup.TSec1 = (currentGroup.TSec1 + 1) % 6;
        /// <summary>
        /// TotalSec counts seconds of the whole workout and keeps GetProgress at Warmup after the
        /// clock stops.
        /// </summary>
        public void IncrementTSec2()
        {
            currentGroup.TSec2 = (currentGroup.TSec2 + 1) % 10;
            currentGroup.TotalSec++;
        }

        public void ResetMainTime() => currentGroup.ResetMainTime();
        public void ResetTTime() => currentGroup.ResetTTime();

        /// <summary>
        /// Percentage of exercise slots already passed; CurrentWorkoutSet is 1-based here. With 3
        /// sets and 4 exercises at set 2, index 1: Circuit, which goes through every exercise in
        /// each round, gives (1*4+1)*100/12 = 41.67; the other order, which does all sets of one
        /// exercise first, gives (1*3+2-1)*100/12 = 33.33.
        /// </summary>
        public double GetExerciseProgress()
        {
            if (currentGroup.Exercises?.Count == 0 || currentGroup.Exercises == null || currentGroup.CurrentExerciseIndex == null || currentGroup.NumOfWorkoutSets == 0)
                return 0;

            return (currentGroup.ExerciseOrder == ExerciseTrainingOrder.Circuit) ? 
                ((((currentGroup.CurrentWorkoutSet - 1) * currentGroup.Exercises.Count ) + currentGroup.CurrentExerciseIndex.Value) * 100.0 / (currentGroup.NumOfWorkoutSets * currentGroup.Exercises.Count)) :
                (((currentGroup.CurrentExerciseIndex.Value * currentGroup.NumOfWorkoutSets) + currentGroup.CurrentWorkoutSet - 1) * 100.0 / (currentGroup.NumOfWorkoutSets * currentGroup.Exercises.Count));
        }

        /// <summary>
        /// Capped at 100. For example, 30 of 120 seconds gives 25. When the limit is 0 the &gt;=
        /// test returns 100 before any division by zero.
        /// </summary>
        public double GetProgressProgress()
        {
            if (GetProgress() == ProgressType.NA)
                return 0;
            else
                return (currentGroup.TotalProgressSec >= currentGroup.MaxTotalProgressSec) ? 100.0 : (currentGroup.TotalProgressSec * 100.0 / currentGroup.MaxTotalProgressSec);
        }

        /// <summary>
        /// Clears the rest flag of the current exercise so it starts as a set next time, then goes
        /// back to warmup. Passing null histories to SetCurrentWorkout also clears both temporary
        /// records and notifies the wear service.
        /// </summary>
        public void ResetClock()
        {
            ResetMainTime();
            ResetTTime();
            if (currentGroup.CurrentExerciseIndex != null)
            {
                currentGroup.Exercises[currentGroup.CurrentExerciseIndex.Value].IsCurrentlyRest = false;
            }
            currentGroup.CurrentExerciseIndex = null;
            currentGroup.CurrentWorkoutSet = 0;
            currentGroup.TotalProgressSec = 0;
            SetCurrentWorkout(currentGroup, null, null);
        }

        /// <summary>
        /// Relinks an existing temporary exercise history to the new workout's HistoryId, or to 0
        /// when wh is null.
        /// </summary>
        public void SetTempWorkoutHistory(WorkoutHistory wh)
        {
            tempWorkoutHistory = wh;
            currentGroup.CurrentWorkoutHistoryId = wh?.HistoryId;
            if (tempExerciseHistory != null)
            {
                tempExerciseHistory._HistoryId = wh?.HistoryId ?? 0;
            }
        }

        public WorkoutHistory GetTempWorkoutHistory()
        {
            return tempWorkoutHistory;
        }

        /// <summary>
        /// The exercise history's parent id always comes from tempWorkoutHistory, so the workout
        /// history must be set first to be linked.
        /// </summary>
        public void SetTempExerciseHistory(ExerciseHistory eh)
        {
            tempExerciseHistory = eh;
            currentGroup.CurrentExerciseHistoryId = eh?.RoundHistoryId;
            if (eh != null)
            {
                tempExerciseHistory._HistoryId = tempWorkoutHistory?.HistoryId ?? 0;
            }
        }

        public ExerciseHistory GetTempExerciseHistory()
        {
            return tempExerciseHistory;
        }

        /// <summary>
        /// The displayed number is the exercise index plus one, so the first exercise reads as 1.
        /// Any state without an index reads as warmup.
        /// </summary>
        public string GetNotificationSummary()
        {
            if (currentGroup.CurrentExerciseIndex != null)
            {
                Exercise curExercise = currentGroup.Exercises[currentGroup.CurrentExerciseIndex.Value];
                return curExercise.IsCurrentlyRest ? $"{AppResources.WorkoutSet} {currentGroup.CurrentExerciseIndex + 1} - {curExercise.ExerciseName} - {AppResources.Rest}" : $"{AppResources.WorkoutSet} {currentGroup.CurrentExerciseIndex + 1} - {curExercise.ExerciseName} - {AppResources.Set}";
            }
            else
            {
                return AppResources.Warmup;
            }
        }
    }
}
