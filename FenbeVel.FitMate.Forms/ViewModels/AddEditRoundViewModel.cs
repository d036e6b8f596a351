/*
 * Initialize copies an ExerciseViewModel into the string and index properties the page binds to.
 * It turns stored announcement seconds into picker indices by dividing by 30, and quantity steps
 * by dividing by 5. Every setter goes through Set, which raises PropertyChanged for the property
 * and for any derived string it feeds. Name suggestions come from the InMemoryHistories store: the
 * constructor fills it from all saved workouts' exercise names when it is empty, and
 * CalculateSuggestion filters it against the typed name. Switching DisplayMode to Main, directly
 * or by picking a suggestion, sends ROUND_NAME_UNFOCUSED through MessagingCenter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using FenbeVel.FitMate.Forms.Models;
using FenbeVel.FitMate.Forms.Resources;
using FenbeVel.FitMate.Forms.Utils;
using Xamarin.Forms;

namespace FenbeVel.FitMate.Forms.ViewModels
{
    // one exercise of a workout being added or edited: its name (with names used before as suggestions), set and rest
    // times, quantity goal, announcements, auto-next and note
    public class AddEditRoundViewModel : ABaseViewModel
    {
        private AddEditRoundDisplayMode displayMode;
        private string newRoundName = string.Empty;
        /// <summary>
        /// A new exercise starts with a set of 0:00:30 and a rest of 0:00:10.
        /// </summary>
        private string setHour = "0";
        private string setMin = "00";
        private string setSec = "30";
        private string restHour = "0";
        private string restMin = "00";
        private string restSec = "10";
        private bool noRest;
        private bool hasQuantityGoal;
        private double quantityGoal;
        private QuantityBaseUnit quantityUnit;
        private bool autoMoveNextSet = true;
        private bool autoMoveNextRest = true;
        /// <summary>
        /// Holds the display text of the chosen option, not an index.
        /// </summary>
        private string setAnnounce = AppResources.None;
        private string noteString;
        /// <summary>
        /// An index into QuantityStepOptions, where index n stands for n * 5.
        /// </summary>
        private int quantityStepIndex;
        /// <summary>
        /// An index into RestAnnounceOptions, set by Initialize as the rest announcement seconds
        /// divided by 30.
        /// </summary>
        private int restAnnounceIndex;

        public AddEditRoundViewModel()
        {
            // The load runs only when the store is empty. Because LoadExerciseNames is async void,
            // the constructor returns before the names arrive, and suggestions stay empty until
            // then. InMemoryHistories is reached statically, so later instances see the filled
            // store.
            if (InMemoryHistories.Size == 0)
            {
                LoadExerciseNames();
            }
        }

        /// <summary>
        /// The same options as the rest list, with EndOfEachStep added as the last entry.
        /// </summary>
        public List<string> SetAnnounceOptions { get; } = new List<string>(Constants.ANNOUNCEOPTIONS.Append(AppResources.EndOfEachStep));
        public List<string> RestAnnounceOptions { get; } = new List<string>(Constants.ANNOUNCEOPTIONS);
        /// <summary>
        /// Twenty-one entries, "0", "5" and so on up to "100".
        /// </summary>
        public List<string> QuantityStepOptions { get; } = Enumerable.Range(0, 21).Select(i => (i * 5).ToString()).ToList();
        /// <summary>
        /// QuantityUnitIndex casts a picker index straight to QuantityBaseUnit, so this list's
        /// order must match the enum's numeric values.
        /// </summary>
        public List<string> QuantityUnits { get; } = Constants.QUANTITYBASE_DESCRIPTION.Values.ToList();
        public ObservableCollection<ExerciseNameViewModel> Suggestions { get; } = new ObservableCollection<ExerciseNameViewModel>();

        public void Initialize(ExerciseViewModel exercise)
        {
            NewRoundName = exercise.RoundName;
            SetHour = exercise.SetHr;
            SetSetTime(exercise.SetMin, exercise.SetSec);
            RestHour = exercise.RestHr;
            RestMin = exercise.RestMin;
            RestSec = exercise.RestSec;
            NoRest = exercise.NoRest;
            HasQuantityGoal = exercise.HasQuantityGoal;
            QuantityGoal = exercise.QuantityGoal;
            QuantityUnit = exercise.Unit;
            AutoMoveNextSet = exercise.AutoMoveNextSet;
            AutoMoveNextRest = exercise.AutoMoveNextRest;
            // Integer division, so a goal of 25 gives index 5, and 27 also gives 5.
            QuantityStepIndex = exercise.QuantityStepGoal / 5;
            // A rest announcement of 60 seconds selects index 2, and values between multiples of
            // 30 round down.
            RestAnnounceIndex = exercise.RestAnnouncement / 30;
            // QuantityStep maps to the EndOfEachStep text. Time maps to the option at
            // SetAnnouncement / 30, so 90 seconds gives index 3. Any other type falls back to
            // None.
            switch (exercise.SetAnnouncementType)
            {
                case ExerciseSetAnnouncementType.QuantityStep:
                    SetAnnounce = AppResources.EndOfEachStep;
                    break;
                case ExerciseSetAnnouncementType.Time:
                    SetAnnounce = Constants.ANNOUNCEOPTIONS[exercise.SetAnnouncement / 30];
                    break;
                default:
                    SetAnnounce = AppResources.None;
                    break;
            }
            NoteString = exercise.Note;
        }

        public AddEditRoundDisplayMode DisplayMode
        {
            get => displayMode;
            set
            {
                if (displayMode != value)
                {
                    displayMode = value;
                    OnPropertyChanged(nameof(DisplayMode));
                    // The two mode flags are derived from displayMode, so they are raised along
                    // with it.
                    OnPropertyChanged(nameof(IsMainMode));
                    OnPropertyChanged(nameof(IsNameEditMode));
                    // The message goes out only on a change to Main, so setting Main again while
                    // already in Main sends nothing.
                    if (value == AddEditRoundDisplayMode.Main)
                    {
                        MessagingCenter.Send(this, FormsConstants.ROUND_NAME_UNFOCUSED);
                    }
                }
            }
        }

        public bool IsMainMode => displayMode == AddEditRoundDisplayMode.Main;
        public bool IsNameEditMode => displayMode == AddEditRoundDisplayMode.NameEdit;

        public string NewRoundName
        {
            get => newRoundName;
            set => Set(ref newRoundName, value, nameof(NewRoundName));
        }

        // a suggestion picked: its name is taken and the name edit left, as completing it does
        public ExerciseNameViewModel SelectedSuggestion
        {
            // Always returns null; only the setter does anything.
            get => null;
            set
            {
                // A null value is ignored and the name is left as it is.
                if (value == null) return;
                NewRoundName = value.Text;
                DisplayMode = AddEditRoundDisplayMode.Main;
            }
        }

        public string SetHour
        {
            get => setHour;
            // Each time part raises its own change and the one for SetTimeString, and the rest
            // parts do the same for RestTimeString.
            set => Set(ref setHour, value, nameof(SetHour), nameof(SetTimeString));
        }

        public string SetMin
        {
            get => setMin;
            set => Set(ref setMin, value, nameof(SetMin), nameof(SetTimeString));
        }

        public string SetSec
        {
            get => setSec;
            set => Set(ref setSec, value, nameof(SetSec), nameof(SetTimeString));
        }

        public string RestHour
        {
            get => restHour;
            set => Set(ref restHour, value, nameof(RestHour), nameof(RestTimeString));
        }

        public string RestMin
        {
            get => restMin;
            set => Set(ref restMin, value, nameof(RestMin), nameof(RestTimeString));
        }

        public string RestSec
        {
            get => restSec;
            set => Set(ref restSec, value, nameof(RestSec), nameof(RestTimeString));
        }

        /// <summary>
        /// The hour is left out when it is blank or exactly "0": "0", "00", "30" gives "00:30" and
        /// "1", "05", "00" gives "1:05:00". An hour of "00" is not "0", so it is still shown.
        /// </summary>
        public string SetTimeString => string.IsNullOrWhiteSpace(SetHour) || SetHour == "0" ? $"{SetMin}:{SetSec}" : $"{SetHour}:{SetMin}:{SetSec}";
        public string RestTimeString => string.IsNullOrWhiteSpace(RestHour) || RestHour == "0" ? $"{RestMin}:{RestSec}" : $"{RestHour}:{RestMin}:{RestSec}";

        public bool NoRest
        {
            get => noRest;
            set => Set(ref noRest, value, nameof(NoRest));
        }

        public bool HasQuantityGoal
        {
            get => hasQuantityGoal;
            set => Set(ref hasQuantityGoal, value, nameof(HasQuantityGoal));
        }

        public double QuantityGoal
        {
            get => quantityGoal;
            set => Set(ref quantityGoal, value, nameof(QuantityGoal));
        }

        public QuantityBaseUnit QuantityUnit
        {
            get => quantityUnit;
            set => Set(ref quantityUnit, value, nameof(QuantityUnit), nameof(QuantityUnitIndex));
        }

        public int QuantityUnitIndex
        {
            get => (int)quantityUnit;
            // A negative index, such as a picker with nothing selected, maps to Rep. Other values
            // are cast without a range check.
            set => QuantityUnit = value < 0 ? QuantityBaseUnit.Rep : (QuantityBaseUnit)value;
        }

        public int QuantityStepIndex
        {
            get => quantityStepIndex;
            set => Set(ref quantityStepIndex, value, nameof(QuantityStepIndex));
        }

        public int RestAnnounceIndex
        {
            get => restAnnounceIndex;
            set => Set(ref restAnnounceIndex, value, nameof(RestAnnounceIndex));
        }

        public bool AutoMoveNextSet
        {
            get => autoMoveNextSet;
            set => Set(ref autoMoveNextSet, value, nameof(AutoMoveNextSet));
        }

        public bool AutoMoveNextRest
        {
            get => autoMoveNextRest;
            set => Set(ref autoMoveNextRest, value, nameof(AutoMoveNextRest));
        }

        public string SetAnnounce
        {
            get => setAnnounce;
            set => Set(ref setAnnounce, value, nameof(SetAnnounce));
        }

        // what the page shows for the note; the note itself stays as the user wrote it
        public string NoteString
        {
            // A blank or whitespace note shows the AppResources.Empty text.
            get => string.IsNullOrWhiteSpace(noteString) ? AppResources.Empty : noteString;
            set => Set(ref noteString, value, nameof(NoteString));
        }

        /// <summary>
        /// Returns the note as stored, possibly null or whitespace, unlike NoteString.
        /// </summary>
        public string GetOriginalNoteString()
        {
            return noteString;
        }

        public void SetSetTime(string min, string sec)
        {
            SetMin = min;
            SetSec = sec;
        }

        // the names used before that contain what is typed
        public void CalculateSuggestion()
        {
            // The list is rebuilt from the whole store on each call.
            Suggestions.Clear();
            // A null name counts as empty, and an empty string is found in every name, so then
            // every non-empty stored name is suggested.
            var typed = NewRoundName?.Trim() ?? string.Empty;
            for (var i = 0; i < InMemoryHistories.Size; i++)
            {
                var name = InMemoryHistories.Get(i);
                // The match ignores case but the exclusion does not. Typing "push" suggests
                // "Push-up" and "Push", but not "push" itself.
                if (name.Text.IndexOf(typed, StringComparison.OrdinalIgnoreCase) >= 0 && name.Text != typed)
                {
                    Suggestions.Add(name);
                }
            }
        }

        private async void LoadExerciseNames()
        {
            var workouts = await workoutRepo.GetWorkoutsWithExercises();
            // Workouts with a null exercise list are skipped. Distinct uses case-sensitive string
            // equality, so "Squat" and "squat" are both kept.
            var names = workouts.Where(w => w.Exercises != null).SelectMany(w => w.Exercises).Select(e => e.ExerciseName).Distinct().ToList();
            InMemoryHistories.InsertAtEnd(names.Select(n => new ExerciseNameViewModel { Text = n }), names.Count);
        }

        private void Set<T>(ref T field, T value, params string[] propertyNames)
        {
            // Equal values, by the type's default comparer, leave the field alone and raise no
            // notification.
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                foreach (var name in propertyNames)
                {
                    OnPropertyChanged(name);
                }
            }
        }
    }
}
