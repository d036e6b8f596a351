/*
 * A modal page for adding or editing an exercise. Its controls bind to an AddEditRoundViewModel.
 * On OK it checks the input, builds a new ExerciseViewModel from the view model and two pickers,
 * and passes it to a callback from the caller along with a change in total seconds. When an
 * existing exercise is given, the view model is first filled from it. The set time, rest time and
 * note are edited on separate modal pages, which write their results back into the view model
 * through callbacks. A name-edit display mode shows a second name entry with suggestions. A
 * MessagingCenter subscription, held only while the page is visible, lets the view model take
 * focus away from both name entries.
 */
using System;
using System.Collections.Generic;
using FenbeVel.BaseFormsLibrary.Utils;
using FenbeVel.FitMate.Forms.Models;
using FenbeVel.FitMate.Forms.Resources;
using FenbeVel.FitMate.Forms.Utils;
using FenbeVel.FitMate.Forms.ViewModels;
using Xamarin.Forms;

namespace FenbeVel.FitMate.Forms.Views
{
    public partial class AddEditRoundPage : ContentPage
    {
        /// <summary>
        /// The exercise being edited, or null when adding. On commit, its ExerciseId is copied and
        /// its total seconds are subtracted from the difference.
        /// </summary>
        private readonly ExerciseViewModel selectedRound;
        /// <summary>
        /// Receives the built exercise and the change in seconds. When it is null, OK only closes
        /// the page.
        /// </summary>
        private readonly Action<ExerciseViewModel, int> commitAction;

        public AddEditRoundPage(Action<ExerciseViewModel, int> commitAction = null, ExerciseViewModel exercise = null)
        {
            selectedRound = exercise;
            InitializeComponent();
            if (exercise == null)
            {
                Title = AppResources.NewExercise;
            }
            else
            {
                // BindingContext is created by InitializeComponent, so the view model can only be
                // filled after that call. Only edits fill it; a new exercise keeps the view
                // model's defaults.
                Title = AppResources.EditExercise;
                ((AddEditRoundViewModel)BindingContext).Initialize(selectedRound);
            }
            this.commitAction = commitAction;
            NavigationPage.SetBackButtonTitle(this, string.Empty);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The subscription is removed in OnDisappearing, so the view model's message reaches
            // the page only while it is on screen.
            MessagingCenter.Subscribe<AddEditRoundViewModel>(this, "RoundNameUnfocused", UnfocusEntries, null);
        }

        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<AddEditRoundViewModel>(this, "RoundNameUnfocused");
            base.OnDisappearing();
        }

        private void Cancel_OnClicked(object sender, EventArgs e)
        {
            Navigation.PopModalAsync();
        }
        
        private void OK_OnClicked(object sender, EventArgs e)
        {
            var context = (AddEditRoundViewModel)BindingContext;
            // The goal check comes first. If the goal is zero and the name is also empty, only the
            // goal error is shown.
            if (context.HasQuantityGoal && context.QuantityGoal == 0)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert(AppResources.Error, AppResources.YourExerciseGoalCantBeZero, AppResources.OK);
                });
                return;
            }
            if (string.IsNullOrWhiteSpace(context.NewRoundName))
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert(AppResources.Error, AppResources.ExerciseNameCantBeEmpty, AppResources.OK);
                    // After the alert is closed, the page switches to name-edit mode and focuses
                    // the entry, so the user can type a name straight away.
                    NameInput_Focused(null, null);
                });
                return;
            }

            // The pop is not awaited. The callback below runs while the page is still being
            // dismissed.
            Navigation.PopModalAsync();
            if (commitAction != null)
            {
                var exercise = new ExerciseViewModel
                {
                    RoundName = context.NewRoundName.Trim(), 
                    SetHr = context.SetHour, 
                    SetMin = context.SetMin, 
                    SetSec = context.SetSec, 
                    RestHr = context.RestHour, 
                    RestMin = context.RestMin, 
                    RestSec = context.RestSec, 
                    NoRest = context.NoRest, 
                    Note = context.GetOriginalNoteString(),
                    HasQuantityGoal = context.HasQuantityGoal, 
                    Unit = context.QuantityUnit, 
                    QuantityGoal = context.QuantityGoal, 
                    AutoMoveNextSet = context.AutoMoveNextSet, 
                    AutoMoveNextRest = context.AutoMoveNextRest,
                    QuantityStepGoal = QuantityStepPicker.SelectedIndex * 5,
                    RestAnnouncement = RestAnnouncePicker.SelectedIndex * 30
                };

                // This compares the localized display text of the selected option. Any text other
                // than the three known options falls through to a time announcement every 60
                // seconds. The quantity-step branch reuses the step goal, which is the picker
                // index times 5; for example, index 3 gives 15.
                if (context.SetAnnounce == AppResources.EndOfEachStep)
                {
                    exercise.SetAnnouncementType = ExerciseSetAnnouncementType.QuantityStep;
                    exercise.SetAnnouncement = exercise.QuantityStepGoal;
                }
                else if (context.SetAnnounce == AppResources.None)
                {
                    exercise.SetAnnouncementType = ExerciseSetAnnouncementType.None;
                    exercise.SetAnnouncement = 0;
                }
                else
                {
                    exercise.SetAnnouncementType = ExerciseSetAnnouncementType.Time;
                    if (context.SetAnnounce == AppResources.Every30Secs)
                    {
                        exercise.SetAnnouncement = 30;
                    }
                    else
                    {
                        exercise.SetAnnouncement = 60;
                    }
                }
                
                // For an edit, the difference is the new total minus the old one; for example, 300
                // − 240 = 60. For a new exercise it is the full total.
                var diff = exercise.GetTotalSec();
                if (selectedRound != null)
                {
                    exercise.ExerciseId = selectedRound.ExerciseId;
                    diff -= selectedRound.GetTotalSec();
                }
                commitAction.Invoke(exercise, diff);

                // The logged action is the callback's method name, so the log shows which caller
                // committed the exercise.
                LogUtil.LogEvent("ExerciseName", new Dictionary<string, string>{{"Action", commitAction.Method?.Name}, {"Name", exercise.RoundName}});
            }
        }

        private void SetTime_OnClicked(object sender, EventArgs e)
        {
            var context = (AddEditRoundViewModel)BindingContext;
            // Only the minutes and seconds are passed to the picker, and SetSetTime ignores the
            // hour it gets back.
            Navigation.PushModalAsync(new NavigationPage(new TimePickerPage(ProgressType.Set, new [] {context.SetMin, context.SetSec}, SetSetTime))
            {
                BarBackgroundColor = FormsConstants.Primary, BarTextColor = Color.White
            });
        }

        private void RestTime_OnClicked(object sender, EventArgs e)
        {
            var context = (AddEditRoundViewModel)BindingContext;
            Navigation.PushModalAsync(new NavigationPage(new TimePickerPage(ProgressType.Rest, new [] {context.RestMin, context.RestSec}, SetRestTime))
            {
                BarBackgroundColor = FormsConstants.Primary, BarTextColor = Color.White
            });
        }

        /// <summary>
        /// The hour is dropped here. Minutes and seconds are handed to the view model, which
        /// applies them itself, while the rest time sets its three fields directly below.
        /// </summary>
        private void SetSetTime(string hour, string min, string sec)
        {
            var context = (AddEditRoundViewModel)BindingContext;
            context.SetSetTime(min, sec);
        }

        private void SetRestTime(string hour, string min, string sec)
        {
            var context = (AddEditRoundViewModel)BindingContext;
            context.RestHour = hour;
            context.RestMin = min;
            context.RestSec = sec;
        }

        private void NameInput_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var entry = (Entry)sender;
            // Text longer than the limit is replaced with the previous text. The handler is
            // detached while the text is reset so that setting Text does not run this method
            // again. Whitespace-only text is never reverted.
            if (!string.IsNullOrWhiteSpace(e.NewTextValue) && e.NewTextValue.Length > Constants.ENTRY_MAX_LENGTH)
            {
                entry.TextChanged -= NameInput_OnTextChanged;
                entry.Text = e.OldTextValue;
                entry.TextChanged += NameInput_OnTextChanged;
            }
        }

        private void Note_OnClicked(object sender, EventArgs e)
        {
            var context = (AddEditRoundViewModel)BindingContext;
            LogUtil.LogEvent("ExerciseEditNote");
            Navigation.PushModalAsync(new NavigationPage(new NotePage(AppResources.ExerciseNote, context.GetOriginalNoteString(), SetNote))
            {
                BarBackgroundColor = FormsConstants.Primary, BarTextColor = Color.White
            });
        }

        /// <summary>
        /// NotePage expects a callback that returns a Task. The note is set at once, so a completed
        /// task is returned.
        /// </summary>
        private System.Threading.Tasks.Task SetNote(string newNote)
        {
            ((AddEditRoundViewModel)BindingContext).NoteString = newNote;
            return System.Threading.Tasks.Task.FromResult(true);
        }

        #region Name Edit

        private void NameInput_Focused(object sender, FocusEventArgs e)
        {
            var context = (AddEditRoundViewModel)BindingContext;
            context.DisplayMode = AddEditRoundDisplayMode.NameEdit;
            
            // Focus and the suggestion update are posted to the main thread, so they run after the
            // display-mode change has been applied.
            Device.BeginInvokeOnMainThread(() =>
            {
                NameEditInput.Focus();
                context.CalculateSuggestion();
            });
        }

        private void NameEditInput_Completed(object sender, EventArgs e)
        {
            NameEditUnFocus();
        }

        /// <summary>
        /// Pressing Completed, losing focus and pressing back all return to the main display mode
        /// through this method.
        /// </summary>
        private void NameEditUnFocus()
        {
            ((AddEditRoundViewModel)BindingContext).DisplayMode = AddEditRoundDisplayMode.Main;
        }

        private void NameEditInput_Unfocused(object sender, FocusEventArgs e)
        {
            NameEditUnFocus();
        }

        private void NameEditBack_OnClicked(object sender, EventArgs e)
        {
            NameEditUnFocus();
        }
        
        private void NameEditInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            ((AddEditRoundViewModel)BindingContext).CalculateSuggestion();
            // Suggestions are updated on every keystroke. The edit entry then gets the same length
            // limit as the main name entry.
            NameInput_OnTextChanged(sender, e);
        }
        
        #endregion

        /// <summary>
        /// Runs when the view model sends "RoundNameUnfocused" and removes focus from both name
        /// entries.
        /// </summary>
        private void UnfocusEntries(AddEditRoundViewModel obj)
        {
            NameInput.Unfocus();
            NameEditInput.Unfocus();
        }
    }
}
