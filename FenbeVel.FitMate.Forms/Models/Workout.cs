/*
 * Stores a workout's setup, its exercises and the live state of a run in one SQLite table row. The
 * running clock is held as separate digits. When a set or rest ends, CompleteExerciseHistory turns
 * those digits into display strings and a second count, writes them into an ExerciseHistory and
 * adds them to the WorkoutHistory totals. ResetMainTime and ResetTTime clear the two clocks
 * independently, and Duplicate uses both to return an unsaved copy with a new GlobalId.
 * ToTransportObject reduces the row to its id and modification ticks for sync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace FenbeVel.FitMate.Forms.Models
{
    public class Workout
    {
        /// <summary>
        /// Duplicate sets this back to 0, so the copy is not tied to the source row's key.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int GroupId { get; set; }
        public string GlobalId { get; set; }
        public string GroupName { get; set; }
        public bool HasWarmupTime { get; set; }
        public int WarmupHour { get; set; }
        public int WarmupMin1 { get; set; }
        public int WarmupMin2 { get; set; }
        public int WarmupSec1 { get; set; }
        public int WarmupSec2 { get; set; }
        public int TotalWarmupSec { get; set; }
        public int NumOfWorkoutSets { get; set; }
        public string ColorCode { get; set; }
        public ExerciseTrainingOrder ExerciseOrder { get; set; }
        public int EstimateTotalWorkoutSec { get; set; }
        public string WarmupNote { get; set; }
        public bool AutoMoveNext { get; set; }
        public int WarmupAnnouncement { get; set; }
        public long LastModifiedUTC { get; set; }

        // the running clock
        public int Hour { get; set; }
        /// <summary>
        /// Min1 and Sec1 are tens digits and Min2 and Sec2 are unit digits, as the sum in
        /// CompleteExerciseHistory weighs them.
        /// </summary>
        public int Min1 { get; set; }
        public int Min2 { get; set; }
        public int Sec1 { get; set; }
        public int Sec2 { get; set; }
        public int Tenth { get; set; }
        public int THour { get; set; }
        public int TMin1 { get; set; }
        public int TMin2 { get; set; }
        public int TSec1 { get; set; }
        public int TSec2 { get; set; }
        public int TotalSec { get; set; }
        public int TotalProgressSec { get; set; }
        public int MaxTotalProgressSec { get; set; }
        /// <summary>
        /// Null while no exercise is current, which is the state Duplicate leaves;
        /// CompleteExerciseHistory needs it set.
        /// </summary>
        public int? CurrentExerciseIndex { get; set; }
        public int CurrentWorkoutSet { get; set; }
        public int? CurrentWorkoutHistoryId { get; set; }
        public int? CurrentExerciseHistoryId { get; set; }
        public bool CurrentAutoMoveNext { get; set; }
        public double CurrentQuantity { get; set; }
        public int CurrentAnnouncement { get; set; }
        public bool IsWorkoutRunEnd { get; set; }

        /// <summary>
        /// Only insert and read cascade to the exercises, so updating or deleting the workout does
        /// not touch Exercise rows through this attribute.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.CascadeInsert | CascadeOperation.CascadeRead)]
        public List<Exercise> Exercises { get; set; }

        public TransportSyncStatus ToTransportObject() => new TransportSyncStatus { G = GlobalId, L = LastModifiedUTC };

        // closes the running set or rest of the current exercise into its history, as the clock shows it now
        public void CompleteExerciseHistory(ExerciseHistory exHistory, WorkoutHistory woHistory)
        {
            string hr = Hour.ToString();
            // Minutes and seconds stay as two-digit strings built from their digits, for example
            // "05" and "37".
            string min = $"{Min1}{Min2}";
            string sec = $"{Sec1}{Sec2}";
            // Each digit is weighed by its place, for example Hour 1, Min1 2, Min2 5, Sec1 3, Sec2
            // 7 gives 3600 + 1200 + 300 + 30 + 7 = 5137 seconds.
            int addedSec = Sec2 + 10 * Sec1 + 60 * Min2 + 600 * Min1 + Hour * 3600;
            // When MaxTotalProgressSec is 0, this is true even with no progress.
            bool goalReached = TotalProgressSec >= MaxTotalProgressSec;
            // CurrentExerciseIndex.Value throws when the index is null, and Exercises must be
            // loaded with that index in range.
            if (Exercises[CurrentExerciseIndex.Value].IsCurrentlyRest)
            {
                exHistory.RestHr = hr;
                exHistory.RestMin = min;
                exHistory.RestSec = sec;
                exHistory.RestGoalReached = goalReached;
                // The totals are added to, not set, so calling this twice for the same step counts
                // it twice.
                woHistory.TRestSec += addedSec;
                woHistory.NumOfRests++;
            }
            else
            {
                exHistory.SetHr = hr;
                exHistory.SetMin = min;
                exHistory.SetSec = sec;
                exHistory.Quantity = CurrentQuantity;
                exHistory.SetGoalReached = goalReached;
                woHistory.TSetSec += addedSec;
                woHistory.NumOfSets++;
            }
        }

        /// <summary>
        /// Clears the main clock digits and TotalProgressSec. MaxTotalProgressSec and the T clock
        /// keep their values.
        /// </summary>
        public void ResetMainTime()
        {
            Hour = 0;
            Min1 = 0;
            Min2 = 0;
            Sec1 = 0;
            Sec2 = 0;
            Tenth = 0;
            TotalProgressSec = 0;
        }

        /// <summary>
        /// Clears only the T-prefixed digits and TotalSec, independent of the main clock.
        /// </summary>
        public void ResetTTime()
        {
            THour = 0;
            TMin1 = 0;
            TMin2 = 0;
            TSec1 = 0;
            TSec2 = 0;
            TotalSec = 0;
        }

        // a new workout with the same setup and exercises, not running
        public Workout Duplicate()
        {
            // MemberwiseClone is shallow, so until the Exercises line below, the copy shares the
            // source's list.
            var copy = (Workout)MemberwiseClone();
            copy.GroupId = 0;
            // The "N" format gives 32 hex digits without hyphens.
            copy.GlobalId = Guid.NewGuid().ToString("N");
            copy.LastModifiedUTC = DateTime.UtcNow.Ticks;
            copy.ResetMainTime();
            copy.ResetTTime();
            copy.CurrentExerciseIndex = null;
            copy.CurrentWorkoutSet = 0;
            copy.CurrentWorkoutHistoryId = null;
            copy.CurrentExerciseHistoryId = null;
            // Gives the copy its own list, with each exercise copied against the new workout. A
            // null list stays null.
            copy.Exercises = Exercises?.Select(e => e.CopyFor(copy)).ToList();
            return copy;
        }
    }
}
