/*
 * Records one run of a workout as a SQLite row: its start, its name, its warm-up result against
 * the goal, its total duration as digits, set and rest counts with their seconds, and the
 * per-exercise rounds. Workout.CompleteExerciseHistory fills the set and rest totals step by step,
 * and SetNumOfExercises copies the exercise count from the workout. GetSummary turns the counts
 * and duration into one localized line, and ToTransportObject reduces the row to id and ticks for
 * sync.
 */
using System.Collections.Generic;
using SQLite;
using SQLiteNetExtensions.Attributes;
using FenbeVel.FitMate.Forms.Resources;
using FenbeVel.FitMate.Forms.Utils;

namespace FenbeVel.FitMate.Forms.Models
{
    public class WorkoutHistory
    {
        [PrimaryKey, AutoIncrement]
        public int HistoryId { get; set; }
        public string GlobalId { get; set; }
        public string WorkoutGlobalId { get; set; }
        public long StartTime { get; set; }
        public string WorkoutName { get; set; }
        public int NumOfExercises { get; set; }
        public int THour { get; set; }
        public int TMin1 { get; set; }
        public int TMin2 { get; set; }
        public int TSec1 { get; set; }
        public int TSec2 { get; set; }
        public int NumOfSets { get; set; }
        public int TSetSec { get; set; }
        public int NumOfRests { get; set; }
        public int TRestSec { get; set; }
        public bool IsOngoing { get; set; }
        public string WarmupHr { get; set; }
        public string WarmupMin { get; set; }
        public string WarmupSec { get; set; }
        public string WarmupGoalHr { get; set; }
        public string WarmupGoalMin { get; set; }
        public string WarmupGoalSec { get; set; }
        public bool WarmupGoalReached { get; set; }
        public string ColorCode { get; set; }
        public ExerciseTrainingOrder ExerciseOrder { get; set; }
        public long LastModifiedUTC { get; set; }
        public string WarmupNote { get; set; }
        public bool HasStrava { get; set; }
        public bool FromWatch { get; set; }

        /// <summary>
        /// Only insert and read cascade to the rounds. Updating or deleting the history leaves
        /// ExerciseHistory rows to be handled separately.
        /// </summary>
        [OneToMany(CascadeOperations = CascadeOperation.CascadeInsert | CascadeOperation.CascadeRead)]
        public List<ExerciseHistory> Rounds { get; set; }

        public void SetNumOfExercises(Workout workout)
        {
            // A null Exercises list counts as zero instead of throwing.
            NumOfExercises = workout.Exercises?.Count ?? 0;
        }

        public string GetSummary()
        {
            // The singular text is used unless the count is above one, so zero is singular too.
            // With 3 exercises and 1 set, the line reads 3 with the plural word, then 1 with the
            // singular word, then the shortened duration.
            var exText = NumOfExercises > 1 ? AppResources.Exercises : AppResources.ExerciseNoCap;
            var setText = NumOfSets > 1 ? AppResources.SetsNoCap : AppResources.SetNoCap;
            return $"{NumOfExercises} {exText}, {NumOfSets} {setText}, {DateTimeUtil.ShortenDurationDisplay(THour, TMin1, TMin2, TSec1, TSec2)}";
        }

        public TransportSyncStatus ToTransportObject() => new TransportSyncStatus { G = GlobalId, L = LastModifiedUTC };
    }
}
