/*
 * Code-behind for a workout setup page. It lets the user assemble exercise rounds, a warmup time
 * and note, an exercise order and a workout name, then commits them through the
 * SecondSetupViewModel set as BindingContext, which every handler casts to. Child pages (round
 * editor, time picker, note page, order selection) are opened with callbacks that write their
 * results back into that view model. Reorder and delete handlers keep each item's ExerciseOrder
 * equal to its index in Exercises, and the row buttons pass that value as CommandParameter for use
 * as an index. Leaving the page either pops back or replaces this page with a new MainPage.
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
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FenbeVel.FitMate.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SecondSetupPage : ContentPage
    {
        /// <summary>
        /// Index of the round being edited. ExerciseEdit_OnClicked sets it and the EditNewExercise
        /// callback reads it, so only one edit can be pending at a time.
        /// </summary>
        private int currentlyEditRoundOrder;

        public SecondSetupPage(WorkoutSetupPageOrigin origin)
        {
            InitializeComponent();
            // Each list row is built by LoadExerciseTemplate rather than by a template declared in
            // XAML.
            ExerciseList.ItemTemplate = new DataTemplate(LoadExerciseTemplate);
            // InitializeComponent must have set BindingContext to a SecondSetupViewModel;
            // otherwise this cast throws.
            var context = (SecondSetupViewModel) BindingContext;
            context.Origin = origin;
            NavigationPage.SetBackButtonTitle(this, string.Empty);
            NavigationPage.SetHasBackButton(this, false);

            // Only the WorkoutSelection origin hides Cancel; every other origin, including
            // WorkoutSelectionAfterDeletion, shows it.
            if (origin == WorkoutSetupPageOrigin.WorkoutSelection)
            {
                Title = AppResources.YourFirstWorkout;
                context.CancelButtonVisible = false;
            }
            else
            {
                Title = AppResources.AddNewWorkout;
                context.CancelButtonVisible = true;
            }

            // Clearing SelectedItem after each tap keeps rows from staying highlighted; taps with
            // a null item are ignored.
            ExerciseList.ItemTapped += (sender, e) =>
            {
                if (e.Item == null)
                {
                    return; 
                }

                ((ListView) sender).SelectedItem = null;
            };
            // The page starts out unchanged, so Cancel only asks for confirmation after a later
            // edit sets IsDirty.
            context.ResetIsDirty();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            
            var settingsRepo = DependencyService.Get<ISettingsRepository>();
            var settings = settingsRepo.Get();
            // The AnnounceFeature flag is set and saved the first time the page appears; after
            // that, this branch is skipped.
            if (!settings.AnnounceFeature)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    settings.AnnounceFeature = true;
                    await settingsRepo.SaveSettingsAsync();
                });
            }

            // Focus goes to the name entry only while it is empty, so coming back from a child
            // page with a name already typed leaves focus alone.
            if (string.IsNullOrWhiteSpace(NameInput.Text))
            {
                NameInput.Focus();
            }
        }

        private void Cancel_OnClicked(object sender, EventArgs e)
        {
            var context = (SecondSetupViewModel) BindingContext;
            // Defaults to true, so an unchanged model leaves without a prompt.
            var answer = true;

            Device.BeginInvokeOnMainThread(async () =>
            {
                if (context.IsDirty)
                {
                    answer = await DisplayAlert(AppResources.AreYouSure, AppResources.YourChangeWillBeLost,
                        AppResources.Yes, AppResources.GoBack);
                }

                if (answer)
                {
                    context.ResetIsDirty();

                    // Setups that came from workout selection pop back to it. Other origins push
                    // MainPage and then remove this page, so Back cannot return here.
                    if (context.Origin == WorkoutSetupPageOrigin.WorkoutSelection ||
                        context.Origin == WorkoutSetupPageOrigin.WorkoutSelectionAfterDeletion)
                    {
                        await Navigation.PopAsync();
                        LogUtil.LogEvent("SetupToSelectionCancel");
                    }
                    else
                    {
                        await Navigation.PushAsync(new MainPage());
                        Navigation.RemovePage(this);
                        LogUtil.LogEvent("SetupCancel");
                    }
                }
            });
        }

        private void Done_OnClicked(object sender, EventArgs e)
        {
            var context = (SecondSetupViewModel) BindingContext;
            // Validation order: there must be a warmup or at least one exercise, and then a
            // non-blank name. The save runs only when both checks pass.
            if (!context.HasWarmupTime && context.NumOfExercises == 0)
            {
                Device.BeginInvokeOnMainThread(async () =>
                    await DisplayAlert(AppResources.NoExercisesInTitle, AppResources.NoExercisesInMessage,
                        AppResources.OK));
            }
            else if (string.IsNullOrWhiteSpace(context.NewWorkoutName))
            {
                Device.BeginInvokeOnMainThread(async () =>
                    await DisplayAlert(AppResources.NoWorkoutNameTitle, AppResources.NoWorkoutNameMessage,
                        AppResources.OK));
            }
            else
            {
                BusyIndicator.IsRunning = true;
                // Commit runs on a background task, and SaveWorkout marshals all UI work back to
                // the main thread.
                Task.Run(SaveWorkout);
            }

            async Task SaveWorkout()
            {
                await context.Commit();
                context.ResetIsDirty();

                // The busy indicator and navigation must be touched on the main thread, after
                // Commit finishes.
                Device.BeginInvokeOnMainThread(() =>
                {
                    BusyIndicator.IsRunning = false;

                    Navigation.PushAsync(new MainPage());
                    Navigation.RemovePage(this);

                    LogUtil.LogEvent("SetupDone", null, true);
                });
            }
        }

        private void WarmupTime_OnClicked(object sender, EventArgs e)
        {
            var context = (SecondSetupViewModel) BindingContext;
            // The picker receives the current warmup as two-character strings joined from the
            // digit fields. For example, WarmupMin1 "0" and WarmupMin2 "5" give "05".
            Navigation.PushModalAsync(new NavigationPage(new TimePickerPage(ProgressType.Warmup,
                new[] {context.WarmupMin1 + "" + context.WarmupMin2, context.WarmupSec1 + "" + context.WarmupSec2},
                SetWarmupTime))
            {
                BarBackgroundColor = FormsConstants.Primary,
                BarTextColor = Color.White
            });
        }

        private void AddRound_OnClicked(object sender, EventArgs e)
        {
            // Passing null opens the editor for a new round, and CommitNewRound receives the
            // result.
            Navigation.PushModalAsync(new NavigationPage(new AddEditRoundPage(CommitNewRound, null))
            {
                BarBackgroundColor = FormsConstants.Primary,
                BarTextColor = Color.White
            });
        }

        private void ExerciseOrder_OnClicked(object sender, EventArgs e)
        {
            var context = (SecondSetupViewModel) BindingContext;
            Navigation.PushAsync(new ExerciseOrderSelectionPage(context.ExerciseOrder, ReloadExerciseOrder));
        }

        /// <summary>
        /// Logs the chosen order, then stores it on the view model.
        /// </summary>
        private void ReloadExerciseOrder(ExerciseTrainingOrder order)
        {
            LogUtil.LogEvent("SetupExerciseOrder",
                new Dictionary<string, string>
                {
                    {"Order", order.ToString()}
                });
            ((SecondSetupViewModel) BindingContext).ExerciseOrder = order;
        }

        private void CommitNewRound(ExerciseViewModel newRound, int addExerciseSec)
        {
            var context = (SecondSetupViewModel) BindingContext;
            // The new round's order is the count before adding, which equals its index at the end.
            // With 3 existing rounds it gets 3.
            newRound.ExerciseOrder = context.Exercises.Count;
            context.Exercises.Add(newRound);
            // NumOfExercises is kept in step with Exercises.Count, and the scroll below uses it to
            // find the last item.
            context.NumOfExercises++;
            context.ReloadExerciseButtonStates();
            context.IsDirty = true;
            ExerciseList.ScrollTo(context.Exercises[context.NumOfExercises - 1], ScrollToPosition.End, true);
            // The estimated total grows by the seconds the editor reports for the new round.
            context.AddEstTotalWorkoutSec(0, 0, addExerciseSec);
        }

        private void SetWarmupTime(string hour, string min, string sec)
        {
            var context = (SecondSetupViewModel) BindingContext;
            context.SetWarmupTime(hour, min, sec);
            LogUtil.LogEvent("SetupWarmupTime");
        }

        private void ExerciseUp_OnClicked(object sender, EventArgs e)
        {
            // CommandParameter carries the item's ExerciseOrder, which equals its index.
            var exerciseOrder = (int) ((Button) sender).CommandParameter;
            if (exerciseOrder > 0)
            {
                var context = (SecondSetupViewModel) BindingContext;
                // After the swap, both moved items are renumbered so order still matches index.
                context.Exercises.Move(exerciseOrder, exerciseOrder - 1);
                context.Exercises[exerciseOrder].ExerciseOrder = exerciseOrder;
                context.Exercises[exerciseOrder - 1].ExerciseOrder = exerciseOrder - 1;
                // Button states only change when the first or last position changes hands. Moving
                // index 1 up, or moving the last item up, triggers a reload; other moves skip it.
                if (exerciseOrder == 1 || exerciseOrder == context.Exercises.Count - 1)
                {
                    context.ReloadExerciseButtonStates();
                }

                ExerciseList.ScrollTo(context.Exercises[exerciseOrder - 1], ScrollToPosition.MakeVisible, true);
                LogUtil.LogEvent("SetupExerciseUp");
            }
        }

        private void ExerciseDown_OnClicked(object sender, EventArgs e)
        {
            var exerciseOrder = (int) ((Button) sender).CommandParameter;
            var context = (SecondSetupViewModel) BindingContext;
            // Moving down is allowed from any index except the last.
            if (exerciseOrder < context.Exercises.Count - 1)
            {
                context.Exercises.Move(exerciseOrder, exerciseOrder + 1);
                context.Exercises[exerciseOrder].ExerciseOrder = exerciseOrder;
                context.Exercises[exerciseOrder + 1].ExerciseOrder = exerciseOrder + 1;
                // This mirrors the up case. Moving index 0 down, or the second-to-last item down,
                // changes who is first or last.
                if (exerciseOrder == 0 || exerciseOrder == context.Exercises.Count - 2)
                {
                    context.ReloadExerciseButtonStates();
                }

                ExerciseList.ScrollTo(context.Exercises[exerciseOrder + 1], ScrollToPosition.MakeVisible, true);
                LogUtil.LogEvent("SetupExerciseDown");
            }
        }

        private void ExerciseDelete_OnClicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (await DisplayAlert(AppResources.Confirmation, AppResources.ConfirmDeleteExercise,
                    AppResources.OK, AppResources.Cancel))
                {
                    // The index is read only after the user confirms, inside the main-thread
                    // callback.
                    var exerciseOrder = (int) ((Button) sender).CommandParameter;
                    var context = (SecondSetupViewModel) BindingContext;
                    if (exerciseOrder >= 0 && exerciseOrder < context.Exercises.Count)
                    {
                        // The deleted round's total seconds are subtracted from the estimate
                        // before it is removed, while the item is still reachable.
                        context.AddEstTotalWorkoutSec(0, 0, context.Exercises[exerciseOrder].GetTotalSec() * -1);
                        context.Exercises.RemoveAt(exerciseOrder);
                        // Items after the removed one shift down by one. Deleting index 1 of 4
                        // renumbers the old 2 and 3 to 1 and 2.
                        for (var i = exerciseOrder; i < context.Exercises.Count; i++)
                        {
                            context.Exercises[i].ExerciseOrder = i;
                        }

                        context.NumOfExercises--;
                        // An index equal to Count after removal means the last item was deleted. A
                        // reload happens when the first or last item was removed, and is skipped
                        // once the list is empty.
                        if (context.Exercises.Count > 0 && (exerciseOrder == 0 ||
                                                            exerciseOrder == context.Exercises.Count))
                        {
                            context.ReloadExerciseButtonStates();
                        }

                        LogUtil.LogEvent("SetupExerciseDelete");
                    }
                }
            });
        }

        private void ExerciseEdit_OnClicked(object sender, EventArgs e)
        {
            var exerciseOrder = (int) ((Button) sender).CommandParameter;
            var context = (SecondSetupViewModel) BindingContext;
            if (exerciseOrder >= 0 && exerciseOrder < context.Exercises.Count)
            {
                // Stored for the EditNewExercise callback, which does not receive the index
                // itself.
                currentlyEditRoundOrder = exerciseOrder;
                Navigation.PushModalAsync(new NavigationPage(
                    new AddEditRoundPage(EditNewExercise, context.Exercises[exerciseOrder]))
                {
                    BarBackgroundColor = FormsConstants.Primary,
                    BarTextColor = Color.White
                });
            }
        }

        private void EstDurationInfo_OnClicked(object sender, EventArgs e)
        {
            var context = (SecondSetupViewModel) BindingContext;
            // The estimate page gets a snapshot of the warmup flag, the exercises and the current
            // estimate values.
            Navigation.PushAsync(new DurationEstimatePage(context.HasWarmupTime, context.Exercises,
                context.EstimateWarmupSec, context.EstimateNumOfSets, context.EstimateExerciseSec,
                context.EstimateTotalWorkoutDurationDisplay));
            LogUtil.LogEvent("DurationEstimateClick");
        }

        /// <summary>
        /// Copies the editor's fields onto the existing item in place, so the list keeps the same
        /// instance and its ExerciseOrder. The estimate is then adjusted by addExerciseSec exactly
        /// as the editor passes it.
        /// </summary>
        private void EditNewExercise(ExerciseViewModel selectedRound, int addExerciseSec)
        {
            var context = (SecondSetupViewModel) BindingContext;
            context.Exercises[currentlyEditRoundOrder].RoundName = selectedRound.RoundName;
            context.Exercises[currentlyEditRoundOrder].SetHr = selectedRound.SetHr;
            context.Exercises[currentlyEditRoundOrder].SetMin = selectedRound.SetMin;
            context.Exercises[currentlyEditRoundOrder].SetSec = selectedRound.SetSec;
            context.Exercises[currentlyEditRoundOrder].RestHr = selectedRound.RestHr;
            context.Exercises[currentlyEditRoundOrder].RestMin = selectedRound.RestMin;
            context.Exercises[currentlyEditRoundOrder].RestSec = selectedRound.RestSec;
            context.Exercises[currentlyEditRoundOrder].NoRest = selectedRound.NoRest;
            context.Exercises[currentlyEditRoundOrder].Note = selectedRound.Note;
            context.Exercises[currentlyEditRoundOrder].HasQuantityGoal = selectedRound.HasQuantityGoal;
            context.Exercises[currentlyEditRoundOrder].QuantityGoal = selectedRound.QuantityGoal;
            context.Exercises[currentlyEditRoundOrder].Unit = selectedRound.Unit;
            context.Exercises[currentlyEditRoundOrder].AutoMoveNextSet = selectedRound.AutoMoveNextSet;
            context.Exercises[currentlyEditRoundOrder].AutoMoveNextRest = selectedRound.AutoMoveNextRest;
            context.Exercises[currentlyEditRoundOrder].QuantityStepGoal = selectedRound.QuantityStepGoal;
            context.Exercises[currentlyEditRoundOrder].SetAnnouncementType = selectedRound.SetAnnouncementType;
            context.Exercises[currentlyEditRoundOrder].SetAnnouncement = selectedRound.SetAnnouncement;
            context.Exercises[currentlyEditRoundOrder].RestAnnouncement = selectedRound.RestAnnouncement;
            context.AddEstTotalWorkoutSec(0, 0, addExerciseSec);
        }

        private void NameInput_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry) sender;
            // Text longer than ENTRY_MAX_LENGTH is reverted to the previous value. The handler is
            // detached during the revert so that setting Text does not re-enter it.
            if (!string.IsNullOrWhiteSpace(e.NewTextValue) && e.NewTextValue.Length > Constants.ENTRY_MAX_LENGTH)
            {
                entry.TextChanged -= NameInput_OnTextChanged;
                entry.Text = e.OldTextValue;
                entry.TextChanged += NameInput_OnTextChanged;
            }
        }

        private void WarmupNote_OnClicked(object sender, EventArgs e)
        {
            var context = (SecondSetupViewModel) BindingContext;
            LogUtil.LogEvent("SecondSetupWarmupNote");
            // The note page starts from the view model's original warmup note string, and
            // SetWarmupNote receives the edited text.
            Navigation.PushModalAsync(new NavigationPage(new NotePage(AppResources.WarmupNote,
                context.GetOriginalWarmupNoteString(), SetWarmupNote))
            {
                BarBackgroundColor = FormsConstants.Primary,
                BarTextColor = Color.White
            });
        }

        /// <summary>
        /// The callback must return a Task. The update is synchronous, so an already-completed task
        /// is returned.
        /// </summary>
        private Task SetWarmupNote(string newNote)
        {
            var context = (SecondSetupViewModel) BindingContext;
            context.SetWarmupNote(newNote);
            return Task.FromResult(true);
        }
    }
}
