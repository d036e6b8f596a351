/*
 * Supplies the data for a two-column minutes and seconds picker and a row of six quick-pick
 * duration strings. The constructor builds the item list for each column once and exposes both
 * lists through Durations, with headers to match in ColumnHeaders. The view writes the picked pair
 * into SelectedDuration, and IsValidTime checks it. ConstructSuggestedDurationTexts fills six
 * suggestion slots from a static list that every instance shares. AddSuggestedTime appends to that
 * list, which exists only after ConstructSuggestedDurationTexts has run once, so that call must
 * come first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using FenbeVel.FitMate.Forms.Resources;

namespace FenbeVel.FitMate.Forms.ViewModels {
    public class TimePickerViewModel: ABaseViewModel {
        public TimePickerViewModel() {
            // Header order matches the column order added to Durations below: minutes at index 0,
            // seconds at index 1.
            this.ColumnHeaders = new ObservableCollection<string> ();
            this.ColumnHeaders.Add (AppResources.Min);
            this.ColumnHeaders.Add (AppResources.Sec);

            this.sixtySet = new ObservableCollection<Object>();
            this.sixtySetFive = new ObservableCollection<Object>();

            // The seconds column steps by five: "00" and "05" here, then each multiple of five
            // from 10 in the loop below, giving 12 entries from "00" to "55".
            this.sixtySetFive.Add ("00");
            this.sixtySetFive.Add ("05");
            // Minutes are zero-padded so that "00" to "09" have the same width as 10 to 59, for 60
            // entries in all.
            for (int i = 0; i < 10; i++) {
                this.sixtySet.Add("0" + i.ToString());
            }
            
            for (int i = 10; i < 60; i++) {
                this.sixtySet.Add(i.ToString ());
                if (i % 5 == 0) {
                    this.sixtySetFive.Add (i.ToString ());
                }
            }

            // Each element of Durations is itself a collection, one per picker column.
            this.Durations = new ObservableCollection<Object> ();         
            this.Durations.Add(this.sixtySet);
            this.Durations.Add(this.sixtySetFive);
        }

        /// <summary>
        /// The six SuggestedTime properties read and write fixed slots of suggestedDurationTexts
        /// and notify only when the text actually changes.
        /// </summary>
        public string SuggestedTime1 {
            get => this.suggestedDurationTexts [0];
            set {
                if (this.suggestedDurationTexts [0] != value) {
                    this.suggestedDurationTexts [0] = value;
                    OnPropertyChanged ("SuggestedTime1");
                }
            }
        }
        public string SuggestedTime2 {
            get => this.suggestedDurationTexts [1];
            set {
                if (this.suggestedDurationTexts [1] != value) {
                    this.suggestedDurationTexts [1] = value;
                    OnPropertyChanged ("SuggestedTime2");
                }
            }
        }
        public string SuggestedTime3 {
            get => this.suggestedDurationTexts [2];
            set {
                if (this.suggestedDurationTexts [2] != value) {
                    this.suggestedDurationTexts [2] = value;
                    OnPropertyChanged ("SuggestedTime3");
                }
            }
        }
        public string SuggestedTime4 {
            get => this.suggestedDurationTexts [3];
            set {
                if (this.suggestedDurationTexts [3] != value) {
                    this.suggestedDurationTexts [3] = value;
                    OnPropertyChanged ("SuggestedTime4");
                }
            }
        }
        public string SuggestedTime5 {
            get => this.suggestedDurationTexts [4];
            set {
                if (this.suggestedDurationTexts [4] != value) {
                    this.suggestedDurationTexts [4] = value;
                    OnPropertyChanged ("SuggestedTime5");
                }
            }
        }
        public string SuggestedTime6 {
            get => this.suggestedDurationTexts [5];
            set {
                if (this.suggestedDurationTexts [5] != value) {
                    this.suggestedDurationTexts [5] = value;
                    OnPropertyChanged ("SuggestedTime6");
                }
            }
        }

        public ObservableCollection<string> ColumnHeaders {
            get { return this.columnHeaders; }
            set {
                this.columnHeaders = value;
                OnPropertyChanged ("ColumnHeaders");
            }
        }

        private ObservableCollection<string> columnHeaders;

        public ObservableCollection<Object> Durations {
            get { return this.durations; }
            set {
                this.durations = value;
                OnPropertyChanged ("Durations");
            }
        }

        private ObservableCollection<Object> durations;

        private ObservableCollection<Object> tenSet { get; set; }
        private ObservableCollection<Object> sixtySet { get; set; }
        private ObservableCollection<Object> sixtySetFive { get; set; }

        /// <summary>
        /// Setting the selection also announces IsValidTime, because that property is computed from
        /// this collection and has no setter.
        /// </summary>
        public ObservableCollection<Object> SelectedDuration {
            get { return this.selectedDuration; }
            set {
                this.selectedDuration = value;
                OnPropertyChanged ("SelectedDuration");
                OnPropertyChanged ("IsValidTime");
            }
        }

        private ObservableCollection<Object> selectedDuration;

        /// <summary>
        /// There must be exactly two entries, and at least one must differ from "00". For example,
        /// "00","05" gives true, "00","00" gives false, and a null or one-item selection gives
        /// false.
        /// </summary>
        public bool IsValidTime {
            get {
                if (this.SelectedDuration == null || this.SelectedDuration.Count != 2) {
                    return false;
                }
                return (this.SelectedDuration[0].ToString () != "00")
					|| (this.SelectedDuration[1].ToString () != "00");
            }
        }

        public void ConstructSuggestedDurationTexts (string currentValue)
        {
            // The default list is built lazily, and only once for all instances, because the field
            // is static.
            if (TimePickerViewModel.suggestedDurations == null) {
                TimePickerViewModel.suggestedDurations = new List<string>();
                TimePickerViewModel.suggestedDurations.Add ("06:00");
                TimePickerViewModel.suggestedDurations.Add ("05:00");
                TimePickerViewModel.suggestedDurations.Add ("04:00");
                TimePickerViewModel.suggestedDurations.Add ("03:30");
                TimePickerViewModel.suggestedDurations.Add ("03:00");
                TimePickerViewModel.suggestedDurations.Add ("02:30");
                TimePickerViewModel.suggestedDurations.Add ("02:00");
                TimePickerViewModel.suggestedDurations.Add ("01:30");
                TimePickerViewModel.suggestedDurations.Add ("01:00");
                TimePickerViewModel.suggestedDurations.Add ("00:30");
            }

            // Seeding the set with currentValue keeps it out of the suggestions. The set also
            // drops duplicates added through AddSuggestedTime.
            var distinctValueSet = new HashSet<string> ();
            distinctValueSet.Add (currentValue);
            var i = 0;
            // Walking from the end puts later-added values first. With the ten defaults and
            // currentValue "01:00", the walk yields "00:30", "01:30", "02:00", "02:30", "03:00"
            // and "03:30". If fewer than six distinct candidates exist, the leftover slots keep
            // what they held before.
            for (var j = TimePickerViewModel.suggestedDurations.Count - 1; j >= 0; j--) {
                if (!distinctValueSet.Contains (TimePickerViewModel.suggestedDurations [j])) {
                    this.suggestedDurationTexts [i] = TimePickerViewModel.suggestedDurations [j];
                    distinctValueSet.Add (TimePickerViewModel.suggestedDurations [j]);
                    // Breaking as soon as the last slot is filled keeps i inside the six-element
                    // array.
                    if (i >= this.suggestedDurationTexts.Length - 1) {
                        break;
                    }
                    i++;
                }
            }

            // The slots were written straight into the array, bypassing the setters, so every
            // property is announced here.
            OnPropertyChanged ("SuggestedTime1");
            OnPropertyChanged ("SuggestedTime2");
            OnPropertyChanged ("SuggestedTime3");
            OnPropertyChanged ("SuggestedTime4");
            OnPropertyChanged ("SuggestedTime5");
            OnPropertyChanged ("SuggestedTime6");
        }

        /// <summary>
        /// Null, empty and whitespace-only text is ignored. An appended value is picked first by
        /// the next build, because that walk starts at the end. Duplicates stay in the list and are
        /// filtered only when the suggestions are built.
        /// </summary>
        public void AddSuggestedTime (string newValue)
        {
            if (String.IsNullOrWhiteSpace (newValue)) {
                return;
            }
            suggestedDurations.Add (newValue);
        }

        /// <summary>
        /// Shared by every instance, so a value added through one view model appears in the
        /// suggestions of all of them.
        /// </summary>
        private static System.Collections.Generic.List<string> suggestedDurations;

        /// <summary>
        /// Backing store for SuggestedTime1 to SuggestedTime6. The slots hold null until
        /// ConstructSuggestedDurationTexts fills them.
        /// </summary>
        private string[] suggestedDurationTexts = new string[6];
    }
}
