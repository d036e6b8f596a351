using FenbeVel.BaseFormsLibrary.Utils;
using FenbeVel.FitMate.Forms.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FenbeVel.FitMate.Forms.Views
{
    public partial class SecondSetupPage : ContentPage
    {
        async void OnSaveClicked(object sender, EventArgs e)
        {
            var context = (SecondSetupViewModel)BindingContext;

            if (ExerciseList.ItemsSource.Cast<ExerciseViewModel>().All(item => !item.IsWarmup))
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert(Resources.AppResources.Error, Resources.AppResources.WorkoutWithoutWarmupNeedAtLeastOne, Resources.AppResources.OK);
                });
                return;
            }

            if (string.IsNullOrWhiteSpace(NameInput.Text))
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert(Resources.AppResources.Error, Resources.AppResources.WorkoutNameCantBeEmpty, Resources.AppResources.OK);
                    NameInput.Focus();
                });
                return;
            }

            await SaveWorkout();

            async Task SaveWorkout()
            {
                await context.Commit();
                context.ResetIsDirty();

                Device.BeginInvokeOnMainThread(() =>
                {
                    BusyIndicator.IsRunning = false;

                    Navigation.PushAsync(new MainPage());
                    Navigation.RemovePage(this);

                    LogUtil.LogEvent("SetupDone", null, true);
                });
            }
        }
    }
}
