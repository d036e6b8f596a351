/*
 * Builds the progress list for one exercise. It loads every workout history, newest start first,
 * then turns each progress record from the exercise history repository into an
 * ExerciseHistoryViewModel labelled with the start time of the workout it belongs to. Matching
 * walks a cursor forward through the workout list and falls back to FindWorkoutHistory's linear
 * search when the cursor misses. The first matched record also yields SummaryHeader. Both results
 * are published together on the main thread.
 */
using Acr.UserDialogs;
using FenbeVel.BaseFormsLibrary.Utils;
using FenbeVel.FitMate.Forms.Models;
using FenbeVel.FitMate.Forms.Utils;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FenbeVel.FitMate.Forms.ViewModels
{
    public class ExerciseProgressViewModel : ABaseViewModel
    {
        /// <summary>
        /// LoadData writes this field directly without notification, then raises the change event
        /// once after the list is built.
        /// </summary>
        private string summaryHeader;
        private ObservableCollection<ExerciseHistoryViewModel> exerciseHistories;

        public string SummaryHeader
        {
            get { return summaryHeader; }
            set
            {
                if (summaryHeader != value)
                {
                    summaryHeader = value;
                    OnPropertyChanged(nameof(SummaryHeader));
                }
            }
        }

        public ExerciseProgressViewModel(IUserDialogs userDialogs)
        {
            this.userDialogs = userDialogs;
        }

        public ObservableCollection<ExerciseHistoryViewModel> ExerciseHistories
        {
            get { return exerciseHistories; }
            set
            {
                exerciseHistories = value;
                OnPropertyChanged("ExerciseHistories");
                OnPropertyChanged("IsExerciseProgressEmpty");
            }
        }

        /// <summary>
        /// Recomputed on every read; its change event comes from the ExerciseHistories setter,
        /// because replacing the list through that setter is what changes it.
        /// </summary>
        public bool IsExerciseProgressEmpty => exerciseHistories == null || exerciseHistories.Count == 0;

        public async Task LoadData(string exerciseGlobalId)
        {
            var allWorkoutHistories = new List<WorkoutHistoryViewModel>();
            foreach (var item in await workoutHistoryRepo.GetWorkoutHistoriesWithoutChildrenOrderByStartTimeDesc())
            {
                allWorkoutHistories.Add(new WorkoutHistoryViewModel(item));
            }

            // Reset so that the first record matched below sets the header for this load.
            summaryHeader = null;
            var vms = new List<ExerciseHistoryViewModel>();
            var list = await exerciseHistoryRepo.GetProgress(exerciseGlobalId);
            // Cursor into allWorkoutHistories. It moves at most one step per record, and only when
            // the record belongs to the next workout. Example: with histories 9, 7, 4 and records
            // with ids 9, 9, 7, 4, the first two match index 0, then 7 advances the cursor to 1
            // and 4 advances it to 2.
            var whIndex = 0;
            foreach (var item in list)
            {
                var vm = new ExerciseHistoryViewModel(item, ExerciseTrainingOrder.Circuit, userDialogs);
                if (whIndex < allWorkoutHistories.Count)
                {
                    if (item._HistoryId == allWorkoutHistories[whIndex].HistoryId)
                    {
                        vm.WorkoutStartTimeString = allWorkoutHistories[whIndex].StartTimeString;
                        if (summaryHeader == null)
                        {
                            summaryHeader = item.RoundName + " (" + allWorkoutHistories[whIndex].WorkoutName + ")";
                        }
                    }
                    else if ((whIndex + 1) < allWorkoutHistories.Count && item._HistoryId == allWorkoutHistories[whIndex + 1].HistoryId)
                    {
                        whIndex++;
                        vm.WorkoutStartTimeString = allWorkoutHistories[whIndex].StartTimeString;
                        if (summaryHeader == null)
                        {
                            summaryHeader = item.RoundName + " (" + allWorkoutHistories[whIndex].WorkoutName + ")";
                        }
                    }
                }
                // Catches records the cursor could not place, such as one whose workout is two or
                // more entries ahead; the linear search finds it without moving the cursor. If no
                // workout has the id, the start time stays blank.
                if (string.IsNullOrWhiteSpace(vm.WorkoutStartTimeString))
                {
                    var wh =  FindWorkoutHistory(allWorkoutHistories, item._HistoryId);
                    if (wh != null)
                    {
                        vm.WorkoutStartTimeString = wh.StartTimeString;
                        if (summaryHeader == null)
                        {
                            summaryHeader = item.RoundName + " (" + wh.WorkoutName + ")";
                        }
                    }
                }
                vms.Add(vm);
            }
            LogUtil.LogEvent("ExerciseProgressLoad", new Dictionary<string, string>() { 
                { nameof(SummaryHeader), summaryHeader } 
            });

            // The list is replaced and SummaryHeader is announced on the main thread, because
            // LoadData may resume off it after its awaits.
            Device.BeginInvokeOnMainThread(() =>
            {
                ExerciseHistories = new ObservableCollection<ExerciseHistoryViewModel>(vms);
                OnPropertyChanged(nameof(SummaryHeader));
            });
        }

        /// <summary>
        /// Scans the list in order and returns the first workout with the given HistoryId, or null
        /// when none matches.
        /// </summary>
        private WorkoutHistoryViewModel FindWorkoutHistory(List<WorkoutHistoryViewModel> allWorkoutHistories, int historyId)
        {
            foreach (var item in allWorkoutHistories)
            {
                if (item.HistoryId == historyId)
                {
                    return item;
                }
            }
            return null;
        }
    }
}
