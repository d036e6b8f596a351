/*
 * Code-behind for a workout editing page that turns taps into calls on the WorkoutEditViewModel
 * held as BindingContext. It opens modal or pushed sub-pages (time picker, round editor, exercise
 * order, note, duration estimate) and hands each a callback that writes the chosen value back into
 * that view model. Edits stay in memory on the view model, and Cancel checks its IsDirty and
 * IsExercisesDirty flags before throwing them away. The index of the round being edited is held in
 * a field between opening the round editor and its callback. Most actions also log a named event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FenbeVel.BaseFormsLibrary.Utils;
using FenbeVel.FitMate.Forms.Models;
using FenbeVel.FitMate.Forms.Repositories;
using FenbeVel.FitMate.Forms.Resources;
using FenbeVel.FitMate.Forms.Utils;
using FenbeVel.FitMate.Forms.ViewModels;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FenbeVel.FitMate.Forms.Views
{
    public partial class WorkoutEditPage : ContentPage
    {
        /// <summary>
        /// Row index stored by ExerciseEdit_OnClicked and read by EditExistingExercise when the
        /// round editor calls back; only one pending edit can be tracked at a time.
        /// </summary>
        private int currentlyEditRoundOrder;

        public WorkoutEditPage()
        {
            InitializeComponent();
            Title = AppResources.EditWorkout;
            // With the back button hidden, the page is left through Cancel or Done, where pending
            // changes are handled.
            NavigationPage.SetHasBackButton(this, false);
            NavigationPage.SetBackButtonTitle(this, string.Empty);
            // Clearing SelectedItem right after each tap lets rows act as tap targets without
            // staying selected; taps with no item are ignored.
            ExerciseList.ItemTapped += (s, e) =>
            {
                if (e.Item == null) return;
                ((ListView) s).SelectedItem = null;
            };
            ((WorkoutEditViewModel) BindingContext).ResetIsDirty();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            var settingsRepo = DependencyService.Get<ISettingsRepository>();
            var settings = settingsRepo.Get();
            // AnnounceFeature is set to true and saved on the first appearance, so this branch
            // does nothing on later visits; saving is queued on the main thread.
            if (!settings.AnnounceFeature)
                Device.BeginInvokeOnMainThread(async () =>
                {
                    settings.AnnounceFeature = true;
                    await settingsRepo.SaveSettingsAsync();
                });
        }

        // Automatically limit 20 letters for workout name.
        private void NameInput_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var nameInput = (Entry) sender;
            // Empty or whitespace text, or text no longer than Constants.ENTRY_MAX_LENGTH, is
            // accepted as is; longer input is reverted to the previous value, not truncated, e.g.
            // with a limit of 20 a paste that yields 25 characters restores the old text.
            if (string.IsNullOrWhiteSpace(e.NewTextValue) || e.NewTextValue.Length <= Constants.ENTRY_MAX_LENGTH) return;
            // The handler is detached while restoring the old text so that setting Text does not
            // re-enter this method.
            nameInput.TextChanged -= NameInput_OnTextChanged;
            nameInput.Text = e.OldTextValue;
            nameInput.TextChanged += NameInput_OnTextChanged;
        }

        private void Cancel_OnClicked(object sender, EventArgs e)
        {
            var context = (WorkoutEditViewModel) BindingContext;
            // Starts as true so that with no pending changes the page pops without asking.
            var answer = true;
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (context.IsDirty || context.IsExercisesDirty)
                    answer = await DisplayAlert(AppResources.AreYouSure, AppResources.YourChangeWillBeLost,
                        AppResources.Yes, AppResources.GoBack);
                if (!answer) return;
                context.ResetIsDirty();
                await Navigation.PopAsync();
                LogUtil.LogEvent("WorkoutEditCancel");
            });
        }

        private async void Done_OnClicked(object sender, EventArgs e)
        {
            // The event is logged only after Save has completed.
            await Save();
            LogUtil.LogEvent("WorkoutEditDone");
        }

        private void WarmupTime_OnClicked(object sender, EventArgs e)
        {
            var vm = (WorkoutEditViewModel) BindingContext;
            LogUtil.LogEvent("WorkoutEditWarmupTime");
            // Minutes and seconds are each rebuilt from two single digits as tens * 10 + ones,
            // e.g. WarmupMin1 = 1 and WarmupMin2 = 5 give "15"; the picker's result comes back
            // through SetWarmupTime.
            Navigation.PushModalAsync(new NavigationPage(new TimePickerPage(ProgressType.Warmup, new[]
            {
                ((vm.WarmupMin1 * 10) + vm.WarmupMin2).ToString(), ((vm.WarmupSec1 * 10) + vm.WarmupSec2).ToString()
            }, SetWarmupTime)) {BarBackgroundColor = FormsConstants.Primary, BarTextColor = Color.White});
        }

        private void ExerciseOrder_OnClicked(object sender, EventArgs e)
        {
            var vm = (WorkoutEditViewModel) BindingContext;
            Navigation.PushAsync(new ExerciseOrderSelectionPage(vm.ExerciseOrder, ReloadExerciseOrder));
        }

        private void AddRound_OnClicked(object sender, EventArgs e)
        {
            Navigation.PushModalAsync(new NavigationPage(new AddEditRoundPage(AddNewRoundInMemory, null))
                {BarBackgroundColor = FormsConstants.Primary, BarTextColor = Color.White});
        }

        private void ExerciseEdit_OnClicked(object sender, EventArgs e)
        {
            // CommandParameter carries the row index as a boxed int; it is bounds-checked against
            // the current list before use.
            var index = (int) ((Button) sender).CommandParameter;
            var vm = (WorkoutEditViewModel) BindingContext;
            if (index >= 0 && index < vm.Exercises.Count)
            {
                currentlyEditRoundOrder = index;
                Navigation.PushModalAsync(new NavigationPage(new AddEditRoundPage(EditExistingExercise,
                    vm.Exercises[index])) {BarBackgroundColor = FormsConstants.Primary, BarTextColor = Color.White});
            }
        }

        private void ExerciseUp_OnClicked(object sender, EventArgs e)
        {
            var index = (int) ((Button) sender).CommandParameter;
            // Row 0 cannot move up; after the swap, the moved item sits at index - 1, which is
            // scrolled into view.
            if (index <= 0) return;
            var vm = (WorkoutEditViewModel) BindingContext;
            vm.SwapExercise(index, index - 1);
            ExerciseList.ScrollTo(vm.Exercises[index - 1], ScrollToPosition.MakeVisible, true);
            LogUtil.LogEvent("WorkoutEditExerciseUp");
        }

        private void ExerciseDown_OnClicked(object sender, EventArgs e)
        {
            var index = (int) ((Button) sender).CommandParameter;
            var vm = (WorkoutEditViewModel) BindingContext;
            // The last row cannot move down; after the swap, the moved item sits at index + 1.
            if (index >= vm.Exercises.Count - 1) return;
            vm.SwapExercise(index, index + 1);
            ExerciseList.ScrollTo(vm.Exercises[index + 1], ScrollToPosition.MakeVisible, true);
            LogUtil.LogEvent("WorkoutEditExerciseDown");
        }

        private void ExerciseDelete_OnClicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                var answer = await DisplayAlert(AppResources.Confirmation, AppResources.ConfirmDeleteExercise,
                    AppResources.OK, AppResources.Cancel);
                if (answer)
                {
                    // The index is read only after the user confirms, and is checked again against
                    // the list as it is at that moment.
                    var index = (int) ((Button) sender).CommandParameter;
                    var vm = (WorkoutEditViewModel) BindingContext;
                    if (index >= 0 && index < vm.Exercises.Count)
                    {
                        vm.RemoveExerciseInMemoryAt(index);
                        LogUtil.LogEvent("WorkoutEditExerciseDelete");
                    }
                }
            });
        }

        private void SetWarmupTime(string hour, string min, string sec)
        {
            var context = (WorkoutEditViewModel) BindingContext;
            context.SetWarmupTime(hour, min, sec);
        }

        private void ReloadExerciseOrder(ExerciseTrainingOrder order)
        {
            var context = (WorkoutEditViewModel) BindingContext;
            context.ExerciseOrder = order;
            LogUtil.LogEvent("WorkoutEditExerciseOrder", new Dictionary<string, string> {{"Order", order.ToString()}});
        }

        private void AddNewRoundInMemory(ExerciseViewModel newRound, int addExerciseSec)
        {
            var context = (WorkoutEditViewModel) BindingContext;
            context.AddNewExerciseInMemory(newRound, addExerciseSec);
            // Scrolls to the entry at NumOfExercises - 1, the end of the list, so the round just
            // added is shown.
            ExerciseList.ScrollTo(context.Exercises[context.NumOfExercises - 1], ScrollToPosition.End, true);
        }

        private void EditExistingExercise(ExerciseViewModel selectedRound, int addExerciseSec)
        {
            var context = (WorkoutEditViewModel) BindingContext;
            // Writes back to the row recorded when the editor was opened, not to any row the
            // callback identifies.
            context.SetExerciseInMemoryAt(currentlyEditRoundOrder, selectedRound, addExerciseSec);
        }

        private void EstDurationInfo_OnClicked(object sender, EventArgs e)
        {
            var context = (WorkoutEditViewModel) BindingContext;
            // The estimate page receives the view model's current in-memory values, so edits not
            // yet saved are reflected.
            Navigation.PushAsync(new DurationEstimatePage(context.HasWarmupTime, context.Exercises,
                context.EstimateWarmupSec, context.EstimateNumOfSets, context.EstimateExerciseSec,
                context.EstimateTotalWorkoutDurationDisplay));
            LogUtil.LogEvent("DurationEstimateClick");
        }

        private void WarmupNote_OnClicked(object sender, EventArgs e)
        {
            var vm = (WorkoutEditViewModel) BindingContext;
            LogUtil.LogEvent("WorkoutEditWarmupNote");
            // The note page starts from the view model's original warmup note string and returns
            // the result through SetWarmupNote.
            Navigation.PushModalAsync(new NavigationPage(new NotePage(AppResources.WarmupNote, vm.GetOriginalWarmupNoteString(), SetWarmupNote))
                {BarBackgroundColor = FormsConstants.Primary, BarTextColor = Color.White});
        }
        
        private Task SetWarmupNote(string newNote)
        {
            ((WorkoutEditViewModel) BindingContext).SetWarmupNote(newNote);
            // The note is set synchronously, so an already completed task satisfies the callback's
            // Task return type.
            return Task.FromResult(true);
        }
    }
}
