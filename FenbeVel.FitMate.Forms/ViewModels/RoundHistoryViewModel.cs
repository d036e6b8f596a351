/*
 * Shows the exercise histories recorded for one workout history entry. LoadData fetches them for
 * WorkoutHistoryId on a worker thread. On the main thread it wraps each one in an
 * ExerciseHistoryViewModel, numbered by position, and appends it. UpdateHistoryNote edits one
 * entry's note in memory and persists it. Set WorkoutHistoryId and WorkoutExerciseOrder before
 * calling LoadData.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Acr.UserDialogs;
using FenbeVel.FitMate.Forms.Models;
using Xamarin.Forms;

namespace FenbeVel.FitMate.Forms.ViewModels
{
    public class RoundHistoryViewModel : ABaseViewModel
    {
        public RoundHistoryViewModel(IUserDialogs userDialogs)
        {
            this.userDialogs = userDialogs;
        }

        ObservableCollection<ExerciseHistoryViewModel> exerciseHistories = new ObservableCollection<ExerciseHistoryViewModel>();

        public int WorkoutHistoryId { get; set; }
        public string WorkoutGlobalId { get; set; }
        public ExerciseTrainingOrder WorkoutExerciseOrder { get; set; }
        public ObservableCollection<ExerciseHistoryViewModel> ExerciseHistories
        {
            get { return exerciseHistories; }
            // Replacing the collection renumbers GroupDisplayIndex 0, 1, 2… in enumeration order;
            // a null collection skips numbering and makes IsExerciseHistoryEmpty true.
            set {
                exerciseHistories = value;
                OnPropertyChanged(nameof(ExerciseHistories));
                OnPropertyChanged(nameof(IsExerciseHistoryEmpty));
                if (exerciseHistories != null) {
                    var i = 0;
                    foreach (var exerciseHistory in exerciseHistories) {
                        exerciseHistory.GroupDisplayIndex = i;
                        i++;
                    }
                }
            }
        }

        public bool IsExerciseHistoryEmpty
        {
            get { return exerciseHistories == null || exerciseHistories.Count == 0; }
        }
    
        public void LoadData()
        {
            // LoadData returns at once without awaiting, so callers learn of the data only through
            // the property-change notifications. Items are added on the main thread because the
            // collection is bound to the UI.
            Task.Run(async () => {
                var histories = await exerciseHistoryRepo.GetExerciseHistories(WorkoutHistoryId);
                
                Device.BeginInvokeOnMainThread(() => {
                    // Numbering starts at 0 on every call, and new items are appended to whatever
                    // the collection already holds.
                    var i = 0;
                    foreach (var history in histories) {
                        exerciseHistories.Add(new ExerciseHistoryViewModel(history, WorkoutExerciseOrder, userDialogs) {GroupDisplayIndex = i});
                        i++;
                    }
                    OnPropertyChanged(nameof(ExerciseHistories));
                    OnPropertyChanged(nameof(IsExerciseHistoryEmpty));
                });
            });
        }

        /// <summary>
        /// currentEditNoteIndex must be a valid index into ExerciseHistories. The note is changed
        /// in memory first, then written through the repository using both ExerciseHistoryId and
        /// GlobalId.
        /// </summary>
        internal async Task UpdateHistoryNote(int currentEditNoteIndex, string newNote)
        {
            var exerciseHistory = ExerciseHistories[currentEditNoteIndex];
            exerciseHistory.Note = newNote;
            await exerciseHistoryRepo.UpdateExerciseHistoryNote(exerciseHistory.ExerciseHistoryId, exerciseHistory.GlobalId, exerciseHistory.Note);
        }

    }
}
