/*
 * Presents one recorded exercise round. The constructor copies the stored history, derives a
 * display name, a sortable grouping key and a readable summary. Which value becomes the name and
 * which becomes the key depends on whether the workout ran in Circuit order. QuantityEditCommand
 * lets the user change the recorded quantity in a dialog. The command disables itself while the
 * prompt is open. It saves only a positive value that differs from the current one, then rewrites
 * the quantity part of the summary and persists it through the exercise history repository.
 */
using Acr.UserDialogs;

using FenbeVel.FitMate.Forms.Models;
using FenbeVel.FitMate.Forms.Resources;
using FenbeVel.FitMate.Forms.Utils;

using System;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace FenbeVel.FitMate.Forms.ViewModels
{
    public class ExerciseHistoryViewModel : ABaseViewModel
    {
        public ExerciseHistoryViewModel(ExerciseHistory history, ExerciseTrainingOrder workoutExerciseOrder, IUserDialogs userDialogs)
        {
            this.userDialogs = userDialogs;

            // With a null history every property keeps its default, so Summary and Name stay null.
            if (history != null)
            {
                WorkoutHistoryId = history._HistoryId;
                ExerciseHistoryId = history.RoundHistoryId;
                ExerciseGlobalId = history.ExerciseGlobalId;
                GlobalId = history.GlobalId;
                // StartTime is stored as UTC ticks. It is shown as a local time of day in the
                // current culture.
                StartTimeString = new DateTime(history.StartTime, DateTimeKind.Utc).ToLocalTime().ToString("h:mm tt", CultureInfo.CurrentCulture);
                ExerciseOrder = history.ExerciseOrder;
                ExerciseTrainingOrder = history.ExerciseTrainingOrder;
                StartTime = history.StartTime;
                Quantity = history.Quantity;
                Note = history.Note;
                QuantityGoal = history.QuantityGoal;

                Unit = history.Unit;
                Type = history.Type;
                // In Circuit order the key begins with the zero-padded workout set number and the
                // name is the round name. Otherwise the key begins with the exercise order and the
                // name is the set label. Four-digit padding keeps ordinal string ordering of the
                // prefix numeric for values up to 9999, so set 3 gives "0003" and sorts before set
                // 12's "0012".
                if (workoutExerciseOrder == ExerciseTrainingOrder.Circuit)
                {
                    WorkoutSetNumberDisplay = string.Format("{0}$*$*${1} {2}",
                        history.WorkoutSetNumber.ToString("0000"),
                        AppResources.WorkoutSet, history.WorkoutSetNumber);
                    // The backing field is set directly, so no change notification is raised
                    // during construction.
                    name = history.RoundName;
                }
                else
                {
                    name = string.Format("{0} {1}", AppResources.WorkoutSet, history.WorkoutSetNumber);
                    WorkoutSetNumberDisplay = history.ExerciseOrder.ToString("0000") + "$*$*$" + history.RoundName;
                }
                var summaryBuilder = new StringBuilder();
                // Only quantity-based rounds get a leading quantity segment. A zero or negative
                // Quantity is reported as a missed goal instead of an amount.
                if (history.Type == ExerciseType.QuantityBased)
                {
                    var quantityDesc = Constants.QUANTITYBASE_DESCRIPTION[history.Unit].ToLower();
                    if (history.Quantity > 0)
                    {
                        summaryBuilder.Append(string.Format("{0} {1} ({2} {3} {4}), ",
                            history.Quantity,
                            quantityDesc,
                            AppResources.GoalNoCap,
                            history.QuantityGoal,
                            quantityDesc));
                    }
                    else
                    {
                        summaryBuilder.Append(
                               string.Format("{0} {1} {2}, ",
                                AppResources.DidntHitGoalOf, history.QuantityGoal, quantityDesc));
                    }
                }
                summaryBuilder.Append(DateTimeUtil.ShortenDurationDisplay(history.SetHr, history.SetMin, history.SetSec) +
                    " " + AppResources.SetNoCap +
                    " (" + AppResources.GoalNoCap + " " + DateTimeUtil.ShortenDurationDisplay(history.SetGoalHr, history.SetGoalMin, history.SetGoalSec) + "), ");
                // Rest counts as empty when NoRest is set or when the hour is blank or "0" and the
                // minute and second are each blank or "00". A value such as "0" minutes therefore
                // still produces a rest segment.
                if (history.NoRest ||
                    ((string.IsNullOrWhiteSpace(history.RestHr) || history.RestHr == "0") && (string.IsNullOrWhiteSpace(history.RestMin) || history.RestMin == "00") && (string.IsNullOrWhiteSpace(history.RestSec) || history.RestSec == "00")))
                {
                    summaryBuilder.Append(AppResources.NoRest);
                }
                else
                {
                    summaryBuilder.Append(DateTimeUtil.ShortenDurationDisplay(history.RestHr, history.RestMin, history.RestSec) +
                        " " + AppResources.RestNoCap +
                        " (" + AppResources.GoalNoCap + " " + DateTimeUtil.ShortenDurationDisplay(history.RestGoalHr, history.RestGoalMin, history.RestGoalSec) + ")");
                }
                Summary = summaryBuilder.ToString();
            }
        }

        private string name;
        public string Name
        {
            get { return name; }
            set
            {
                if (name != value)
                {
                    name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        public int ExerciseHistoryId { get; private set; }   // PK

        public int GroupDisplayIndex { get; set; }
        public int ExerciseOrder { get; private set; }
        public ExerciseTrainingOrder ExerciseTrainingOrder { get; set; }

        public long StartTime { get; set; }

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
        
        private ExerciseType type;
        public ExerciseType Type
        {
            get { return type; }
            set
            {
                if (type != value)
                {
                    type = value;
                    OnPropertyChanged(nameof(Type));
                }
            }
        }

        private QuantityBaseUnit unit;
        public QuantityBaseUnit Unit
        {
            get { return unit; }
            set
            {
                if (unit != value)
                {
                    unit = value;
                    OnPropertyChanged(nameof(Unit));
                }
            }
        }

        private double quantity;
        public double Quantity
        {
            get { return quantity; }
            set
            {
                if (quantity != value)
                {
                    quantity = value;
                    OnPropertyChanged(nameof(Quantity));
                }
            }
        }

        private string note;
        public string Note
        {
            get { return note; }
            set
            {
                if (note != value)
                {
                    note = value;
                    OnPropertyChanged(nameof(Note));
                    OnPropertyChanged(nameof(NoteIcon));
                }
            }
        }

        private double quantityGoal;
        public double QuantityGoal
        {
            get { return quantityGoal; }
            set
            {
                if (quantityGoal != value)
                {
                    quantityGoal = value;
                    OnPropertyChanged(nameof(QuantityGoal));
                }
            }
        }

        public string NoteIcon
        {
            // Returns a fixed icon glyph only when Note has non-whitespace text. The Note setter
            // raises this property's change as well.
            get => !string.IsNullOrWhiteSpace(Note) ? "\uE812" : string.Empty;
        }

        private ICommand quantityEditCommand;
        public ICommand QuantityEditCommand
        {
            get
            {
                // Created lazily on first access. Its can-execute check reads
                // quantityEditCanExecute, which QuantityEdit toggles around the prompt.
                return quantityEditCommand ?? (quantityEditCommand = new Command(async () =>
                {
                    await QuantityEdit();
                }, QuantityEditCanExecute));
            }
        }

        private bool quantityEditCanExecute = true;
        public bool QuantityEditCanExecute()
        {
            return quantityEditCanExecute;
        }

        public async Task QuantityEdit()
        {
            // The command is disabled before the dialog opens, so a second tap cannot open another
            // prompt while this one is pending.
            quantityEditCanExecute = false;
            (quantityEditCommand as Command)?.ChangeCanExecute();
            var result = await userDialogs.PromptAsync(new PromptConfig
            {
                Title = AppResources.EditHistory,
                CancelText = AppResources.Cancel,
                IsCancellable = true,
                OkText = AppResources.Save,
                InputType = InputType.DecimalNumber,
                Message = AppResources.QuantityIn + " " + Constants.QUANTITYBASE_DESCRIPTION[Unit].ToLower(),
                Text = quantity > 0 ? quantity.ToString() : string.Empty
            });
            double quantityInput = 0;
            // The value is parsed with the current culture's number format. Cancel, unparseable
            // text and an unchanged value all leave everything as it was.
            if (result.Ok &&
                double.TryParse(result.Text, out quantityInput) &&
                quantityInput != quantity)
            {
                if (quantityInput > 0)
                {
                    Quantity = quantityInput;
                    // The text before the first comma is rebuilt and the rest of the summary is
                    // kept. For example, with quantity 14, unit text "reps" and goal 15, "12 reps
                    // (goal 15 reps), 1:00 set ..." becomes "14 reps (goal 15 reps), 1:00 set
                    // ...". A missed-goal prefix is replaced the same way.
                    Summary = String.Format("{0} {1} ({2} {3} {1})", Quantity, Constants.QUANTITYBASE_DESCRIPTION[Unit].ToLower(), AppResources.GoalNoCap, QuantityGoal)
                        + summary.Substring(summary.IndexOf(','));
                    // The update is persisted by both the numeric id and the GlobalId after the
                    // in-memory values change.
                    await exerciseHistoryRepo.UpdateQuantity(ExerciseHistoryId, GlobalId, quantityInput);
                }
            }
            // Re-enabled after every path through the prompt, including cancel and rejected input.
            quantityEditCanExecute = true;
            (quantityEditCommand as Command)?.ChangeCanExecute();
        }

        private string workoutSetNumberDisplay;
        public string WorkoutSetNumberDisplay
        {
            get { return workoutSetNumberDisplay; }
            set
            {
                if (workoutSetNumberDisplay != value)
                {
                    workoutSetNumberDisplay = value;
                    OnPropertyChanged(nameof(WorkoutSetNumberDisplay));
                }
            }
        }

        public int WorkoutHistoryId { get; }
        public string ExerciseGlobalId { get; }
        public string GlobalId { get; }

        private string workoutStartTimeString;
        public string WorkoutStartTimeString
        {
            get { return workoutStartTimeString; }
            set
            {
                if (workoutStartTimeString != value)
                {
                    workoutStartTimeString = value;
                    OnPropertyChanged(nameof(WorkoutStartTimeString));
                }
            }
        }
    }
}
