/*
 * Drives a six-week month calendar of workout history and the list of workouts for one selected
 * week. InitData must run once first to build the six week rows and the 6×7 grid of per-day lists.
 * LoadCalendar then lays out day numbers and colors, may import new histories from the wear
 * service, and fills the grid from the repository in one sorted pass. Selecting a week copies that
 * row's lists into Workouts, which the page shows and which the delete and note methods address by
 * position. The month commands shift CurrentMonthDate and reload the calendar.
 */
using FenbeVel.FitMate.Forms.Models;
using FenbeVel.FitMate.Forms.Services;
using FenbeVel.FitMate.Forms.Utils;
using FenbeVel.FitMate.Forms.Views;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using FenbeVel.BaseFormsLibrary.Utils;
using System.Collections.ObjectModel;

namespace FenbeVel.FitMate.Forms.ViewModels
{
    public class HistoryViewModel : ABaseViewModel
    {
        /// <summary>
        /// First day of the current month at midnight: on the 17th, Day - 1 = 16, so sixteen days
        /// are subtracted.
        /// </summary>
        private static DateTime ThisMonthDate
        {
            get
            {
                var today = DateTime.Today;
                return today.AddDays(-1 * (today.Day - 1));
            }
        }

        public DateTime CurrentMonthDate
        {
            get => currentMonthDate;
            // Only a real change reformats MonthText and raises a change notice for
            // NextMonthEnabled, which is computed from this value.
            set
            {
                if (currentMonthDate != value)
                {
                    currentMonthDate = value;
                    MonthText = currentMonthDate.ToString("MMM yyyy", CultureInfo.InvariantCulture);
                    OnPropertyChanged(nameof(NextMonthEnabled));
                }
            }
        }
        public string MonthText
        {
            get => monthText;
            set
            {
                if (monthText != value)
                {
                    monthText = value;
                    OnPropertyChanged(nameof(MonthText));
                }
            }
        }
        /// <summary>
        /// False once the shown month's first day is the current month's first day or later.
        /// </summary>
        public bool NextMonthEnabled => CurrentMonthDate < ThisMonthDate;

        public ObservableCollection<WeekViewModel> Weeks
        {
            get => weeks;
            set
            {
                weeks = value;
                OnPropertyChanged(nameof(Weeks));
            }
        }
        public WeekViewModel CurrentWeek
        {
            get => currentWeek;
            // Unmarks the old week, remembers the new row index for LoadWorkoutHistoryForCalendar,
            // rebuilds Workouts from that row, then marks the new week selected.
            set
            {
                if (currentWeek != null)
                {
                    currentWeek.IsSelected = false;
                }

                currentWeek = value;
                currentWeekIndex = currentWeek?.CalendarIndex;
                LoadWorkoutHistoryForWeek();
                OnPropertyChanged(nameof(CurrentWeek));

                currentWeek.IsSelected = true;
            }
        }
        public HistoryViewModel()
        {
        }
        public ObservableCollection<WorkoutHistoryViewModel> Workouts
        {
            get => workouts;
            set
            {
                workouts = value;
                OnPropertyChanged(nameof(Workouts));
                OnPropertyChanged(nameof(IsWorkoutHistoryEmpty));
            }
        }
        /// <summary>
        /// Ad unit id chosen by the runtime platform name.
        /// </summary>
        public string AdId => Device.RuntimePlatform == "iOS"
            ? "YOUR_IOS_HISTORY_AD_UNIT_ID"
            : "YOUR_ANDROID_HISTORY_AD_UNIT_ID";
        /// <summary>
        /// Must run before LoadCalendar: it creates the six week rows with indices 0 to 5 and puts
        /// a fresh list in every grid cell, since the cells start out null.
        /// </summary>
        public void InitData()
        {
            Weeks.Clear();
            for (var calendarIndex = 0; calendarIndex < 6; calendarIndex++)
            {
                var week = new WeekViewModel
                {
                    CalendarIndex = calendarIndex,
                };
                Weeks.Add(week);
                for (var dayOfWeek = 0; dayOfWeek < 7; dayOfWeek++)
                {
                    allCalendarWorkouts[calendarIndex, dayOfWeek] = new List<WorkoutHistoryViewModel>();
                }
            }
        }
        /// <summary>
        /// The synchronous part rebuilds grid text and colors; the repository work is queued on the
        /// main thread, so this returns before any workouts are loaded.
        /// </summary>
        public void LoadCalendar(bool checkWatchHistory)
        {
            SelectedWorkout = null;
            Workouts.Clear();

            var firstDayOfMonth = currentMonthDate;
            // With currentMonthDate on the 1st, one month ahead minus a day is the month's last
            // day, e.g. the 30th for a 30-day month.
            var lastDayOfMonth = currentMonthDate.AddMonths(1).AddDays(-1);
            // DayOfWeek counts Sunday as 0, so the grid starts on the Sunday on or before the 1st;
            // a month starting on Wednesday (3) starts the grid three days earlier.
            var startOfCalendar = currentMonthDate.AddDays(-1 * (int)currentMonthDate.DayOfWeek);
            // Six rows of seven days make 42 days, the exclusive end of the loaded range.
            var startOfNextCalendar = startOfCalendar.AddDays(42);

            var calendarIndex = 0;
            foreach (var week in Weeks)
            {
                week.StartWeekDateLocal = startOfCalendar.AddDays(7 * calendarIndex);
                for (var dayOfWeek = 0; dayOfWeek < 7; dayOfWeek++)
                {
                    var startOfDayLocal = startOfCalendar.AddDays(7 * calendarIndex + dayOfWeek);
                    // Because && binds tighter than ||, a day is secondary when it is in row 0, 4
                    // or 5 and outside the month, or when it is after today; rows 1 to 3 need no
                    // range check since they span day 8 - DayOfWeek to day 28 - DayOfWeek, always
                    // inside the month.
                    week.SetDay(dayOfWeek, startOfDayLocal.Day.ToString());
                    // set day text in month color or not
                    if ((calendarIndex < 1 || calendarIndex > 3) &&
                        // startOfDay is in Current month
                        !(startOfDayLocal >= firstDayOfMonth && startOfDayLocal <= lastDayOfMonth) ||
                        // startOfDay is in future
                        startOfDayLocal.Date > DateTime.Today)
                    {
                        week.SetIsMonth(dayOfWeek, FormsConstants.SecondaryText);
                    }
                    else
                    {
                        week.SetIsMonth(dayOfWeek, FormsConstants.PrimaryText);
                    }
                    // Reset for every cell so colors from a previously shown month don't remain;
                    // LoadWorkoutHistoryForCalendar sets them again.
                    week.SetDayColor(dayOfWeek, Color.Transparent);
                }
                calendarIndex++;
            }
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    if(checkWatchHistory)
                    {
                        // load new watch histories
                        var newWatchHistories = DependencyService.Get<IWearService>().CheckNewWorkoutHistories();
                        // Each imported history is inserted before its rounds, and each round is
                        // then given the parent's HistoryId as _HistoryId.
                        if (newWatchHistories.Count > 0)
                        {
                            foreach (var item in newWatchHistories)
                            {
                                await workoutHistoryRepo.InsertWorkoutHistory(item);
                                if (item.Rounds != null)
                                {
                                    foreach (var round in item.Rounds)
                                    {
                                        round._HistoryId = item.HistoryId;
                                        await exerciseHistoryRepo.InsertExerciseHistory(round, false);
                                    }
                                }
                            }
                        }
                    }
                    // The 42-day window is passed in UTC, matching the tick bounds the loader
                    // compares against StartTime.
                    await LoadWorkoutHistoryForCalendar(startOfCalendar.ToUniversalTime(), startOfNextCalendar.ToUniversalTime());
                    // The cutoff passed is seven days before now, in ticks.
                    await workoutHistoryRepo.DeleteOldWorkout(DateTime.UtcNow.AddDays(-7).Ticks);
                }
                catch (Exception ex)
                {
                    LogUtil.LogException("FailLoadCalendar", ex);
                }
                finally
                {
                    // Cleared in finally so IsRefreshing returns to false even when loading
                    // throws.
                    IsRefreshing = false;
                }
            });
        }
        /// <summary>
        /// Returns null for any out-of-range position instead of throwing.
        /// </summary>
        public WorkoutHistoryViewModel GetWorkoutHistoryViewModel(int index)
        {
            if (index < 0 || index >= Workouts.Count)
            {
                return null;
            }
            return Workouts[index];
        }
        /// <summary>
        /// Distributes the ascending histories into grid cells in one pass: each cell's upper bound
        /// is the window start plus (7 × row + day + 1) days, and every workout below it is
        /// consumed. For example row 1, day 2 ends at start + 10 days. Because both the list and
        /// the bounds ascend, each workout lands in a single cell.
        /// </summary>
        private async Task LoadWorkoutHistoryForCalendar(DateTime minStartUTCInclusive, DateTime maxStartUTCExclusive)
        {
            var workouts = await workoutHistoryRepo.GetWorkoutHistoriesOrderByStartTimeAsc(minStartUTCInclusive.Ticks, maxStartUTCExclusive.Ticks);
            var iterator = workouts.GetEnumerator();
            // Positions on the first workout; the while test stops the walk once Current is null.
            iterator.MoveNext();
            try
            {
                int calendarIndex = 0;
                foreach (var week in Weeks)
                {
                    // Restores the remembered row when no week is selected yet.
                    if (CurrentWeek == null && currentWeekIndex.HasValue && currentWeekIndex.Value == calendarIndex)
                    {
                        CurrentWeek = week;
                    }
                    for (int dayOfWeek = 0; dayOfWeek < 7; dayOfWeek++)
                    {
                        allCalendarWorkouts[calendarIndex, dayOfWeek].Clear();
                        var maxEndOfDayLocal = minStartUTCInclusive.AddDays(7 * calendarIndex + dayOfWeek + 1);
                        while (iterator.Current != null && iterator.Current.StartTime < maxEndOfDayLocal.Ticks)
                        {
                            allCalendarWorkouts[calendarIndex, dayOfWeek].Add(new WorkoutHistoryViewModel(iterator.Current));
                            if (!string.IsNullOrWhiteSpace(iterator.Current.ColorCode))
                            {
                                // Later workouts on the same day overwrite the color, so the
                                // last-starting workout with a code decides the day's color.
                                week.SetDayColor(dayOfWeek, Color.FromHex($"#{iterator.Current.ColorCode}"));
                            }
                            iterator.MoveNext();
                        }
                        if (CurrentWeek == null)
                        {
                            // The bound minus one day is this cell's start; in local time it
                            // equals today only for today's cell, whose row becomes the selected
                            // week when none is.
                            if (maxEndOfDayLocal.AddDays(-1).ToLocalTime().Date == DateTime.Today)
                                CurrentWeek = week;
                        }
                    }
                    calendarIndex++;
                }
                if (CurrentWeek != null)
                {
                    // Needed because CurrentWeek may be set mid-loop, before the later days of its
                    // row were refilled.
                    LoadWorkoutHistoryForWeek();
                }
            }
            catch (Exception ex)
            {
                LogUtil.LogException("FailLoadWorkoutHistoryForCalendar", ex);
            }
        }

        /// <summary>
        /// Copies the selected row's day lists, Sunday first, into the existing Workouts
        /// collection.
        /// </summary>
        private void LoadWorkoutHistoryForWeek()
        {
            SelectedWorkout = null;
            Workouts.Clear();
            if (CurrentWeek != null)
            {
                int groupedIndex = 0;
                for (var day = 0; day < allCalendarWorkouts.GetLength(1); day++)
                {
                    foreach (var workoutHistoryViewModel in allCalendarWorkouts[CurrentWeek.CalendarIndex, day])
                    {
                        // The running position prefix keeps keys distinct even when the other
                        // parts repeat.
                        workoutHistoryViewModel.GroupedIndex = $"{groupedIndex}_{workoutHistoryViewModel.HistoryId}_{workoutHistoryViewModel.WorkoutGlobalId}_{workoutHistoryViewModel.WorkoutName}";
                        Workouts.Add(workoutHistoryViewModel);
                        groupedIndex++;
                    }
                }
            }
            // Raised here because Workouts is changed in place, so its notifying setter isn't
            // used.
            OnPropertyChanged(nameof(IsWorkoutHistoryEmpty));
        }

        public WorkoutHistoryViewModel SelectedWorkout
        {
            get => selectedWorkout;
            // Any non-null value pushes a RoundHistoryPage without awaiting it; the loaders assign
            // null, which only clears the selection.
            set
            {
                selectedWorkout = value;
                if (selectedWorkout != null)
                {
                    Application.Current.MainPage.Navigation.PushAsync(new RoundHistoryPage(SelectedWorkout));
                }
                OnPropertyChanged(nameof(SelectedWorkout));
            }
        }
        public bool IsWorkoutHistoryEmpty => Workouts == null || Workouts.Count == 0;
        /// <summary>
        /// Removes the item at index from the shown week and reloads it, then deletes it from the
        /// repository on the main thread; an index past the end does nothing.
        /// </summary>
        public void DeleteWorkoutHistory(int index, int historyId)
        {
            if (index < Workouts.Count)
            {
                // Built before the week list is rebuilt, while Workouts[index] still refers to the
                // item being deleted.
                var shadowWoHistory = new ShadowWorkoutHistory
                {
                    GlobalId = Workouts[index].GlobalId,
                    LastModifiedUTC = DateTime.UtcNow.Ticks,
                };
                // The item sits in one day list of the selected row; Remove on the other days does
                // nothing.
                for (var day = 0; day < allCalendarWorkouts.GetLength(1); day++)
                    allCalendarWorkouts[CurrentWeek.CalendarIndex, day].Remove(Workouts[index]);
                LoadWorkoutHistoryForWeek();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Rounds are read with their parent before DeleteWorkout runs, so their
                    // GlobalIds are still available for the shadow records.
                    var history = await workoutHistoryRepo.GetWorkoutHistoryWithChildren(historyId);
                    if (history != null)
                    {
                        if (history.Rounds?.Count > 0)
                        {
                            await shadowRepo.UpdateExerciseHistories(history.Rounds.Select(exe => new ShadowExerciseHistory
                            {
                                GlobalId = exe.GlobalId,
                                LastModifiedUTC = DateTime.UtcNow.Ticks
                            }));
                        }
                        await workoutHistoryRepo.DeleteWorkout(historyId);
                        await shadowRepo.UpdateWorkoutHistories(new ShadowWorkoutHistory[] { shadowWoHistory });
                    }
                });
            }
        }
        /// <summary>
        /// Results keep the repository's order, newest start time first.
        /// </summary>
        public async Task<List<WorkoutHistoryViewModel>> GetHistories(string workoutGlobalId)
        {
            var result = new List<WorkoutHistoryViewModel>();
            var historyList = await workoutHistoryRepo.GetWorkoutHistoriesFromWorkoutOrderByStartTimeDesc(workoutGlobalId);
            foreach (var workoutHistory in historyList)
            {
                result.Add(new WorkoutHistoryViewModel(workoutHistory));
            }
            return result;
        }
        /// <summary>
        /// Updates the shown item first, then persists the note by HistoryId and GlobalId; an index
        /// past the end is ignored.
        /// </summary>
        public async Task UpdateHistoryWarmupNote(int index, string newNote)
        {
            if (index < Workouts.Count)
            {
                var workout = Workouts[index];
                workout.WarmupNote = newNote;
                await workoutHistoryRepo.UpdateWorkoutHistoryNote(workout.HistoryId, workout.GlobalId, newNote);
            }
        }
        #region PrevMonthCommand
        /// <summary>
        /// Created on first access and cached in the field; the other commands follow the same
        /// pattern.
        /// </summary>
        public ICommand PrevMonthCommand => prevMonthCommand = prevMonthCommand ?? new Command(PrevMonth);
        private void PrevMonth()
        {
            // Setting CurrentMonthDate refreshes MonthText and NextMonthEnabled before the grid is
            // rebuilt; the watch import is skipped.
            CurrentMonthDate = CurrentMonthDate.AddMonths(-1);
            LoadCalendar(false);
        }
        #endregion
        #region NextMonthCommand
        public ICommand NextMonthCommand => nextMonthCommand = nextMonthCommand ?? new Command(NextMonth);
        private void NextMonth()
        {
            CurrentMonthDate = CurrentMonthDate.AddMonths(1);
            LoadCalendar(false);
        }
        #endregion
        #region Refresh
        public ICommand RefreshCommand => refreshCommand = refreshCommand ?? new Command(Refresh);

        public bool IsRefreshing
        {
            get => isRefreshing;
            set
            {
                if (isRefreshing != value)
                {
                    isRefreshing = value;
                    OnPropertyChanged(nameof(IsRefreshing));
                }
            }
        }

        /// <summary>
        /// Set here and cleared in LoadCalendar's finally block once the queued load finishes.
        /// </summary>
        private void Refresh()
        {
            IsRefreshing = true;
            // load entire calendar (refresh)
            // do not check watch history
            LoadCalendar(false);
        }
        #endregion
        #region Fields
        private DateTime currentMonthDate = ThisMonthDate;
        /// <summary>
        /// Starts in the same format MonthText uses, since CurrentMonthDate only reformats it on a
        /// change.
        /// </summary>
        private string monthText = DateTime.Today.ToString("MMM yyyy", CultureInfo.InvariantCulture);
        private ObservableCollection<WeekViewModel> weeks = new ObservableCollection<WeekViewModel>();
        /// <summary>
        /// Row of the selected week, kept so selection can be restored after a reload.
        /// </summary>
        private int? currentWeekIndex;
        private WeekViewModel currentWeek;
        /// <summary>
        /// Rows are calendar weeks 0 to 5 and columns days 0 to 6 from Sunday; cells stay null
        /// until InitData.
        /// </summary>
        private List<WorkoutHistoryViewModel>[,] allCalendarWorkouts = new List<WorkoutHistoryViewModel>[6, 7];
        private ObservableCollection<WorkoutHistoryViewModel> workouts = new ObservableCollection<WorkoutHistoryViewModel>();
        private WorkoutHistoryViewModel selectedWorkout;
        private ICommand prevMonthCommand;
        private ICommand nextMonthCommand;
        private ICommand refreshCommand;
        private bool isRefreshing;
        #endregion
    }
}
