/*
 * Holds one exercise of a workout as editable, bindable state and converts between it and the
 * Exercise model. The constructor copies an Exercise in through the property setters. The user
 * then edits the time strings, quantity goal and options, and ToExercise writes them back out,
 * computing total seconds and assigning a GlobalId and colors the first time. Every setter that
 * feeds the summary text also raises ExerciseSummary so bound views refresh it. Time parts are
 * kept as strings, and ToExercise and GetTotalSec require each of them to parse as an integer.
 */
using FenbeVel.FitMate.Forms.Models;
using FenbeVel.FitMate.Forms.Resources;
using FenbeVel.FitMate.Forms.Utils;
using System;
using System.Text;

namespace FenbeVel.FitMate.Forms.ViewModels
{
    public class ExerciseViewModel : ABaseViewModel
    {
        private string roundName;
        private string setHr;
        private string setMin;
        private string setSec;
        private string restHr;
        private string restMin;
        private string restSec;
        private bool noRest;
        private int exerciseOrder;
        /// <summary>
        /// Both flags default to true. Nothing in this class changes them apart from their own
        /// setters; they are not derived from ExerciseOrder.
        /// </summary>
        private bool canUp = true;
        private bool canDown = true;
        private bool hasQuantityGoal;
        private QuantityBaseUnit unit;
        private double quantityGoal;
        private string note;
        private bool autoMoveNextSet;
        private bool autoMoveNextRest;

        public int ExerciseId { get; set; }
        public string ColorCode { get; set; }
        public string RestColorCode { get; set; }
        public string GlobalId { get; set; }
        /// <summary>
        /// Plain flag that raises no change event and is not set by any member here.
        /// </summary>
        public bool IsDirty { get; set; }

        public string RoundName
        {
            get { return roundName; }
            set
            {
                if (roundName != value)
                {
                    roundName = value;
                    OnPropertyChanged(nameof(RoundName));
                }
            }
        }

        /// <summary>
        /// Hours, minutes and seconds of the set and rest durations are kept as typed strings. Each
        /// of their setters also raises ExerciseSummary, because the summary text shows both
        /// durations.
        /// </summary>
        public string SetHr
        {
            get { return setHr; }
            set
            {
                if (setHr != value)
                {
                    setHr = value;
                    OnPropertyChanged(nameof(SetHr));
                    OnPropertyChanged(nameof(ExerciseSummary));
                }
            }
        }

        public string SetMin
        {
            get { return setMin; }
            set
            {
                if (setMin != value)
                {
                    setMin = value;
                    OnPropertyChanged(nameof(SetMin));
                    OnPropertyChanged(nameof(ExerciseSummary));
                }
            }
        }

        public string SetSec
        {
            get { return setSec; }
            set
            {
                if (setSec != value)
                {
                    setSec = value;
                    OnPropertyChanged(nameof(SetSec));
                    OnPropertyChanged(nameof(ExerciseSummary));
                }
            }
        }

        public string RestHr
        {
            get { return restHr; }
            set
            {
                if (restHr != value)
                {
                    restHr = value;
                    OnPropertyChanged(nameof(RestHr));
                    OnPropertyChanged(nameof(ExerciseSummary));
                }
            }
        }

        public string RestMin
        {
            get { return restMin; }
            set
            {
                if (restMin != value)
                {
                    restMin = value;
                    OnPropertyChanged(nameof(RestMin));
                    OnPropertyChanged(nameof(ExerciseSummary));
                }
            }
        }

        public string RestSec
        {
            get { return restSec; }
            set
            {
                if (restSec != value)
                {
                    restSec = value;
                    OnPropertyChanged(nameof(RestSec));
                    OnPropertyChanged(nameof(ExerciseSummary));
                }
            }
        }

        /// <summary>
        /// When true, the summary shows the no-rest text and GetTotalSec leaves out the rest
        /// duration, though ToExercise still computes TotalRestSec from the rest fields.
        /// </summary>
        public bool NoRest
        {
            get { return noRest; }
            set
            {
                if (noRest != value)
                {
                    noRest = value;
                    OnPropertyChanged(nameof(NoRest));
                    OnPropertyChanged(nameof(ExerciseSummary));
                }
            }
        }

        public int ExerciseOrder
        {
            get { return exerciseOrder; }
            set
            {
                if (exerciseOrder != value)
                {
                    exerciseOrder = value;
                    OnPropertyChanged(nameof(ExerciseOrder));
                }
            }
        }

        public bool CanUp
        {
            get { return canUp; }
            set
            {
                if (canUp != value)
                {
                    canUp = value;
                    OnPropertyChanged(nameof(CanUp));
                }
            }
        }

        public bool CanDown
        {
            get { return canDown; }
            set
            {
                if (canDown != value)
                {
                    canDown = value;
                    OnPropertyChanged(nameof(CanDown));
                }
            }
        }

        /// <summary>
        /// Marks the exercise as quantity based. The constructor sets it from Exercise.Type, and
        /// ToExercise turns it back into QuantityBased when true or TimeBased when false.
        /// </summary>
        public bool HasQuantityGoal
        {
            get { return hasQuantityGoal; }
            set
            {
                if (hasQuantityGoal != value)
                {
                    hasQuantityGoal = value;
                    OnPropertyChanged(nameof(HasQuantityGoal));
                    OnPropertyChanged(nameof(ExerciseSummary));
                }
            }
        }

        /// <summary>
        /// Changing the unit also raises UnitString and ExerciseSummary, since both read it.
        /// </summary>
        public QuantityBaseUnit Unit
        {
            get { return unit; }
            set
            {
                if (unit != value)
                {
                    unit = value;
                    OnPropertyChanged(nameof(Unit));
                    OnPropertyChanged(nameof(UnitString));
                    OnPropertyChanged(nameof(ExerciseSummary));
                }
            }
        }

        /// <summary>
        /// Maps each listed unit to its label; any value not listed falls through to "Rep(s)".
        /// </summary>
        public string UnitString
        {
            get
            {
                switch (unit)
                {
                    case QuantityBaseUnit.Lb:
                        return "Lb";
                    case QuantityBaseUnit.Kg:
                        return "Kg";
                    case QuantityBaseUnit.Mile:
                        return "Mile(s)";
                    case QuantityBaseUnit.Km:
                        return "Km";
                    case QuantityBaseUnit.Lap:
                        return "Lap(s)";
                    default:
                        return "Rep(s)";
                }
            }
        }

        /// <summary>
        /// Unlike the other setters, this one raises its events even when the value is unchanged.
        /// </summary>
        public double QuantityGoal
        {
            get { return quantityGoal; }
            set
            {
                quantityGoal = value;
                OnPropertyChanged(nameof(QuantityGoal));
                OnPropertyChanged(nameof(ExerciseSummary));
            }
        }

        public string Note
        {
            get => note;
            set
            {
                if (note != value)
                {
                    note = value;
                    OnPropertyChanged(nameof(Note));
                }
            }
        }

        public bool AutoMoveNextSet
        {
            get { return autoMoveNextSet; }
            set
            {
                if (autoMoveNextSet != value)
                {
                    autoMoveNextSet = value;
                    OnPropertyChanged(nameof(AutoMoveNextSet));
                }
            }
        }

        public bool AutoMoveNextRest
        {
            get { return autoMoveNextRest; }
            set
            {
                if (autoMoveNextRest != value)
                {
                    autoMoveNextRest = value;
                    OnPropertyChanged(nameof(AutoMoveNextRest));
                }
            }
        }

        public int QuantityStepGoal { get; set; }
        public ExerciseSetAnnouncementType SetAnnouncementType { get; set; }
        public int SetAnnouncement { get; set; }
        public int RestAnnouncement { get; set; }

        /// <summary>
        /// Leaves every time string null, so ToExercise and GetTotalSec throw until all six parts
        /// are set.
        /// </summary>
        public ExerciseViewModel()
        {
        }

        /// <summary>
        /// Copies through the setters, so a change event fires for each field; ExerciseName becomes
        /// RoundName. A null exercise leaves the same defaults as the parameterless constructor.
        /// </summary>
        public ExerciseViewModel(Exercise exercise)
        {
            if (exercise != null)
            {
                ExerciseId = exercise.ExerciseId;
                RoundName = exercise.ExerciseName;
                SetHr = exercise.SetHr;
                SetMin = exercise.SetMin;
                SetSec = exercise.SetSec;
                RestHr = exercise.RestHr;
                RestMin = exercise.RestMin;
                RestSec = exercise.RestSec;
                NoRest = exercise.NoRest;
                ExerciseOrder = exercise.ExerciseOrder;
                ColorCode = exercise.ColorCode;
                RestColorCode = exercise.RestColorCode;
                GlobalId = exercise.GlobalId;

                HasQuantityGoal = exercise.Type == ExerciseType.QuantityBased;
                QuantityGoal = exercise.QuantityGoal;
                Unit = exercise.Unit;
                Note = exercise.Note;
                AutoMoveNextSet = exercise.AutoMoveNextSet;
                AutoMoveNextRest = exercise.AutoMoveNextRest;
                QuantityStepGoal = exercise.QuantityStepGoal;
                SetAnnouncementType = exercise.SetAnnouncementType;
                SetAnnouncement = exercise.SetAnnouncement;
                RestAnnouncement = exercise.RestAnnouncement;
            }
        }

        /// <summary>
        /// Builds a new Exercise from the current state. Totals use hours*3600 + minutes*60 +
        /// seconds, so SetHr "0", SetMin "1" and SetSec "30" give TotalSetSec 90. int.Parse throws
        /// if any part is null or not a whole number. LastModifiedUTC receives the current UTC time
        /// in ticks.
        /// </summary>
        public Exercise ToExercise()
        {
            var exercise = new Exercise()
            {
                ExerciseId = ExerciseId,
                ExerciseName = RoundName,
                SetHr = SetHr,
                SetMin = SetMin,
                SetSec = SetSec,
                TotalSetSec = int.Parse(SetHr) * 3600 + int.Parse(SetMin) * 60 + int.Parse(SetSec),
                RestHr = RestHr,
                RestMin = RestMin,
                RestSec = RestSec,
                Note = Note,
                NoRest = NoRest,
                ExerciseOrder = ExerciseOrder,
                TotalRestSec = int.Parse(RestHr) * 3600 + int.Parse(RestMin) * 60 + int.Parse(RestSec),
                LastModifiedUTC = DateTime.UtcNow.Ticks
            };
            exercise.Type = HasQuantityGoal ? ExerciseType.QuantityBased : ExerciseType.TimeBased;
            exercise.Unit = Unit;
            exercise.QuantityGoal = QuantityGoal;
            exercise.AutoMoveNextSet = AutoMoveNextSet;
            exercise.AutoMoveNextRest = autoMoveNextRest;
            exercise.QuantityStepGoal = QuantityStepGoal;
            exercise.SetAnnouncementType = SetAnnouncementType;
            exercise.SetAnnouncement = SetAnnouncement;
            exercise.RestAnnouncement = RestAnnouncement;

            // First save of a new exercise. A GlobalId is generated as a 32-digit hex Guid without
            // hyphens ("N" format), and one random index picks a matching set color and rest
            // color, so DefaultRestColorCodes needs at least as many entries as DefaultColorCodes.
            // These values are stored on this view model, so later calls reuse them.
            if (string.IsNullOrWhiteSpace(GlobalId))
            {
                GlobalId = Guid.NewGuid().ToString("N");
                var index = random.Next(Constants.DefaultColorCodes.Length);
                ColorCode = Constants.DefaultColorCodes[index];
                RestColorCode = Constants.DefaultRestColorCodes[index];
            }
            exercise.GlobalId = GlobalId;
            exercise.ColorCode = ColorCode;
            exercise.RestColorCode = RestColorCode;
            return exercise;
        }

        /// <summary>
        /// Composed fresh on each read. It starts with "&lt;goal&gt; &lt;unit description in lower
        /// case&gt;, " when quantity based, then "&lt;set duration&gt; &lt;set label&gt;, ", then
        /// either the no-rest text or "&lt;rest duration&gt; &lt;rest label&gt;". The duration text
        /// comes from DateTimeUtil.ShortenDurationDisplay.
        /// </summary>
        public string ExerciseSummary
        {
            get
            {
                var sbSummary = new StringBuilder();
                if (HasQuantityGoal)
                {
                    sbSummary.Append($"{quantityGoal} {Constants.QUANTITYBASE_DESCRIPTION[unit].ToLower()}, ");
                }
                sbSummary.Append($"{DateTimeUtil.ShortenDurationDisplay(SetHr, SetMin, SetSec)} {AppResources.SetNoCap}, ");
                if (NoRest)
                {
                    sbSummary.Append($"{AppResources.NoRest}");
                }
                else
                {
                    sbSummary.Append($"{DateTimeUtil.ShortenDurationDisplay(RestHr, RestMin, RestSec)} {AppResources.RestNoCap}");
                }
                return sbSummary.ToString();
            }
        }

        /// <summary>
        /// Adds set seconds and, unless NoRest, rest seconds. Example: set 0/1/30 and rest 0/0/45
        /// give 90 + 45 = 135, or 90 with NoRest. Any part that does not parse throws.
        /// </summary>
        public int GetTotalSec()
        {
            var totalSec = int.Parse(SetHr) * 3600 + int.Parse(SetMin) * 60 + int.Parse(SetSec);
            if (!NoRest)
            {
                totalSec += int.Parse(RestHr) * 3600 + int.Parse(RestMin) * 60 + int.Parse(RestSec);
            }
            return totalSec;
        }
    }
}
