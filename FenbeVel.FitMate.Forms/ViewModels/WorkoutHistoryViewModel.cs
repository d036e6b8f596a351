/*
 * Wraps one stored workout history record for display in a history list. The constructor copies
 * the record's fields into bindable or read-only properties, converts the UTC start ticks to a
 * local time string, and derives the warmup seconds. The original record is kept so callers can
 * get it back through GetOriginalHistory.
 */
using FenbeVel.FitMate.Forms.Models;
using System;
using System.Globalization;

namespace FenbeVel.FitMate.Forms.ViewModels
{
    public class WorkoutHistoryViewModel : ABaseBaseViewModel
    {
        /// <summary>
        /// Appended to the start time text when the record's HasStrava flag is set.
        /// </summary>
        public const string STRAVA_SIGN = " (Strava)";
        public int HistoryId { get; private set; }
        public string GroupedIndex { get; set; }
        public string GlobalId { get; private set; }
        public string WorkoutGlobalId { get; private set; }
        public DateTime StartLocalTime { get; private set; }
        public int TWarmupSec { get; private set; }
        public int TSetSec { get; private set; }
        public int TRestSec { get; private set; }
        public ExerciseTrainingOrder ExerciseOrder { get; private set; }

        private string workoutName;
        public string WorkoutName
        {
            get { return workoutName; }
            set
            {
                if (workoutName != value)
                {
                    workoutName = value;
                    OnPropertyChanged(nameof(WorkoutName));
                }
            }
        }

        private string startTimeString;
        public string StartTimeString
        {
            get { return startTimeString; }
            set
            {
                if (startTimeString != value)
                {
                    startTimeString = value;
                    OnPropertyChanged(nameof(StartTimeString));
                }
            }
        }

        private string summary;
        public string Summary
        {
            get { return summary; }
            set
            {
                if (summary != value)
                {
                    summary = value;
                    OnPropertyChanged(nameof(Summary));
                }
            }
        }

        private bool isOngoing;
        public bool IsOngoing
        {
            get => isOngoing;
            set
            {
                if (isOngoing != value)
                {
                    isOngoing = value;
                    OnPropertyChanged(nameof(IsOngoing));
                }
            }
        }

        private string warmupNote;
        public string WarmupNote
        {
            get => warmupNote;
            set
            {
                if (warmupNote != value)
                {
                    warmupNote = value;
                    OnPropertyChanged(nameof(WarmupNote));
                    OnPropertyChanged(nameof(NoteIcon));
                }
            }
        }

        private bool fromWatch;
        public bool FromWatch
        {
            get => fromWatch;
            set
            {
                if (fromWatch != value)
                {
                    fromWatch = value;
                    OnPropertyChanged(nameof(FromWatch));
                }
            }
        }

        /// <summary>
        /// Returns a single glyph when there is a non-blank warmup note, and an empty string
        /// otherwise.
        /// </summary>
        public string NoteIcon
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(WarmupNote))
                {
                    return "\uE812";
                }
                return "";
            }
        }

        /// <summary>
        /// Ongoing entries get a shorter row, 70 instead of 128.
        /// </summary>
        public double ListViewItemHeight {
            get {
                if (!isOngoing)
                {
                    return 128;
                } else
                {
                    return 70;
                }
            }
        }

        private readonly WorkoutHistory original;

        /// <summary>
        /// A null record leaves every property at its default, but it is still stored as the
        /// original.
        /// </summary>
        public WorkoutHistoryViewModel(WorkoutHistory workoutHistory)
        {
            this.original = workoutHistory;
            if (workoutHistory != null)
            {
                WorkoutName = workoutHistory.WorkoutName;
                // StartTime holds UTC ticks; they are wrapped as UTC and then converted to device
                // local time.
                StartLocalTime = new DateTime(workoutHistory.StartTime, DateTimeKind.Utc).ToLocalTime();
                // Always formatted with en-US rules, whatever the device culture, for example "Mar
                // 5, 2021, 7:05 PM".
                StartTimeString = StartLocalTime.ToString("MMM d, yyyy, h:mm tt", CultureInfo.CreateSpecificCulture("en-US")) + (workoutHistory.HasStrava ? STRAVA_SIGN: string.Empty);
                ExerciseOrder = workoutHistory.ExerciseOrder;
                Summary = workoutHistory.GetSummary();
                HistoryId = workoutHistory.HistoryId;
                WarmupNote = workoutHistory.WarmupNote;
                IsOngoing = workoutHistory.IsOngoing;
                GlobalId = workoutHistory.GlobalId;
                WorkoutGlobalId = workoutHistory.WorkoutGlobalId;
                // Warmup is the total time from the digit fields minus set and rest time: 600 +
                // 120 + 30 = 750, minus 500 and 200, gives 50.
                TWarmupSec = workoutHistory.THour * 3600 + workoutHistory.TMin1 * 600 + workoutHistory.TMin2 * 60 + workoutHistory.TSec1 * 10 + workoutHistory.TSec2 - workoutHistory.TSetSec - workoutHistory.TRestSec;
                // A negative result, when set and rest time exceed the recorded total, is clamped
                // to 0.
                if (TWarmupSec < 0)
                {
                    TWarmupSec = 0;
                }
                TSetSec = workoutHistory.TSetSec;
                TRestSec = workoutHistory.TRestSec;
                FromWatch = workoutHistory.FromWatch;
            }
        }

        public WorkoutHistory GetOriginalHistory()
        {
            return original;
        }
    }
}
