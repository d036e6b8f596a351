using FenbeVel.FitMate.Forms.Repositories;
using FenbeVel.FitMate.Forms.Resources;
using FenbeVel.FitMate.Forms.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FenbeVel.FitMate.Forms.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistoryPage : NoStatusBarPage
    {
        public HistoryPage()
        {
            InitializeComponent();
        }

		async void WorkoutHistoryList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (MainList.SelectedItem is WorkoutHistoryViewModel woHistory)
            {
                var historyPage = new HistoryDetailPage(woHistory);

                await Navigation.PushAsync(historyPage);
            }

            // de-selects the tapped item
            MainList.SelectedItem = null;
        }

        void ItemChecked(object sender, EventArgs e)
        {
            if (sender is CheckBox checkbox
                && checkbox?.BindingContext is WorkoutHistoryViewModel woHistory)
            {
                Task.Run(async () =>
                {
                    var originalHistory = woHistory.GetOriginalHistory();

                    var result = await stravaService.CreateActivity(originalHistory);

                    if (string.IsNullOrWhiteSpace(result))
                    {
                        originalHistory.HasStrava = true;

                        await DependencyService.Get<IWorkoutHistoryRepository>().UpdateHasStrava(originalHistory);

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            woHistory.StartTimeString += " (Strava)";
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            DisplayAlert(AppResources.Error, result, AppResources.OK);
                        });
                    }
                });
            }
        }
    }
}
