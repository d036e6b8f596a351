/*
 * Pages a workout's histories in windows of seven for a progress screen, with a period banner and
 * three bar-chart series for warmup, set and rest seconds. LoadData reads the histories on a
 * background thread and passes them to SetData on the main thread, which shows the first window.
 * RightCommand and LeftCommand move the inclusive window topIndex..bottomIndex over
 * allWorkoutHistories. Each window change replaces CurrentWorkoutHistories and then calls
 * SetTopSummaryBannerAndChart, which reads that collection to rebuild the banner and to rewrite
 * the chart data points in place. Index 0 is treated as the newest entry, so the last item of a
 * window is taken as its earliest start time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using FenbeVel.BaseFormsLibrary.Utils;
using FenbeVel.FitMate.Forms.Models;
using FenbeVel.FitMate.Forms.Repositories;
using FenbeVel.FitMate.Forms.Resources;
using FenbeVel.FitMate.Forms.Utils;
using FenbeVel.FitMate.Forms.Views;
using Xamarin.Forms;

namespace FenbeVel.FitMate.Forms.ViewModels
{
    public class WorkoutProgressViewModel : ABaseViewModel
    {
        /// <summary>
        /// Page size: the number of history rows per window and the fixed number of data points in
        /// each chart series.
        /// </summary>
        private const int MAX_ITEM = 7;
        private const string DATE_FORMAT = "M/d";
        private const string DATEYEAR_FORMAT = "M/d/yy";
        /// <summary>
        /// Every loaded history; the window indices below point into it. Null until SetData runs.
        /// </summary>
        private List<WorkoutHistoryViewModel> allWorkoutHistories;
        /// <summary>
        /// topIndex and bottomIndex are the inclusive first and last indices of the shown window,
        /// so a full window has bottomIndex - topIndex + 1 equal to MAX_ITEM.
        /// </summary>
        private int topIndex;
        private int bottomIndex;
        private string workoutName;
        private string periodSummary;
        private bool isLeftVisible;
        private bool isRightVisible;
        private ICommand rightCommand;
        private ICommand leftCommand;

        public ObservableCollection<WorkoutHistoryViewModel> CurrentWorkoutHistories
        {
            get { return currentWorkoutHistories; }
            set { currentWorkoutHistories = value; OnPropertyChanged(nameof(CurrentWorkoutHistories)); }
        }

        private ObservableCollection<WorkoutHistoryViewModel> currentWorkoutHistories;

        public ObservableCollection<ChartDataPointViewModel> WarmupChart
        {
            get { return warmupChart; }
            set { warmupChart = value; OnPropertyChanged(nameof(WarmupChart)); }
        }

        public ObservableCollection<ChartDataPointViewModel> SetChart
        {
            get { return setChart; }
            set { setChart = value; OnPropertyChanged(nameof(SetChart)); }
        }

        public ObservableCollection<ChartDataPointViewModel> RestChart
        {
            get { return restChart; }
            set { restChart = value; OnPropertyChanged(nameof(RestChart)); }
        }

        /// <summary>
        /// Derived from the field rather than stored, so SetData raises its change by hand after
        /// replacing the list.
        /// </summary>
        public bool IsWorkoutProgressEmpty
        {
            get
            {
                return allWorkoutHistories == null || allWorkoutHistories.Count == 0;
            }
        }

        public string WorkoutName
        {
            get { return workoutName; }
            set
            {
                if (workoutName != value)
                {
                    workoutName = value; OnPropertyChanged(nameof(WorkoutName));
                }
            }
        }

        public string PeriodSummary
        {
            get { return periodSummary; }
            set
            {
                if (periodSummary != value)
                {
                    periodSummary = value; OnPropertyChanged(nameof(PeriodSummary));
                }
            }
        }

        public bool IsLeftVisible
        {
            get { return isLeftVisible; }
            set
            {
                if (isLeftVisible != value)
                {
                    isLeftVisible = value;
                    OnPropertyChanged(nameof(IsLeftVisible));
                }
            }
        }

        public bool IsRightVisible
        {
            get { return isRightVisible; }
            set
            {
                if (isRightVisible != value)
                {
                    isRightVisible = value;
                    OnPropertyChanged(nameof(IsRightVisible));
                }
            }
        }

        public ICommand RightCommand
        {
            get
            {
                return rightCommand = rightCommand ?? new Command(() => Right());
            }
        }

        private void Right()
        {
            // Steps toward index 0: the new window ends just before the old one and starts up to
            // MAX_ITEM earlier, clamped at 0. Example: window 7..13 becomes 0..6. Expects topIndex
            // > 0, which is when IsRightVisible is true.
            bottomIndex = topIndex - 1;
            topIndex = Math.Max(0, topIndex - MAX_ITEM);
            CurrentWorkoutHistories = new ObservableCollection<WorkoutHistoryViewModel>(
                allWorkoutHistories.GetRange(topIndex, bottomIndex - topIndex + 1));
            // Banner and chart are built before the placeholders below are added, so they read
            // only real histories; padding first would make Last() a placeholder and put
            // placeholders into the chart.
            SetTopSummaryBannerAndChart();
            // Pads the window with empty WorkoutHistoryViewModel(null) rows up to MAX_ITEM, so a
            // short page still lists seven rows.
            for (int i = bottomIndex - topIndex + 1; i < MAX_ITEM; i++)
            {
                CurrentWorkoutHistories.Add(new WorkoutHistoryViewModel(null));
            }
        }

        public ICommand LeftCommand
        {
            get
            {
                return leftCommand = leftCommand ?? new Command(() => Left());
            }
        }

        private void Left()
        {
            // Steps away from index 0: the new window starts right after the old one and ends up
            // to MAX_ITEM later, clamped at the last index. Example: with 10 histories, window
            // 0..6 becomes 7..9, a 3-item range that the loop below pads with 4 placeholders.
            // Expects histories past bottomIndex, which is when IsLeftVisible is true.
            topIndex = bottomIndex + 1;
            bottomIndex = Math.Min(allWorkoutHistories.Count() - 1, bottomIndex + MAX_ITEM);
            CurrentWorkoutHistories = new ObservableCollection<WorkoutHistoryViewModel>(
                allWorkoutHistories.GetRange(topIndex, bottomIndex - topIndex + 1));
            SetTopSummaryBannerAndChart();
            for (int i = bottomIndex - topIndex + 1; i < MAX_ITEM; i++)
            {
                CurrentWorkoutHistories.Add(new WorkoutHistoryViewModel(null));
            }
        }

        private ObservableCollection<ChartDataPointViewModel> warmupChart =
            new ObservableCollection<ChartDataPointViewModel>();

        private ObservableCollection<ChartDataPointViewModel> setChart =
            new ObservableCollection<ChartDataPointViewModel>();

        private ObservableCollection<ChartDataPointViewModel> restChart =
            new ObservableCollection<ChartDataPointViewModel>();

        /// <summary>
        /// Creates MAX_ITEM empty points per series up front, because SetTopSummaryBannerAndChart
        /// writes slots 0..MAX_ITEM-1 by index and never adds or removes points.
        /// </summary>
        public WorkoutProgressViewModel()
        {
            List<ChartDataPointViewModel> warmups = new List<ChartDataPointViewModel>();
            List<ChartDataPointViewModel> sets = new List<ChartDataPointViewModel>();
            List<ChartDataPointViewModel> rests = new List<ChartDataPointViewModel>();
            for (int i = 0; i < MAX_ITEM; i++)
            {
                warmups.Add(new ChartDataPointViewModel());
                sets.Add(new ChartDataPointViewModel());
                rests.Add(new ChartDataPointViewModel());
            }
            WarmupChart = new ObservableCollection<ChartDataPointViewModel>(warmups);
            SetChart = new ObservableCollection<ChartDataPointViewModel>(sets);
            RestChart = new ObservableCollection<ChartDataPointViewModel>(rests);
        }

        public void LoadData(string workoutGlobalId)
        {
            // The repository read runs off the UI thread; SetData is posted back to the main
            // thread because it sets properties that raise change notifications.
            Task.Run(async () =>
            {
                List<WorkoutHistory> workoutHistories =
                    await workoutHistoryRepo.GetWorkoutHistoriesFromWorkoutOrderByStartTimeDesc(workoutGlobalId);
                List<WorkoutHistoryViewModel> historyVMs = new List<WorkoutHistoryViewModel>();
                foreach (WorkoutHistory workoutHistory in workoutHistories)
                {
                    historyVMs.Add(new WorkoutHistoryViewModel(workoutHistory));
                }
                Device.BeginInvokeOnMainThread(() => { SetData(historyVMs); });
            });
        }

        public void SetData(List<WorkoutHistoryViewModel> histories)
        {
            allWorkoutHistories = histories;
            if (allWorkoutHistories != null && allWorkoutHistories.Count > 0)
            {
                WorkoutName = allWorkoutHistories[0].WorkoutName;
                // Resets to the first page: 0..count-1 when everything fits, otherwise
                // 0..MAX_ITEM-1. Unlike Left and Right, no placeholders are added here, so a first
                // page with fewer than MAX_ITEM histories has fewer rows.
                topIndex = 0;
                if (allWorkoutHistories.Count <= MAX_ITEM)
                {
                    bottomIndex = allWorkoutHistories.Count - 1;
                    CurrentWorkoutHistories = new ObservableCollection<WorkoutHistoryViewModel>(allWorkoutHistories);
                }
                else
                {
                    bottomIndex = MAX_ITEM - 1;
                    CurrentWorkoutHistories = new ObservableCollection<WorkoutHistoryViewModel>(allWorkoutHistories.GetRange(
                                                  topIndex, MAX_ITEM));
                }
            }
            else
            {
                WorkoutName = string.Empty;
                CurrentWorkoutHistories = new ObservableCollection<WorkoutHistoryViewModel>();
            }
            OnPropertyChanged(nameof(IsWorkoutProgressEmpty));
            SetTopSummaryBannerAndChart();
            // Logged on every call, including one with no histories, where WorkoutName has just
            // been set to the empty string.
            LogUtil.LogEvent("WorkoutProgressLoad", new Dictionary<string, string> { { "WorkoutName", workoutName } }, true);
        }

        public void SetTopSummaryBannerAndChart()
        {
            // With no histories only the banner and arrows are reset; the chart points keep the
            // values they last held.
            if (allWorkoutHistories != null && allWorkoutHistories.Count > 0)
            {
                // Right moves toward index 0, so it is offered whenever the window does not start
                // at 0; Left is offered while histories remain past bottomIndex.
                IsRightVisible = topIndex > 0;
                IsLeftVisible = bottomIndex < allWorkoutHistories.Count - 1;
                // The last row of the window is its earliest start and the first row its latest. A
                // timestamp counts as old when its year differs from the current year, and only
                // old timestamps are meant to get the M/d/yy form.
                DateTime minStartTime = CurrentWorkoutHistories.Last().StartLocalTime;
                bool isFirstTimeStampOld = minStartTime.Year != DateTime.Now.Year;
                if (IsRightVisible)
                {
                    DateTime maxStartTime = CurrentWorkoutHistories.First().StartLocalTime;
                    bool isSecondTimeStampOld = maxStartTime.Year != DateTime.Now.Year;
                    // Exactly one end old (the window spans a year change): both ends show the
                    // year. Both old: only the later end does. Neither old: no year. Example:
                    // earliest start in a past year and latest in this year prints M/d/yy -
                    // M/d/yy.
                    if (isFirstTimeStampOld ^ isSecondTimeStampOld)
                    {
                        PeriodSummary = minStartTime.ToString(DATEYEAR_FORMAT, CultureInfo.InvariantCulture) +
                            " - " + maxStartTime.ToString(DATEYEAR_FORMAT, CultureInfo.InvariantCulture);
                    }
                    else if (isSecondTimeStampOld)
                    {
                        PeriodSummary = minStartTime.ToString(DATE_FORMAT, CultureInfo.InvariantCulture) +
                            " - " + maxStartTime.ToString(DATEYEAR_FORMAT, CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        PeriodSummary = minStartTime.ToString(DATE_FORMAT, CultureInfo.InvariantCulture) +
                            " - " + maxStartTime.ToString(DATE_FORMAT, CultureInfo.InvariantCulture);
                    }
                }
                else
                {
                    // On the newest page the banner runs from the earliest start shown to the
                    // localized Now text, with a year only if that start is in another year.
                    if (isFirstTimeStampOld)
                    {
                        PeriodSummary = minStartTime.ToString(DATEYEAR_FORMAT, CultureInfo.InvariantCulture) +
                            " - " + AppResources.Now;
                    }
                    else
                    {
                        PeriodSummary = minStartTime.ToString(DATE_FORMAT, CultureInfo.InvariantCulture) +
                            " - " + AppResources.Now;
                    }
                }
                // Window position p (0-based) goes to chart slot MAX_ITEM - 1 - p, so the first
                // history lands in the rightmost slot. Example: a 3-row window fills slots 6, 5
                // and 4.
                int i = 1;
                foreach (WorkoutHistoryViewModel vm in currentWorkoutHistories)
                {
                    // Formatted with the current culture, whereas the banner formats with the
                    // invariant culture.
                    WarmupChart[MAX_ITEM - i].Category = vm.StartLocalTime.ToString(DATE_FORMAT);
                    // Value holds the seconds total; the tooltip formats the same number,
                    // truncated to int, through DateTimeUtil.
                    WarmupChart[MAX_ITEM - i].Value = vm.TWarmupSec;
                    WarmupChart[MAX_ITEM - i].ToolTip =
                        DateTimeUtil.TotalSecToShortenString((int)WarmupChart[MAX_ITEM - i].Value);

                    SetChart[MAX_ITEM - i].Category = WarmupChart[MAX_ITEM - i].Category;
                    SetChart[MAX_ITEM - i].Value = vm.TSetSec;
                    SetChart[MAX_ITEM - i].ToolTip =
                        DateTimeUtil.TotalSecToShortenString((int)SetChart[MAX_ITEM - i].Value);

                    RestChart[MAX_ITEM - i].Category = WarmupChart[MAX_ITEM - i].Category;
                    RestChart[MAX_ITEM - i].Value = vm.TRestSec;
                    RestChart[MAX_ITEM - i].ToolTip =
                        DateTimeUtil.TotalSecToShortenString((int)RestChart[MAX_ITEM - i].Value);
                    i++;
                }

                // Continues from the first unused i to clear the remaining left-hand slots.
                // Example: after 3 rows i is 4, so slots 3, 2, 1 and 0 get empty labels and zero
                // values.
                for (; i <= MAX_ITEM; i++)
                {
                    WarmupChart[MAX_ITEM - i].Category = string.Empty;
                    WarmupChart[MAX_ITEM - i].Value = 0;
                    WarmupChart[MAX_ITEM - i].ToolTip = string.Empty;

                    SetChart[MAX_ITEM - i].Category = string.Empty;
                    SetChart[MAX_ITEM - i].Value = 0;
                    SetChart[MAX_ITEM - i].ToolTip = string.Empty;

                    RestChart[MAX_ITEM - i].Category = string.Empty;
                    RestChart[MAX_ITEM - i].Value = 0;
                    RestChart[MAX_ITEM - i].ToolTip = string.Empty;
                }
            }
            else
            {
                PeriodSummary = string.Empty;
                IsLeftVisible = false;
                IsRightVisible = false;
            }
        }
    }
}
