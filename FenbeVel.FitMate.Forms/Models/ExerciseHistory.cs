/*
 * A SQLite row recording one exercise round from a workout session. It holds the set and rest
 * times as hour, minute and second text, the quantity, and beside them the goals and whether each
 * goal was reached. It links to its WorkoutHistory by the local _HistoryId key and by
 * WorkoutHistoryGlobalId, and to the exercise by ExerciseGlobalId. GlobalId with LastModifiedUTC
 * forms its sync status.
 */
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace FenbeVel.FitMate.Forms.Models
{
    public class ExerciseHistory
    {
        /// <summary>
        /// RoundHistoryId is the auto-increment key; insert with 0 to get a new one.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int RoundHistoryId { get; set; }
        [ForeignKey(typeof(WorkoutHistory))]
        public int _HistoryId { get; set; }
        public string GlobalId { get; set; }
        public string WorkoutHistoryGlobalId { get; set; }
        public string ExerciseGlobalId { get; set; }
        public long StartTime { get; set; }
        public string RoundName { get; set; }
        public string SetHr { get; set; }
        public string SetMin { get; set; }
        public string SetSec { get; set; }
        public bool NoRest { get; set; }
        public string RestHr { get; set; }
        public string RestMin { get; set; }
        public string RestSec { get; set; }
        public int WorkoutSetNumber { get; set; }
        public string ColorCode { get; set; }
        public string RestColorCode { get; set; }
        /// <summary>
        /// Stored as the enum's number: 0 for Circuit, 1 for Station.
        /// </summary>
        public ExerciseTrainingOrder ExerciseTrainingOrder { get; set; }
        public int ExerciseOrder { get; set; }
        public long LastModifiedUTC { get; set; }
        public ExerciseType Type { get; set; }
        public QuantityBaseUnit Unit { get; set; }
        public double Quantity { get; set; }
        public double QuantityGoal { get; set; }
        public string Note { get; set; }
        public string SetGoalHr { get; set; }
        public string SetGoalMin { get; set; }
        public string SetGoalSec { get; set; }
        public string RestGoalHr { get; set; }
        public string RestGoalMin { get; set; }
        public string RestGoalSec { get; set; }
        public bool SetGoalReached { get; set; }
        public bool RestGoalReached { get; set; }

        public TransportSyncStatus ToTransportObject() => new TransportSyncStatus { G = GlobalId, L = LastModifiedUTC };
    }
}
