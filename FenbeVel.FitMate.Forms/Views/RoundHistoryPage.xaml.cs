/*
 * Shows the per-exercise history of one workout and lets the user act on each exercise row. The
 * constructor copies the workout's identifiers into a new RoundHistoryViewModel and loads data
 * only when the workout is not ongoing. Tapping a row's button opens an action sheet that leads to
 * the progress page, a modal note editor, or a goal edit. Popup_OnClicked stores the tapped row's
 * index in currentExerciseIndex, and the progress, note and note-save handlers read it later, so
 * they depend on that handler having run first.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FenbeVel.BaseFormsLibrary.Utils;
using FenbeVel.FitMate.Forms.Models;
using FenbeVel.FitMate.Forms.Resources;
using FenbeVel.FitMate.Forms.Utils;
using FenbeVel.FitMate.Forms.ViewModels;
using Xamarin.Forms;

namespace FenbeVel.FitMate.Forms.Views
{
    public partial class RoundHistoryPage : ContentPage
    {
        /// <summary>
        /// Stays false when no workout is passed, so the constructor still loads data in that case.
        /// </summary>
        bool isWorkoutOngoing;
        /// <summary>
        /// Index of the last tapped row; it persists after the sheet closes so the later UpdateNote
        /// callback saves to the same row.
        /// </summary>
        int currentExerciseIndex;

        public RoundHistoryPage(WorkoutHistoryViewModel workout)
        {
            InitializeComponent();

            BindingContext = new RoundHistoryViewModel(Acr.UserDialogs.UserDialogs.Instance);
            var vm = (RoundHistoryViewModel)BindingContext;

            if (workout != null)
            {
                vm.WorkoutHistoryId = workout.HistoryId;
                vm.WorkoutGlobalId = workout.WorkoutGlobalId;
                vm.WorkoutExerciseOrder = workout.ExerciseOrder;
                LogUtil.LogEvent("NavigateToExerciseHistory", new Dictionary<string, string>
                {
                    {"ExerciseName", workout.WorkoutName},
                    {"StartTime", workout.StartTimeString}
                }, true);

                isWorkoutOngoing = workout.IsOngoing;
                this.Title = workout.WorkoutName;
            }

            NavigationPage.SetBackButtonTitle(this, string.Empty);

            // An ongoing workout skips LoadData here.
            if (!isWorkoutOngoing)
            {
                vm.LoadData();
            }
        }

        private void Popup_OnClicked(object sender, EventArgs e)
        {
            //get the current index of the tapped item
            if (!(sender is Button button)) return;
            // CommandParameter must hold a boxed int for this cast.
            currentExerciseIndex = (int)button.CommandParameter;
            var vm = (RoundHistoryViewModel)BindingContext;

            // Returns early when the index is past the end of the list.
            if (currentExerciseIndex >= vm.ExerciseHistories.Count) return;

            // The EditGoal option is offered only for quantity-based exercises.
            var buttons = vm.ExerciseHistories[currentExerciseIndex].Type == ExerciseType.QuantityBased
                ? new[] {AppResources.ExerciseProgress, AppResources.Note, AppResources.EditGoal}
                : new[] {AppResources.ExerciseProgress, AppResources.Note};

            // A result matching none of the three options, such as cancel, does nothing.
            Device.BeginInvokeOnMainThread(async () =>
            {
                var action =
                    await DisplayActionSheet(AppResources.Options, AppResources.Cancel, null, buttons);

                if (action == AppResources.ExerciseProgress)
                {
                    ExerciseProgress_OnClicked();
                }
                else if (action == AppResources.Note)
                {
                    Note_OnClicked();
                }
                else if (action == AppResources.EditGoal)
                {
                    await vm.ExerciseHistories[currentExerciseIndex].QuantityEdit();
                }
            });
        }

        private void ExerciseProgress_OnClicked()
        {
            var exerciseHistory =
                ((RoundHistoryViewModel)BindingContext).ExerciseHistories[currentExerciseIndex];
                Navigation.PushAsync(new ExerciseProgressPage(exerciseHistory.ExerciseGlobalId));
        }

        private void Note_OnClicked()
        {
            var exerciseHistory =
                ((RoundHistoryViewModel)BindingContext).ExerciseHistories[currentExerciseIndex];
            // Wraps NotePage in a NavigationPage to give the modal a coloured bar, and passes
            // UpdateNote as the save callback.
            var notePage = new NavigationPage(new NotePage(AppResources.ExerciseHistoryNote,
                exerciseHistory.Note, UpdateNote))
            {
                BarBackgroundColor = FormsConstants.Primary,
                BarTextColor = Color.White
            };
            Navigation.PushModalAsync(notePage);
        }

        private async Task UpdateNote(string newNote)
        {
            // Reads currentExerciseIndex at save time, not when the editor opened.
            await ((RoundHistoryViewModel)BindingContext).UpdateHistoryNote(currentExerciseIndex, newNote);
        }
    }
}
