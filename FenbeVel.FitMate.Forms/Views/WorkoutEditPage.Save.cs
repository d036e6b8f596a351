/*
 * Checks that the workout has a warmup or at least one exercise, and a name. If either check
 * fails, it shows an alert and stops; otherwise it commits, clears the dirty flag and leaves the
 * page.
 */
using FenbeVel.FitMate.Forms.ViewModels;
using Syncfusion.DataSource;
using System;
using System.Linq;
using System.Threading.Tasks;
using FenbeVel.FitMate.Forms.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FenbeVel.FitMate.Forms.Views
{
    /// <summary>
    /// Workout Edit Render
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WorkoutEditPage : ContentPage
    {
        private async Task Save()
        {
            var context = BindingContext as WorkoutEditViewModel;
            // A workout with a warmup passes this check even with zero exercises.
            if (!context.HasWarmupTime && context.NumOfExercises == 0)
            {
                await DisplayAlert(
                    AppResources.Error,
                    AppResources.WorkoutWithoutWarmupNeedAtLeastOne,
                    AppResources.OK);
                return;
            }
            if (string.IsNullOrEmpty(NameInput.Text))
            {
                await DisplayAlert(
                    AppResources.Error,
                    AppResources.WorkoutNameCantBeEmpty,
                    AppResources.OK);
                // Moves focus back to the empty name field so it can be filled in.
                NameInput.Focus();
                return;
            }

            await context.CommitChange();
            // Runs only after the awaited commit has finished.
            context.ResetIsDirty();
            // Popping the page and stopping the indicator are UI work, so they are queued on the
            // main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                Navigation.PopAsync();
                BusyIndicator.IsRunning = false;
            });
        }
    }
}
