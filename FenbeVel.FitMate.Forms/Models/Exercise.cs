/*
 * One step of a workout as a SQLite row. It holds set and rest durations as hour, minute and
 * second text plus total-second fields, its colours, order and quantity goal, and its announcement
 * and auto-advance options. It is tied to its workout by the local _GroupId key and, for sync, by
 * WorkoutGlobalId. CopyFor clones it for another workout as a new row.
 */
using System;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace FenbeVel.FitMate.Forms.Models
{
    public class Exercise
    {
        [PrimaryKey, AutoIncrement]
        public int ExerciseId { get; set; }
        [ForeignKey(typeof(Workout))]
        public int _GroupId { get; set; }
        public string GlobalId { get; set; }
        public string WorkoutGlobalId { get; set; }
        public string ExerciseName { get; set; }
        public string SetHr { get; set; }
        public string SetMin { get; set; }
        public string SetSec { get; set; }
        public int TotalSetSec { get; set; }
        public string RestHr { get; set; }
        public string RestMin { get; set; }
        public string RestSec { get; set; }
        public int TotalRestSec { get; set; }
        public bool NoRest { get; set; }
        public bool SameRestSet { get; set; }
        public int ExerciseOrder { get; set; }
        public string ColorCode { get; set; }
        public string RestColorCode { get; set; }
        public long LastModifiedUTC { get; set; }
        public ExerciseType Type { get; set; }
        public QuantityBaseUnit Unit { get; set; }
        public double QuantityGoal { get; set; }
        public int QuantityStepGoal { get; set; }
        public string Note { get; set; }
        public bool AutoMoveNextSet { get; set; }
        public bool AutoMoveNextRest { get; set; }
        public int SetAnnouncement { get; set; }
        public int RestAnnouncement { get; set; }
        public ExerciseSetAnnouncementType SetAnnouncementType { get; set; }
        public bool IsCurrentlyRest { get; set; }

        public TransportSyncStatus ToTransportObject() => new TransportSyncStatus { G = GlobalId, L = LastModifiedUTC };

        internal Exercise CopyFor(Workout workout)
        {
            var copy = (Exercise)MemberwiseClone();
            // The shallow clone keeps every setting. The zeroed local ids let the insert assign a
            // fresh auto-increment key, and a new 32-hex-digit GlobalId keeps the copy's sync
            // identity apart from the source's.
            copy.ExerciseId = 0;
            copy._GroupId = 0;
            copy.GlobalId = Guid.NewGuid().ToString("N");
            copy.WorkoutGlobalId = workout.GlobalId;
            // The copy takes the workout's timestamp and starts outside rest, whatever state the
            // source was in.
            copy.LastModifiedUTC = workout.LastModifiedUTC;
            copy.IsCurrentlyRest = false;
            return copy;
        }
    }
}
