/*
 * Backs a workout setup screen that collects a name, an optional warmup, a note, an announcement,
 * a set count, an exercise order and exercises. Commit builds a Workout from them, inserts it and
 * makes it current in the settings and the clock service. A running duration estimate lives in
 * three counters: warmup seconds, number of sets and seconds per set. Setters move them by
 * differences through AddEstTotalWorkoutSec, and the display shows EstimateWarmupSec +
 * EstimateNumOfSets × EstimateExerciseSec. User edits raise IsDirty; only ResetIsDirty clears it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using FenbeVel.FitMate.Forms.Models;
using FenbeVel.FitMate.Forms.Services;
using FenbeVel.FitMate.Forms.Utils;
using FenbeVel.FitMate.Forms.Resources;
using Xamarin.Forms;

namespace FenbeVel.FitMate.Forms.ViewModels
{
    public class SecondSetupViewModel : ABaseViewModel
    {
        /// <summary>
        /// Index 0 is the default announcement choice; WarmupAnnounceInt maps indices 1 and 2 to 30
        /// and 60 seconds.
        /// </summary>
        public List<string> TimeAnnounceOptions { get; } = new List<string>(Constants.ANNOUNCEOPTIONS);

        private bool cancelButtonVisible;
        private Workout newGroup;
        private string newWorkoutName;
        private bool hasWarmupTime;
        /// <summary>
        /// The warmup is kept as separate digits: hours, tens of minutes, minutes, tens of seconds
        /// and seconds; the defaults give 0:01:00, one minute.
        /// </summary>
        private int warmupHour = 0;
        private int warmupMin1 = 0;
        private int warmupMin2 = 1;
        private int warmupSec1 = 0;
        private int warmupSec2 = 0;
        private string warmupAnnounce = Constants.ANNOUNCEOPTIONS[0];
        private List<int> workoutSetCounts;
        /// <summary>
        /// Starts at 1, matching EstimateNumOfSets, so the differences applied by the setter keep
        /// the two in step.
        /// </summary>
        private int numOfWorkoutSets = 1;
        private int numOfExercises;
        private string warmupNoteString;
        private ObservableCollection<ExerciseViewModel> exercises = new ObservableCollection<ExerciseViewModel>();
        private ExerciseTrainingOrder exerciseOrder;
        private bool autoMoveNextWarmup = true;

        public SecondSetupViewModel()
        {
            // The initial Workout mirrors the one-minute default (WarmupMin2 1, TotalWarmupSec
            // 60). EstimateWarmupSec starts at 0 with hasWarmupTime false, so this minute counts
            // only once HasWarmupTime is switched on.
            newGroup = new Workout { WarmupMin2 = warmupMin2, TotalWarmupSec = warmupMin2 * 60 };

            // Fill workout sets
            WorkoutSetCounts = new List<int>();
            // Picker choices for the number of sets, 1 through 30.
            for (int i = 1; i <= 30; i++)
            {
                WorkoutSetCounts.Add(i);
            }
        }

        public WorkoutSetupPageOrigin Origin { get; set; }

        /// <summary>
        /// Changed only by differences from the NumOfWorkoutSets setter and AddEstTotalWorkoutSec.
        /// </summary>
        public int EstimateNumOfSets { get; set; } = 1;

        public bool CancelButtonVisible
        {
            get { return cancelButtonVisible; }
            set {
                if (cancelButtonVisible != value)
                {
                    cancelButtonVisible = value;
                    OnPropertyChanged(nameof(CancelButtonVisible));
                }
            }
        }

        public Workout NewGroup
        {
            get { return newGroup; }
            set {
                newGroup = value;
                OnPropertyChanged(nameof(NewGroup));
            }
        }

        public ObservableCollection<ExerciseViewModel> Exercises
        {
            get { return exercises; }
            set {
                exercises = value;
                OnPropertyChanged(nameof(Exercises));
            }
        }

        public void ResetIsDirty()
        {
            this.IsDirty = false;
        }

        /// <summary>
        /// hour is parsed as an integer; min and sec must each have at least two characters, and
        /// each character is turned into a number by subtracting '0'. Example: "0", "12", "30"
        /// gives 0×3600 + 1×600 + 2×60 + 3×10 + 0 = 750 seconds.
        /// </summary>
        public void SetWarmupTime(string hour, string min, string sec)
        {
            newGroup.WarmupHour = int.Parse(hour);
            newGroup.WarmupMin1 = min[0] - '0';
            newGroup.WarmupMin2 = min[1] - '0';
            newGroup.WarmupSec1 = sec[0] - '0';
            newGroup.WarmupSec2 = sec[1] - '0';

            newGroup.TotalWarmupSec = newGroup.WarmupHour * 3600 + newGroup.WarmupMin1 * 600 + newGroup.WarmupMin2 * 60
                + newGroup.WarmupSec1 * 10 + newGroup.WarmupSec2;
            // The old digits are captured before the properties overwrite them, so the estimate
            // receives only the difference. Example: going from 0:01:00 to 0:12:30 adds 750 − 60 =
            // 690 seconds.
            var prevWarmupHour = WarmupHour;
            var prevWarmupMin1 = WarmupMin1;
            var prevWarmupMin2 = WarmupMin2;
            var prevWarmupSec1 = WarmupSec1;
            var prevWarmupSec2 = WarmupSec2;

            WarmupHour = newGroup.WarmupHour;
            WarmupMin1 = newGroup.WarmupMin1;
            WarmupMin2 = newGroup.WarmupMin2;
            WarmupSec1 = newGroup.WarmupSec1;
            WarmupSec2 = newGroup.WarmupSec2;
            // The set-count and per-set deltas are 0; only the warmup part of the estimate moves.
            AddEstTotalWorkoutSec(
                (WarmupHour - prevWarmupHour) * 3600 + (WarmupMin1 - prevWarmupMin1) * 600 + (WarmupMin2 - prevWarmupMin2) * 60 + (WarmupSec1 - prevWarmupSec1) * 10 + (WarmupSec2 - prevWarmupSec2),
                0, 0);
            IsDirty = true;
        }

        public async Task Commit()
        {
            NewGroup.GroupName = NewWorkoutName;
            NewGroup.Exercises = new List<Exercise>();
            NewGroup.HasWarmupTime = HasWarmupTime;
            NewGroup.WarmupNote = GetOriginalWarmupNoteString();
            NewGroup.AutoMoveNext = AutoMoveNextWarmup;
            NewGroup.WarmupAnnouncement = WarmupAnnounceInt;
            NewGroup.NumOfWorkoutSets = NumOfWorkoutSets;
            NewGroup.ExerciseOrder = ExerciseOrder;
            NewGroup.Exercises = new List<Exercise>();
            // "N" format gives 32 hex digits with no hyphens.
            NewGroup.GlobalId = Guid.NewGuid().ToString("N");
            NewGroup.ColorCode = Constants.DefaultColorCodes[random.Next(Constants.DefaultColorCodes.Length)];
            NewGroup.LastModifiedUTC = DateTime.UtcNow.Ticks;
            // The same formula as EstimateTotalWorkoutDurationDisplay, so the saved estimate
            // matches what the screen showed.
            NewGroup.EstimateTotalWorkoutSec = EstimateWarmupSec + EstimateNumOfSets * EstimateExerciseSec;

            // Each exercise is converted and stamped with the new workout's GlobalId before the
            // insert, linking it to its parent.
            foreach (var exerciseModel in exercises)
            {
                var exercise = exerciseModel.ToExercise();
                exercise.WorkoutGlobalId = NewGroup.GlobalId;
                NewGroup.Exercises.Add(exercise);
            }
            await workoutRepo.InsertGroup(NewGroup);


            // GroupId is read only after InsertGroup has completed.
            Settings settings = settingsRepo.Get();
            settings.CurrentGroupId = NewGroup.GroupId;
            await settingsRepo.SaveSettingsAsync();

            clockService.SetCurrentWorkout(NewGroup,null, null);
            // Only the Migration_1 origin stamps the current database version, which costs a
            // second save.
            if (Origin == WorkoutSetupPageOrigin.Migration_1) {
                settings.DatabaseVersion = Constants.CURRENT_DATABASE_VERSION;
                await settingsRepo.SaveSettingsAsync();
            }
        }

        /// <summary>
        /// The first exercise cannot move up and the last cannot move down; a single exercise gets
        /// both false. Call this after the list is reordered or resized.
        /// </summary>
        public void ReloadExerciseButtonStates()
        {
            var i = 0;
            foreach (var exerciseVM in Exercises)
            {
                if (i == 0) exerciseVM.CanUp = false;
                else exerciseVM.CanUp = true;
                if (i == Exercises.Count - 1) exerciseVM.CanDown = false;
                else exerciseVM.CanDown = true;
                i++;
            }
        }

        /// <summary>
        /// A plain auto-property with no change notification.
        /// </summary>
        public bool IsDirty { get; set; }

        public string NewWorkoutName
        {
            get { return newWorkoutName; }
            set {
                if (newWorkoutName != value)
                {
                    // Text longer than ENTRY_MAX_LENGTH is cut to that length, and the cut value
                    // is stored and announced, so a bound entry shows the shortened text.
                    if (value != null && value.Length > Constants.ENTRY_MAX_LENGTH) value = value.Substring(0, Constants.ENTRY_MAX_LENGTH);
                    newWorkoutName = value;
                    OnPropertyChanged(nameof(NewWorkoutName));
                    IsDirty = true;
                }
            }
        }

        public bool HasWarmupTime
        {
            get
            {
                return hasWarmupTime;
            }
            set
            {
                // Toggling adds or removes the current warmup seconds from the estimate. Example:
                // with 0:01:00, turning it on adds 60 and turning it off subtracts 60.
                if (hasWarmupTime != value)
                {
                    hasWarmupTime = value;
                    OnPropertyChanged(nameof(HasWarmupTime));
                    OnPropertyChanged(nameof(WarmupDisplay));
                    IsDirty = true;
                    if (hasWarmupTime) AddEstTotalWorkoutSec(warmupHour * 3600 + warmupMin1 * 600 + warmupMin2 * 60
                                                             + warmupSec1 * 10 + warmupSec2, 0, 0);
                    else AddEstTotalWorkoutSec(-1* (warmupHour * 3600 + warmupMin1 * 600 + warmupMin2 * 60
                                                    + warmupSec1 * 10 + warmupSec2), 0, 0);
                }
            }
        }

        

        /// <summary>
        /// The digit setters only refresh WarmupDisplay; they neither set IsDirty nor change the
        /// estimate, which SetWarmupTime does itself.
        /// </summary>
        public int WarmupHour
        {
            get { return warmupHour; }
            set {
                if (warmupHour != value)
                {
                    warmupHour = value;
                    OnPropertyChanged(nameof(WarmupDisplay));
                }
            }
        }

        public int WarmupMin1
        {
            get { return warmupMin1; }
            set {
                if (warmupMin1 != value)
                {
                    warmupMin1 = value;
                    OnPropertyChanged(nameof(WarmupDisplay));
                }
            }
        }

        public int WarmupMin2
        {
            get { return warmupMin2; }
            set {
                if (warmupMin2 != value)
                {
                    warmupMin2 = value;
                    OnPropertyChanged(nameof(WarmupDisplay));
                }
            }
        }

        public int WarmupSec1
        {
            get { return warmupSec1; }
            set {
                if (warmupSec1 != value)
                {
                    warmupSec1 = value;
                    OnPropertyChanged(nameof(WarmupDisplay));
                }
            }
        }

        public int WarmupSec2
        {
            get { return warmupSec2; }
            set {
                if (warmupSec2 != value)
                {
                    warmupSec2 = value;
                    OnPropertyChanged(nameof(WarmupDisplay));
                }
            }
        }

        public string WarmupDisplay
        {
            get {
                // Shows "--:--" whenever the warmup is off, whatever the stored digits are.
                if (!hasWarmupTime) { return "--:--"; }
                return DateTimeUtil.ShortenDurationDisplay(warmupHour, warmupMin1, warmupMin2, warmupSec1, warmupSec2);
            }
        }

        public string WarmupAnnounce
        {
            get { return warmupAnnounce; }
            set {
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
                // Any value other than options 1 and 2, the default included, yields 0.
                if (warmupAnnounce == Constants.ANNOUNCEOPTIONS[1]) return 30;
                if (warmupAnnounce == Constants.ANNOUNCEOPTIONS[2]) return 60;
                return 0;
            }
        }

        public int NumOfWorkoutSets
        {
            get { return numOfWorkoutSets; }
            set {
                if (numOfWorkoutSets != value)
                {
                    // The estimate gets the difference; example: going from 3 to 5 sets adds 2 to
                    // EstimateNumOfSets.
                    var prevNumOfWkSets = numOfWorkoutSets;
                    numOfWorkoutSets = value;
                    OnPropertyChanged(nameof(NumOfWorkoutSets));
                    IsDirty = true;
                    AddEstTotalWorkoutSec(0, numOfWorkoutSets - prevNumOfWkSets, 0);
                }
            }
        }

        public List<int> WorkoutSetCounts
        {
            get { return workoutSetCounts; }
            set {
                workoutSetCounts = value;
                OnPropertyChanged(nameof(WorkoutSetCounts));
            }
        }

        public int NumOfExercises
        {
            get { return numOfExercises; }
            set {
                if (numOfExercises != value)
                {
                    numOfExercises = value;
                    OnPropertyChanged(nameof(NumOfExercises));
                }
            }
        }

        public string WarmupNoteString
        {
            get {
                // Blank or whitespace notes show AppResources.Empty instead;
                // GetOriginalWarmupNoteString returns the raw value, which Commit saves, so the
                // placeholder is never stored.
                if (!string.IsNullOrWhiteSpace(warmupNoteString)) return warmupNoteString;
                return AppResources.Empty;
            }
            set {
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

        public ExerciseTrainingOrder ExerciseOrder
        {
            get { return exerciseOrder; }
            set {
                // Also notifies the two derived description strings, which are computed from
                // exerciseOrder.
                if (exerciseOrder != value)
                {
                    exerciseOrder = value;
                    OnPropertyChanged(nameof(ExerciseOrder));
                    OnPropertyChanged(nameof(ExerciseOrderString));
                    OnPropertyChanged(nameof(ExerciseOrderExplainString));
                    IsDirty = true;
                }
            }
        }

        public bool AutoMoveNextWarmup
        {
            get => autoMoveNextWarmup;
            set {
                if (autoMoveNextWarmup != value)
                {
                    autoMoveNextWarmup = value;
                    IsDirty = true;
                    OnPropertyChanged(nameof(AutoMoveNextWarmup));
                }
            }
        }

        public string ExerciseOrderString
        {
            get => ExerciseOrderExtension.GetDescription(exerciseOrder);
        }

        public string ExerciseOrderExplainString
        {
            get => ExerciseOrderExtension.GetExplanation(exerciseOrder);
        }


        public int EstimateWarmupSec { get; set; }

        public int EstimateExerciseSec { get; set; }



        public string EstimateTotalWorkoutDurationDisplay
        {
            get
            {
                // Example: 60 warmup seconds, 3 sets and 120 seconds per set give 60 + 3 × 120 =
                // 420 seconds.
                var totalEstSec = EstimateWarmupSec + EstimateNumOfSets * EstimateExerciseSec;
                return DateTimeUtil.TotalSecToShortenString(totalEstSec);
            }
        }

        /// <summary>
        /// Deltas may be negative and nothing clamps the counters; every call refreshes the total
        /// display.
        /// </summary>
        public void AddEstTotalWorkoutSec(int addWarmupSec, int addNumOfSets, int addExerciseSec)
        {
            EstimateWarmupSec += addWarmupSec;
            EstimateNumOfSets += addNumOfSets;
            EstimateExerciseSec += addExerciseSec;
            OnPropertyChanged(nameof(EstimateTotalWorkoutDurationDisplay));
        }

        /// <summary>
        /// Unlike the WarmupNoteString setter, this path also marks the form dirty.
        /// </summary>
        internal void SetWarmupNote(string newNote)
        {
            WarmupNoteString = newNote;
            IsDirty = true;
        }

        public static string GenerateWorkoutName()
        {
            // The invariant culture's "d" pattern renders the date as MM/dd/yyyy.
            return AppResources.Workout + " " + DateTime.Now.ToString("d", System.Globalization.CultureInfo.InvariantCulture);
        }

    }
}
