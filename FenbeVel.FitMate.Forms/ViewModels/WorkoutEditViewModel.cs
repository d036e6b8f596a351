/*
 * Holds the editable copy of the current workout that the clock service returns, so that edits can
 * be saved together later. The constructor copies the workout's warmup, set, order and
 * announcement fields into bindable properties and wraps each exercise in an ExerciseViewModel.
 * Exercise edits (add, insert, replace, move, remove) change only the in-memory Exercises list.
 * They keep ExerciseOrder and the up/down button flags consistent and record which stored rows
 * must be deleted. A running duration estimate is adjusted by deltas on every change. CommitChange
 * writes everything back to the repositories and pushes the updated workout to the wear service,
 * but only when IsDirty or IsExercisesDirty is set.
 */
using FenbeVel.FitMate.Forms.Models;
using FenbeVel.FitMate.Forms.Services;
using FenbeVel.FitMate.Forms.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FenbeVel.FitMate.Forms.ViewModels
{
    public class WorkoutEditViewModel : ABaseViewModel
    {
        /// <summary>
        /// Set by any change to the exercise list; CommitChange only rewrites exercises when this
        /// is true.
        /// </summary>
        public bool IsExercisesDirty { get; set; }

        private readonly IBackgroundService backgroundService;
        /// <summary>
        /// Ids of removed exercises that already had a stored row (nonzero id), deleted from the
        /// repository at commit; a HashSet ignores repeats.
        /// </summary>
        private HashSet<int> ToDeleteExerciseIds = new HashSet<int>();
        /// <summary>
        /// Global ids of removed exercises, turned into shadow records with a fresh timestamp at
        /// commit.
        /// </summary>
        private HashSet<string> ToDeleteExerciseGlobalIds = new HashSet<string>();

        public WorkoutEditViewModel()
        {
            // Picker choices 1 through 30 for the number of sets.
            WorkoutSetCounts = new List<int>();
            for (int i = 1; i <= 30; i++)
            {
                WorkoutSetCounts.Add(i);
            }
            // Several of these assignments go through setters that set IsDirty and adjust the
            // estimate, so the estimate fields are reassigned from scratch below.
            Workout currentWorkout = clockService.GetCurrentWorkout();
            WorkoutName = currentWorkout.GroupName;
            HasWarmupTime = currentWorkout.HasWarmupTime;
            WarmupHour = currentWorkout.WarmupHour;
            WarmupMin1 = currentWorkout.WarmupMin1;
            WarmupMin2 = currentWorkout.WarmupMin2;
            WarmupSec1 = currentWorkout.WarmupSec1;
            WarmupSec2 = currentWorkout.WarmupSec2;
            TotalWarmupSec = currentWorkout.TotalWarmupSec;
            NumOfWorkoutSets = currentWorkout.NumOfWorkoutSets;
            ExerciseOrder = currentWorkout.ExerciseOrder;
            NumOfExercises = currentWorkout.Exercises?.Count ?? 0;
            WarmupNoteString = currentWorkout.WarmupNote;
            AutoMoveNextWarmup = currentWorkout.AutoMoveNext;
            // Stored announcement seconds map to option indexes: 0 to 0, 30 to 1, 60 to 2, which
            // matches WarmupAnnounceInt.
            WarmupAnnounce = Constants.ANNOUNCEOPTIONS[currentWorkout.WarmupAnnouncement / 30];
            backgroundService = DependencyService.Get<IBackgroundService>();

            // Overwrites whatever the HasWarmupTime and NumOfWorkoutSets setters added during
            // loading, so the estimate starts from the stored values.
            if (currentWorkout.HasWarmupTime)
            {
                EstimateWarmupSec = currentWorkout.TotalWarmupSec;
            } else
            {
                EstimateWarmupSec = 0;
            }
            EstimateNumOfSets = currentWorkout.NumOfWorkoutSets;
            // Each exercise adds its set time, and adds its rest time only when NoRest is false;
            // for example, 45 s set plus 15 s rest gives 60 per exercise.
            EstimateExerciseSec = 0;
            if (currentWorkout.Exercises != null)
            {
                foreach (Exercise se in currentWorkout.Exercises)
                {
                    Exercises.Add(new ExerciseViewModel(se));
                    EstimateExerciseSec += se.TotalSetSec;
                    if (!se.NoRest)
                    {
                        EstimateExerciseSec += se.TotalRestSec;
                    }
                }
            }
            ReloadExerciseButtonStates();
        }

        /// <summary>
        /// Clears the workout-level flags and every exercise's flag, for example after the setters
        /// used during loading have marked the model dirty.
        /// </summary>
        public void ResetIsDirty()
        {
            IsDirty = false;
            IsExercisesDirty = false;
            foreach (ExerciseViewModel exerciseVM in Exercises)
            {
                exerciseVM.IsDirty = false;
            }
        }

        private ObservableCollection<ExerciseViewModel> exercises = new ObservableCollection<ExerciseViewModel>();
        public ObservableCollection<ExerciseViewModel> Exercises
        {
            get => exercises;
            set
            {
                exercises = value;
                OnPropertyChanged(nameof(Exercises));
            }
        }

        /// <summary>
        /// The hour arrives as a whole number and minutes and seconds as two-digit strings whose
        /// characters are read as single digits; "05" gives Min1 0 and Min2 5.
        /// </summary>
        public void SetWarmupTime(String hour, String min, String sec)
        {
            int oldHour = WarmupHour;
            int oldMin1 = WarmupMin1;
            int oldMin2 = WarmupMin2;
            int oldSec1 = WarmupSec1;
            int oldSec2 = WarmupSec2;

            WarmupHour = int.Parse(hour);
            WarmupMin1 = min[0] - '0';
            WarmupMin2 = min[1] - '0';
            WarmupSec1 = sec[0] - '0';
            WarmupSec2 = sec[1] - '0';
            // Hour "1", min "05", sec "30" gives 3600 + 0 + 300 + 30 + 0 = 3930 seconds.
            TotalWarmupSec = WarmupHour * 3600 + WarmupMin1 * 600 + WarmupMin2 * 60 + WarmupSec1 * 10 + WarmupSec2;
            IsDirty = true;
            // Only the difference from the previous digits is passed to the estimate; changing
            // 01:00 to 01:30 adds 30 seconds.
            AddEstTotalWorkoutSec((WarmupHour - oldHour) * 3600 + (WarmupMin1 - oldMin1) * 600 + (WarmupMin2 - oldMin2) * 60 + (WarmupSec1 - oldSec1) * 10 + (WarmupSec2 - oldSec2), 0, 0);
        }

        /// <summary>
        /// Appends at the end, so the new exercise's order is the count before the add; the button
        /// flags are recomputed because the former last item can now move down.
        /// </summary>
        public void AddNewExerciseInMemory(ExerciseViewModel newExerciseVM, int addExerciseSec)
        {
            newExerciseVM.ExerciseOrder = Exercises.Count;
            Exercises.Add(newExerciseVM);
            IsExercisesDirty = true;
            NumOfExercises++;
            ReloadExerciseButtonStates();
            AddEstTotalWorkoutSec(0, 0, addExerciseSec);
        }

        /// <summary>
        /// Copies the edited fields onto the existing view model in place, so its id, global id and
        /// order are kept and the list is not rebuilt; addExerciseSec is the change in duration.
        /// </summary>
        public void SetExerciseInMemoryAt(int roundOrder, ExerciseViewModel selectedRound, int addExerciseSec)
        {
            IsExercisesDirty = true;
            Exercises[roundOrder].RoundName = selectedRound.RoundName;
            Exercises[roundOrder].SetHr = selectedRound.SetHr;
            Exercises[roundOrder].SetMin = selectedRound.SetMin;
            Exercises[roundOrder].SetSec = selectedRound.SetSec;
            Exercises[roundOrder].RestHr = selectedRound.RestHr;
            Exercises[roundOrder].RestMin = selectedRound.RestMin;
            Exercises[roundOrder].RestSec = selectedRound.RestSec;
            Exercises[roundOrder].NoRest = selectedRound.NoRest;
            Exercises[roundOrder].Note = selectedRound.Note;
            Exercises[roundOrder].IsDirty = true;
            Exercises[roundOrder].HasQuantityGoal = selectedRound.HasQuantityGoal;
            Exercises[roundOrder].Unit = selectedRound.Unit;
            Exercises[roundOrder].QuantityGoal = selectedRound.QuantityGoal;
            Exercises[roundOrder].AutoMoveNextSet = selectedRound.AutoMoveNextSet;
            Exercises[roundOrder].AutoMoveNextRest = selectedRound.AutoMoveNextRest;
            Exercises[roundOrder].QuantityStepGoal = selectedRound.QuantityStepGoal;
            Exercises[roundOrder].SetAnnouncementType = selectedRound.SetAnnouncementType;
            Exercises[roundOrder].SetAnnouncement = selectedRound.SetAnnouncement;
            Exercises[roundOrder].RestAnnouncement = selectedRound.RestAnnouncement;
            AddEstTotalWorkoutSec(0, 0, addExerciseSec);
        }

        /// <summary>
        /// ObservableCollection.Move removes the item at sourceOrder and reinserts it at
        /// targetOrder; only the two positions named here are renumbered and marked dirty.
        /// </summary>
        public void SwapExercise(int sourceOrder, int targetOrder)
        {
            IsExercisesDirty = true;
            Exercises.Move(sourceOrder, targetOrder);
            Exercises[sourceOrder].ExerciseOrder = sourceOrder;
            Exercises[sourceOrder].IsDirty = true;
            Exercises[targetOrder].ExerciseOrder = targetOrder;
            Exercises[targetOrder].IsDirty = true;
            // Inner positions always have both buttons enabled, so flags are recomputed only when
            // either end of the list is involved.
            if (sourceOrder == 0 || targetOrder == 0 || sourceOrder == Exercises.Count - 1 || targetOrder == Exercises.Count - 1)
            {
                ReloadExerciseButtonStates();
            }
        }

        /// <summary>
        /// An id of 0 means the exercise has never been stored
        /// (CommitExerciseChangesAndSetCurrentWorkoutExercises inserts those), so there is no row
        /// to delete.
        /// </summary>
        public void RemoveExerciseInMemoryAt(int roundOrder)
        {
            IsExercisesDirty = true;
            int toDelete = Exercises[roundOrder].ExerciseId;
            if (toDelete != 0)
            {
                ToDeleteExerciseIds.Add(toDelete);
            }

            string toDeleteGlobal = Exercises[roundOrder].GlobalId;
            if (!string.IsNullOrWhiteSpace(toDeleteGlobal))
            {
                ToDeleteExerciseGlobalIds.Add(toDeleteGlobal);
            }
            // Its duration is subtracted before RemoveAt, while the index still points at it.
            AddEstTotalWorkoutSec(0, 0, Exercises[roundOrder].GetTotalSec() * -1);
            Exercises.RemoveAt(roundOrder);
            // Every item after the removed one shifts down by one, so each gets its new order and
            // is marked dirty so it is rewritten at commit.
            for (int i = roundOrder; i < Exercises.Count; i++)
            {
                Exercises[i].ExerciseOrder = i;
                Exercises[i].IsDirty = true;
            }
            NumOfExercises--;
            if (Exercises.Count > 0)
            {
                // After removal, roundOrder equal to Count means the last item was removed; a new
                // first or last item needs its flags reset. An empty list needs nothing.
                if (roundOrder == 0 || roundOrder == Exercises.Count)
                {
                    ReloadExerciseButtonStates();
                }
            }
        }

        /// <summary>
        /// The items after the insert point move up by one and are renumbered and marked dirty.
        /// </summary>
        public void InsertExerciseInMemoryAt(int roundOrder, ExerciseViewModel newExercise)
        {
            IsExercisesDirty = true;
            Exercises.Insert(roundOrder, newExercise);
            NumOfExercises++;
            for (int i = roundOrder + 1; i < Exercises.Count; i++)
            {
                Exercises[i].ExerciseOrder = i;
                Exercises[i].IsDirty = true;
            }
            // A count of 2 means the list had a single item with both buttons disabled, so its
            // flags must be recomputed.
            if (Exercises.Count == 2 || roundOrder == 0 || roundOrder == Exercises.Count - 1)
            {
                ReloadExerciseButtonStates();
            }
        }

        public async Task CommitChange()
        {
            Workout currentWorkout = clockService.GetCurrentWorkout();
            if (IsDirty || IsExercisesDirty)
            {
                // The background service is reset before the stored workout changes.
                await backgroundService.Reset();
                // Warmup plus sets times the per-set exercise time: 60 + 3 × 90 = 330 seconds.
                currentWorkout.EstimateTotalWorkoutSec = EstimateWarmupSec + EstimateNumOfSets * EstimateExerciseSec;
                await workoutRepo.UpdateGroupAndExercises(currentWorkout);
                // The edited fields are copied onto the current workout and the group row is
                // written again.
                SetCurrentWorkoutValues();
                await workoutRepo.UpdateGroup(currentWorkout);
            }
            if (IsExercisesDirty)
            {
                // Runs after the group is saved, so exercises are stored against the same workout.
                await CommitExerciseChangesAndSetCurrentWorkoutExercises();
            }
            if (IsDirty || IsExercisesDirty)
            {
                // Sends the workout as it stands after all writes, together with the IdToken from
                // settings.
                DependencyService.Get<IWearService>().SendCurrentWorkout(clockService.GetCurrentWorkout(), settingsRepo.Get().IdToken);
            }
        }

        /// <summary>
        /// The first item cannot move up and the last cannot move down; a single item gets both
        /// flags false.
        /// </summary>
        public void ReloadExerciseButtonStates()
        {
            int index = 0;
            foreach (ExerciseViewModel evm in Exercises)
            {
                if (index == 0)
                {
                    evm.CanUp = false;
                } else
                {
                    evm.CanUp = true;
                }
                if (index == Exercises.Count - 1)
                {
                    evm.CanDown = false;
                } else
                {
                    evm.CanDown = true;
                }
                index++;
            }
        }

        private void SetCurrentWorkoutValues()
        {
            Workout currentWorkout = clockService.GetCurrentWorkout();
            currentWorkout.GroupName = WorkoutName;
            currentWorkout.HasWarmupTime = HasWarmupTime;
            currentWorkout.WarmupHour = WarmupHour;
            currentWorkout.WarmupMin1 = WarmupMin1;
            currentWorkout.WarmupMin2 = WarmupMin2;
            currentWorkout.WarmupSec1 = WarmupSec1;
            currentWorkout.WarmupSec2 = WarmupSec2;
            currentWorkout.TotalWarmupSec = TotalWarmupSec;
            // Progress is set to the warmup length only when a warmup exists.
            if (currentWorkout.HasWarmupTime)
            {
                currentWorkout.MaxTotalProgressSec = currentWorkout.TotalWarmupSec;
                currentWorkout.CurrentAutoMoveNext = AutoMoveNextWarmup;
            }
            currentWorkout.NumOfWorkoutSets = NumOfWorkoutSets;
            currentWorkout.ExerciseOrder = ExerciseOrder;
            // Uses the raw field, so the placeholder text the getter shows for a blank note is
            // never stored.
            currentWorkout.WarmupNote = GetOriginalWarmupNoteString();
            currentWorkout.AutoMoveNext = AutoMoveNextWarmup;
            currentWorkout.WarmupAnnouncement = WarmupAnnounceInt;
            currentWorkout.LastModifiedUTC = DateTime.UtcNow.Ticks;
        }

        /// <summary>
        /// Rebuilds the workout's exercise list in display order from the view models. It inserts
        /// new exercises, batch-updates dirty ones and reuses the stored objects for clean ones,
        /// then deletes removed rows.
        /// </summary>
        private async Task CommitExerciseChangesAndSetCurrentWorkoutExercises()
        {
            Workout currentWorkout = clockService.GetCurrentWorkout();
            Dictionary<int, Exercise> oldExercises = new Dictionary<int, Exercise>();
            if (currentWorkout.Exercises != null)
            {
                // ToDictionary throws if two stored exercises share an ExerciseId.
                oldExercises = currentWorkout.Exercises.ToDictionary(ex => ex.ExerciseId);
            }
            List<Exercise> newExercises = new List<Exercise>();

            List<Exercise> toUpdateExercises = new List<Exercise>();
            foreach (ExerciseViewModel evm in Exercises)
            {
                Exercise targetExercise;
                if (evm.ExerciseId == 0)
                {
                    targetExercise = evm.ToExercise();
                    targetExercise._GroupId = currentWorkout.GroupId;
                    targetExercise.WorkoutGlobalId = currentWorkout.GlobalId;
                    // New exercises are inserted one at a time, each stamped with the workout's
                    // group and global ids.
                    await exerciseRepo.InsertExercise(targetExercise);
                } else if (evm.IsDirty)
                {
                    targetExercise = evm.ToExercise();
                    targetExercise._GroupId = currentWorkout.GroupId;
                    targetExercise.WorkoutGlobalId = currentWorkout.GlobalId;
                    toUpdateExercises.Add(targetExercise);
                } else
                {
                    // A clean exercise must already be in the stored list, or this lookup throws
                    // KeyNotFoundException.
                    targetExercise = oldExercises[evm.ExerciseId];
                }
                newExercises.Add(targetExercise);
            }
            // All dirty exercises are written in one call, even when the list is empty.
            await exerciseRepo.UpdateExercises(currentWorkout.GroupId, toUpdateExercises);
            currentWorkout.Exercises = newExercises;
            foreach (int exerciseId in ToDeleteExerciseIds)
            {
                await exerciseRepo.DeleteExercise(exerciseId);
            }

            // Each removed global id gets a shadow record stamped with the current UTC ticks.
            if (ToDeleteExerciseGlobalIds?.Count > 0)
            {
                await shadowRepo.UpdateExercises(ToDeleteExerciseGlobalIds.Select(globalId => new ShadowExercise
                {
                    GlobalId = globalId,
                    LastModifiedUTC = DateTime.UtcNow.Ticks
                }));
            }
        }

        public bool IsDirty { get; set; }

        /// <summary>
        /// The initial values are replaced in the constructor.
        /// </summary>
        public int EstimateWarmupSec { get; set; } = 60;
        public int EstimateNumOfSets { get; set; } = 1;

        private string workoutName;
        public string WorkoutName
        {
            get => workoutName;
            set
            {
                // The comparison uses the untrimmed value, so assigning " Legs " when "Legs" is
                // stored still sets IsDirty and raises the change.
                if (workoutName != value)
                {
                    workoutName = value?.Trim();
                    IsDirty = true;
                    OnPropertyChanged(nameof(WorkoutName));
                }
            }
        }

        private bool hasWarmupTime = true;
        public bool HasWarmupTime
        {
            get { return hasWarmupTime; }
            set
            {
                if (hasWarmupTime != value)
                {
                    hasWarmupTime = value;
                    OnPropertyChanged(nameof(HasWarmupTime));
                    OnPropertyChanged(nameof(WarmupDisplay));
                    IsDirty = true;
                    // Turning the warmup on adds its current length to the estimate, and turning
                    // it off subtracts the same amount.
                    if (hasWarmupTime)
                    {
                        AddEstTotalWorkoutSec(warmupHour * 3600 + warmupMin1 * 600 + warmupMin2 * 60 + warmupSec1 * 10 + warmupSec2, 0, 0);
                    } else
                    {
                        AddEstTotalWorkoutSec(-1 * (warmupHour * 3600 + warmupMin1 * 600 + warmupMin2 * 60 + warmupSec1 * 10 + warmupSec2), 0, 0);
                    }
                }
            }
        }

        /// <summary>
        /// The digit setters refresh only WarmupDisplay and do not set IsDirty; SetWarmupTime sets
        /// IsDirty for them.
        /// </summary>
        private int warmupHour;
        public int WarmupHour
        {
            get => warmupHour;
            set
            {
                if (warmupHour != value)
                {
                    warmupHour = value;
                    OnPropertyChanged(nameof(WarmupDisplay));
                }
            }
        }

        private int warmupMin1;
        public int WarmupMin1
        {
            get => warmupMin1;
            set
            {
                if (warmupMin1 != value)
                {
                    warmupMin1 = value;
                    OnPropertyChanged(nameof(WarmupDisplay));
                }
            }
        }

        private int warmupMin2 = 1;
        public int WarmupMin2
        {
            get => warmupMin2;
            set
            {
                if (warmupMin2 != value)
                {
                    warmupMin2 = value;
                    OnPropertyChanged(nameof(WarmupDisplay));
                }
            }
        }

        private int warmupSec1;
        public int WarmupSec1
        {
            get => warmupSec1;
            set
            {
                if (warmupSec1 != value)
                {
                    warmupSec1 = value;
                    OnPropertyChanged(nameof(WarmupDisplay));
                }
            }
        }

        private int warmupSec2;
        public int WarmupSec2
        {
            get => warmupSec2;
            set
            {
                if (warmupSec2 != value)
                {
                    warmupSec2 = value;
                    OnPropertyChanged(nameof(WarmupDisplay));
                }
            }
        }

        private string warmupNoteString;
        public string WarmupNoteString
        {
            get
            {
                // A blank note is shown as the Empty resource string; use
                // GetOriginalWarmupNoteString for the stored value.
                if (!string.IsNullOrWhiteSpace(warmupNoteString))
                {
                    return warmupNoteString;
                } else
                {
                    return Resources.AppResources.Empty;
                }
            }
            set
            {
                if (warmupNoteString != value)
                {
                    warmupNoteString = value;
                    OnPropertyChanged(nameof(WarmupNoteString));
                }
            }
        }

        public string GetOriginalWarmupNoteString()
        {
            return warmupNoteString;
        }

        /// <summary>
        /// Kept in sync only by SetWarmupTime and the constructor.
        /// </summary>
        public int TotalWarmupSec { get; set; }

        public string WarmupDisplay
        {
            get
            {
                // When no warmup is set, a dash placeholder is shown instead of the digits.
                if (!HasWarmupTime)
                {
                    return "--:--";
                }
                return DateTimeUtil.ShortenDurationDisplay(warmupHour, warmupMin1, warmupMin2, warmupSec1, warmupSec2);
            }
        }

        private List<int> workoutSetCounts;
        public List<int> WorkoutSetCounts
        {
            get => workoutSetCounts;
            set
            {
                workoutSetCounts = value;
                OnPropertyChanged(nameof(WorkoutSetCounts));
            }
        }

        private int numOfWorkoutSets = 1;
        public int NumOfWorkoutSets
        {
            get => numOfWorkoutSets;
            set
            {
                if (numOfWorkoutSets != value)
                {
                    // The estimate gets the difference in set count; going from 3 to 5 sets adds
                    // 2.
                    int oldValue = numOfWorkoutSets;
                    numOfWorkoutSets = value;
                    OnPropertyChanged(nameof(NumOfWorkoutSets));
                    IsDirty = true;
                    AddEstTotalWorkoutSec(0, numOfWorkoutSets - oldValue, 0);
                }
            }
        }

        public int EstimateExerciseSec { get; set; }

        public string EstimateTotalWorkoutDurationDisplay
        {
            get
            {
                return DateTimeUtil.TotalSecToShortenString(EstimateWarmupSec + EstimateNumOfSets * EstimateExerciseSec);
            }
        }

        /// <summary>
        /// All three arguments are deltas, not new values; the display total is recomputed from the
        /// three fields after they are updated.
        /// </summary>
        public void AddEstTotalWorkoutSec(int addWarmupSec, int addNumOfSets, int addExerciseSec)
        {
            EstimateWarmupSec += addWarmupSec;
            EstimateNumOfSets += addNumOfSets;
            EstimateExerciseSec += addExerciseSec;
            OnPropertyChanged(nameof(EstimateTotalWorkoutDurationDisplay));
        }

        private ExerciseTrainingOrder exerciseOrder;
        public ExerciseTrainingOrder ExerciseOrder
        {
            get => exerciseOrder;
            set
            {
                if (exerciseOrder != value)
                {
                    exerciseOrder = value;
                    OnPropertyChanged(nameof(ExerciseOrder));
                    // Both text properties depend on exerciseOrder, so they are refreshed with it.
                    OnPropertyChanged(nameof(ExerciseOrderString));
                    OnPropertyChanged(nameof(ExerciseOrderExplainString));
                    IsDirty = true;
                }
            }
        }

        public string ExerciseOrderString
        {
            get
            {
                return exerciseOrder.GetDescription();
            }
        }

        public string ExerciseOrderExplainString
        {
            get
            {
                return exerciseOrder.GetExplanation();
            }
        }

        private int numOfExercises;
        public int NumOfExercises {
            get => numOfExercises;
            set
            {
                if (numOfExercises != value)
                {
                    numOfExercises = value;
                    OnPropertyChanged(nameof(NumOfExercises));
                }
            }
        }

        private bool autoMoveNextWarmup;
        public bool AutoMoveNextWarmup
        {
            get => autoMoveNextWarmup;
            set
            {
                if (autoMoveNextWarmup != value)
                {
                    autoMoveNextWarmup = value;
                    IsDirty = true;
                    OnPropertyChanged(nameof(AutoMoveNextWarmup));
                }
            }
        }

        /// <summary>
        /// The options are copied into a new list, so changes to it do not touch the constant
        /// array.
        /// </summary>
        private List<string> timeAnnounceOptions = new List<string>(Constants.ANNOUNCEOPTIONS);
        public List<string> TimeAnnounceOptions
        {
            get => timeAnnounceOptions;
        }

        private string warmupAnnounce = Constants.ANNOUNCEOPTIONS[0];
        public string WarmupAnnounce
        {
            get => warmupAnnounce;
            set
            {
                if (warmupAnnounce != value)
                {
                    warmupAnnounce = value;
                    OnPropertyChanged(nameof(WarmupAnnounce));
                    IsDirty = true;
                }
            }
        }

        public int WarmupAnnounceInt
        {
            get
            {
                // This reverses the index mapping used in the constructor: option 1 gives 30,
                // option 2 gives 60, and anything else gives 0.
                if (warmupAnnounce == Constants.ANNOUNCEOPTIONS[1])
                {
                    return 30;
                } else if (warmupAnnounce == Constants.ANNOUNCEOPTIONS[2])
                {
                    return 60;
                }
                return 0;
            }
        }

        /// <summary>
        /// Returns the banner id string for the platform the app is running on.
        /// </summary>
        public string AdId
        {
            get
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    return "YOUR_ADMOB_IOS_BANNER_ID";
                }
                else
                {
                    return "YOUR_ADMOB_ANDROID_BANNER_ID";
                }
            }
        }

        /// <summary>
        /// The WarmupNoteString setter does not mark the model dirty, so this method does.
        /// </summary>
        internal void SetWarmupNote(String newNote)
        {
            WarmupNoteString = newNote;
            IsDirty = true;
        }
    }
}
