/*
 * Shows the workout history page, with a week list and a main list, and routes taps to other
 * pages, deletion, warmup notes, progress charts and Strava upload. Each history item's button
 * carries an underscore-separated CommandParameter. Its first part indexes
 * HistoryViewModel.Workouts, its first two parts go to deletion, its third is passed to
 * GetHistories, and its fourth is the action sheet title. The page keeps no list data of its own:
 * it casts BindingContext to HistoryViewModel and forwards work to it. For a note edit, the chosen
 * index is stored in a field so the save callback given to NotePage later writes to the same
 * entry.
 */
using System;
using System.Threading.Tasks;
using FenbeVel.BaseFormsLibrary.Utils;
using FenbeVel.FitMate.Forms.Models;
using FenbeVel.FitMate.Forms.Repositories;
using FenbeVel.FitMate.Forms.Resources;
using FenbeVel.FitMate.Forms.Services;
using FenbeVel.FitMate.Forms.Utils;
using FenbeVel.FitMate.Forms.ViewModels;
using Microsoft.AppCenter.Analytics;
using Syncfusion.XForms.TabView;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FenbeVel.FitMate.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HistoryPage : NoStatusBarPage
    {
        /// <summary>
        /// Set by Note_OnClicked before NotePage opens and read by UpdateWarmupNote when the note
        /// is saved, so only one note edit is tracked at a time.
        /// </summary>
        private int currentNoteEditIndex;

        private readonly IStravaService stravaService;

        public HistoryPage()
        {
            InitializeComponent();
            WeekList.ItemTemplate = new DataTemplate(LoadWeekTemplate);
            MainList.ItemTemplate = CreateHistoryItemTemplate();

            Title = AppResources.History;
            NavigationPage.SetBackButtonTitle(this, string.Empty);
            NavigationPage.SetHasBackButton(this, false);
            ((HistoryViewModel)BindingContext).InitData();

            stravaService = DependencyService.Get<IStravaService>();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            var viewModel = (HistoryViewModel) BindingContext;
            // Runs each time the page becomes visible, including on return from pages pushed from
            // here, so any earlier selection is cleared and the calendar is reloaded.
            viewModel.SelectedWorkout = null;
            viewModel.LoadCalendar(true);
        }

        void Main_OnClicked(object sender, EventArgs e)
        {
            LogUtil.LogEvent("HistoryToMain");
            Navigation.PushAsync(new MainPage());
        }

        void Settings_OnClicked(object sender, EventArgs e)
        {
            LogUtil.LogEvent("HistoryToSettings");
            Navigation.PushAsync(new SettingsPage());
        }

        void Highscore_OnClicked(object sender, EventArgs e)
        {
            LogUtil.LogEvent("HistoryToHighscore");
            Navigation.PushAsync(new HighscorePage());
        }

        void Export_OnClicked(object sender, EventArgs e)
        {
            LogUtil.LogEvent("HistoryToExport");
            Navigation.PushAsync(new ExportPage());
        }

        private async Task DeleteWorkout_OnClicked(string[] indices)
        {
            var answer = await DisplayAlert(AppResources.Confirmation, AppResources.ConfirmDeleteWorkoutHistory,
                AppResources.OK, AppResources.Cancel);

            // The workout is deleted only if the user confirms; both index parts go through
            // int.Parse, which throws on non-numeric text.
            if (answer)
            {
                ((HistoryViewModel)BindingContext).DeleteWorkoutHistory(int.Parse(indices[0]),
                    int.Parse(indices[1]));
            }
        }

        void Popup_OnClicked(object sender, EventArgs e)
        {
            if (!(sender is Button button)) return;
            if (!(button.CommandParameter is string indexString) ||
                string.IsNullOrWhiteSpace(indexString)) return;
            // For example, "3_1_abc_Title" splits into four parts, and "Title" becomes the sheet
            // title. If the title itself contains an underscore, only the text before it lands in
            // indices[3].
            var indices = indexString.Split('_');
            // Taps with fewer than four parts are ignored, because indices[3] is read as the sheet
            // title.
            if (indices.Length < 4) return;
            Device.BeginInvokeOnMainThread(async () =>
            {
                var woIndex = int.Parse(indices[0]);
                var vm = (HistoryViewModel) BindingContext;
                string action;
                // The upload option is left out only when the index is in range and the history
                // already has HasStrava set. An out-of-range index still gets the option, but the
                // upload branch checks the range again.
                if (woIndex < vm.Workouts.Count && vm.Workouts[woIndex].GetOriginalHistory().HasStrava)
                    action = await DisplayActionSheet(indices[3], AppResources.Cancel, AppResources.Delete,
                        AppResources.WorkoutProgress, AppResources.Note, AppResources.Details);
                else
                    action = await DisplayActionSheet(indices[3], AppResources.Cancel, AppResources.Delete,
                        AppResources.WorkoutProgress, AppResources.Note, AppResources.Details,
                        AppResources.UploadToStrava);

                // Choices are matched against the localized resource strings. Cancel or dismissing
                // the sheet matches no branch, so nothing happens.
                if (action == AppResources.WorkoutProgress)
                {
                    await WorkoutProgress_OnClicked(indices);
                }
                else if (action == AppResources.Note)
                {
                    Note_OnClicked(indices);
                }
                else if (action == AppResources.Delete)
                {
                    await DeleteWorkout_OnClicked(indices);
                }
                else if (action == AppResources.Details)
                {
                    if (woIndex < vm.Workouts.Count)
                    {
                        Navigation.PushAsync(new RoundHistoryPage(vm.Workouts[woIndex]));
                    }
                }
                else if (action == AppResources.UploadToStrava)
                {
                    if (woIndex < vm.Workouts.Count)
                    {
                        CreateStravaActivity(vm.Workouts[woIndex]);
                    }
                }
            });
        }

        private void CreateStravaActivity(WorkoutHistoryViewModel woHistory)
        {
            // The upload runs on the thread pool, and every UI change below is sent back to the
            // main thread.
            Task.Run(async () =>
            {
                var originalHistory = woHistory.GetOriginalHistory();

                var result = await stravaService.CreateActivity(originalHistory);

                // An empty or whitespace result means success; any other text is shown to the user
                // as the error message.
                if (string.IsNullOrWhiteSpace(result))
                {
                    // The flag is set in memory, then saved, then shown in the list: for example,
                    // "08:00" becomes "08:00 (Strava)".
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

        private async Task WorkoutProgress_OnClicked(string[] indices)
        {
            var navigation = Navigation;
            var workouts = await ((HistoryViewModel) BindingContext).GetHistories(indices[2]);
            navigation.PushAsync(new WorkoutProgressPage(workouts));
        }

        private void Note_OnClicked(string[] indices)
        {
            currentNoteEditIndex = int.Parse(indices[0]);
            var workoutHistoryViewModel = ((HistoryViewModel) BindingContext)
                .GetWorkoutHistoryViewModel(currentNoteEditIndex);

            // Returns without opening a page when the view model has no entry for this index.
            if (workoutHistoryViewModel == null) return;

            // NotePage receives a title, the current warmup note and UpdateWarmupNote as its save
            // callback. It is wrapped in a NavigationPage so the modal has its own bar in the app
            // colours.
            Navigation.PushModalAsync(new NavigationPage(new NotePage(
                AppResources.WorkoutHistoryWarmupNote,
                workoutHistoryViewModel.WarmupNote,
                UpdateWarmupNote))
            {BarBackgroundColor = FormsConstants.Primary, BarTextColor = Color.White});
        }

        private async Task UpdateWarmupNote(string newNote)
        {
            await ((HistoryViewModel)BindingContext).UpdateHistoryWarmupNote(currentNoteEditIndex, newNote);
        }
    }
}
