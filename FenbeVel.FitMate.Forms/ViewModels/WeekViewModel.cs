/*
 * Holds the bindable display state of one calendar week row: seven day slots, each with a label
 * string, an IsMonth color and a day color, plus a selection flag, a start date and a calendar
 * index. Callers fill the slots by zero-based position through SetDay, SetIsMonth and SetDayColor.
 * These methods forward to the numbered properties, so every change goes through that property's
 * notification. Day labels and IsSelected notify only when the value actually changes, while the
 * color properties notify on every assignment, even when the value is the same.
 */
using System;
using Xamarin.Forms;

namespace FenbeVel.FitMate.Forms.ViewModels {
    public class WeekViewModel: ABaseBaseViewModel {
		/// <summary>
		/// StartWeekDateLocal and CalendarIndex are plain auto-properties, so changing them raises
		/// no property-change notification and bound views do not refresh from them.
		/// </summary>
		public DateTime StartWeekDateLocal { get; set; }
        public int CalendarIndex { get; set; }

        /// <summary>
        /// Day1 through Day7 compare with the stored string and skip both the write and the
        /// notification when nothing changed, so repeated refreshes with the same label stay quiet.
        /// </summary>
        public string Day1 {
            get { return this.day1; }
            set {
                if (this.day1 != value) {
                    this.day1 = value;
                    OnPropertyChanged ("Day1");
                }
            }
        }
        /// <summary>
        /// IsMonth1 through IsMonth7 carry a Color, despite the Boolean-style name, and raise a
        /// notification on each set without comparing to the current value.
        /// </summary>
        public Color IsMonth1 {
            get { return this.isMonth1; }
            set {
                this.isMonth1 = value;
                OnPropertyChanged ("IsMonth1");
            }
        }
        /// <summary>
        /// DayColor1 through DayColor7 follow the same always-notify pattern as the IsMonth
        /// properties.
        /// </summary>
        public Color DayColor1 {
            get { return this.dayColor1; }
            set {
                this.dayColor1 = value;
                OnPropertyChanged ("DayColor1");
            }
        }

        public string Day2 {
            get { return this.day2; }
            set {
                if (this.day2 != value) {
                    this.day2 = value;
                    OnPropertyChanged ("Day2");
                }
            }
        }
        public Color IsMonth2 {
            get { return this.isMonth2; }
            set {
                this.isMonth2 = value;
                OnPropertyChanged ("IsMonth2");
            }
        }
        public Color DayColor2 {
            get { return this.dayColor2; }
            set {
                this.dayColor2 = value;
                OnPropertyChanged ("DayColor2");
            }
        }

        public string Day3 {
            get { return this.day3; }
            set {
                if (this.day3 != value) {
                    this.day3 = value;
                    OnPropertyChanged ("Day3");
                }
            }
        }
        public Color IsMonth3 {
            get { return this.isMonth3; }
            set {
                this.isMonth3 = value;
                OnPropertyChanged ("IsMonth3");
            }
        }
        public Color DayColor3 {
            get { return this.dayColor3; }
            set {
                this.dayColor3 = value;
                OnPropertyChanged ("DayColor3");
            }
        }

        public string Day4 {
            get { return this.day4; }
            set {
                if (this.day4 != value) {
                    this.day4 = value;
                    OnPropertyChanged ("Day4");
                }
            }
        }
        public Color IsMonth4 {
            get { return this.isMonth4; }
            set {
                this.isMonth4 = value;
                OnPropertyChanged ("IsMonth4");
            }
        }
        public Color DayColor4 {
            get { return this.dayColor4; }
            set {
                this.dayColor4 = value;
                OnPropertyChanged ("DayColor4");
            }
        }

        public string Day5 {
            get { return this.day5; }
            set {
                if (this.day5 != value) {
                    this.day5 = value;
                    OnPropertyChanged ("Day5");
                }
            }
        }
        public Color IsMonth5 {
            get { return this.isMonth5; }
            set {
                this.isMonth5 = value;
                OnPropertyChanged ("IsMonth5");
            }
        }
        public Color DayColor5 {
            get { return this.dayColor5; }
            set {
                this.dayColor5 = value;
                OnPropertyChanged ("DayColor5");
            }
        }

        public string Day6 {
            get { return this.day6; }
            set {
                if (this.day6 != value) {
                    this.day6 = value;
                    OnPropertyChanged ("Day6");
                }
            }
        }
        public Color IsMonth6 {
            get { return this.isMonth6; }
            set {
                this.isMonth6 = value;
                OnPropertyChanged ("IsMonth6");
            }
        }
        public Color DayColor6 {
            get { return this.dayColor6; }
            set {
                this.dayColor6 = value;
                OnPropertyChanged ("DayColor6");
            }
        }

        public string Day7 {
            get { return this.day7; }
            set {
                if (this.day7 != value) {
                    this.day7 = value;
                    OnPropertyChanged ("Day7");
                }
            }
        }
        public Color IsMonth7 {
            get { return this.isMonth7; }
            set {
                this.isMonth7 = value;
                OnPropertyChanged ("IsMonth7");
            }
        }
        public Color DayColor7 {
            get { return this.dayColor7; }
            set {
                this.dayColor7 = value;
                OnPropertyChanged ("DayColor7");
            }
        }

        /// <summary>
        /// Each slot's backing fields are grouped by day number. The day colors start as
        /// Color.Transparent, while the IsMonth colors keep the default Color value until they are
        /// set.
        /// </summary>
        private string day1;
        private Color isMonth1;
		private Color dayColor1 = Color.Transparent;

        private string day2;
        private Color isMonth2;
		private Color dayColor2 = Color.Transparent;

        private string day3;
        private Color isMonth3;
		private Color dayColor3 = Color.Transparent;

        private string day4;
        private Color isMonth4;
		private Color dayColor4 = Color.Transparent;

        private string day5;
        private Color isMonth5;
		private Color dayColor5 = Color.Transparent;

        private string day6;
        private Color isMonth6;
		private Color dayColor6 = Color.Transparent;

        private string day7;
        private Color isMonth7;
		private Color dayColor7 = Color.Transparent;

		/// <summary>
		/// The selection flag notifies only when its value flips, so setting it to its current
		/// value does nothing.
		/// </summary>
		public bool IsSelected {
			get { return this.isSelected; }
			set {
				if (this.isSelected != value) {
					this.isSelected = value;
					OnPropertyChanged ("IsSelected");
				}
			}
		}

		private bool isSelected;

        /// <summary>
        /// Maps a zero-based position in the week to the numbered properties, which are one-based:
        /// index 1 writes Day2, and so on up to index 6, which writes Day7. For example, SetDay(3,
        /// "18") assigns Day4.
        /// </summary>
        public void SetDay(int index, string value){
            switch (index) {
                case 1:
                    this.Day2 = value;
                    break;
                case 2:
                    this.Day3 = value;
                    break;
                case 3:
                    this.Day4 = value;
                    break;
                case 4:
                    this.Day5 = value;
                    break;
                case 5:
                    this.Day6 = value;
                    break;
                case 6:
                    this.Day7 = value;
                    break;
                // Index 0 lands here, but so does any index outside 1 to 6, such as -1 or 7. Such
                // a value silently overwrites Day1 instead of failing.
                default:
                    this.Day1 = value;
                    break;
            }
        }

        /// <summary>
        /// Uses the same position mapping as SetDay: index 1 to 6 sets IsMonth2 to IsMonth7, and
        /// every other index sets IsMonth1. Because the color setters always notify, each call
        /// raises a change event even when the color is unchanged.
        /// </summary>
        public void SetIsMonth(int index, Color value){
            switch (index) {
                case 1:
                    this.IsMonth2 = value;
                    break;
                case 2:
                    this.IsMonth3 = value;
                    break;
                case 3:
                    this.IsMonth4 = value;
                    break;
                case 4:
                    this.IsMonth5 = value;
                    break;
                case 5:
                    this.IsMonth6 = value;
                    break;
                case 6:
                    this.IsMonth7 = value;
                    break;
                // Catches index 0 and every out-of-range index, so a bad index overwrites the
                // first slot's IsMonth color.
                default:
                    this.IsMonth1 = value;
                    break;
            }
        }

        /// <summary>
        /// Uses the same position mapping as SetDay and SetIsMonth: index 1 to 6 sets DayColor2 to
        /// DayColor7. For example, SetDayColor(6, c) assigns DayColor7.
        /// </summary>
        public void SetDayColor(int index, Color value){
            switch (index) {
                case 1:
                    this.DayColor2 = value;
                    break;
                case 2:
                    this.DayColor3 = value;
                    break;
                case 3:
                    this.DayColor4 = value;
                    break;
                case 4:
                    this.DayColor5 = value;
                    break;
                case 5:
                    this.DayColor6 = value;
                    break;
                case 6:
                    this.DayColor7 = value;
                    break;
                // Index 0 and any index outside 1 to 6 fall through to the first slot's day color.
                default:
                    this.DayColor1 = value;
                    break;
            }
        }
	}
}
