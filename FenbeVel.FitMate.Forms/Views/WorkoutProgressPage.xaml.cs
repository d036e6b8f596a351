/*
 * Shows a workout's progress through a WorkoutProgressViewModel, fed either with ready history
 * records or by loading data for a workout id; the toLoad flag defers that load to the first
 * OnAppearing and stops it from repeating.
 */
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using FenbeVel.FitMate.Forms.ViewModels;

namespace FenbeVel.FitMate.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WorkoutProgressPage : ContentPage
    {
        public WorkoutProgressPage(string workoutGlobalId)
        {
            InitializeComponent();
            // Loading waits for OnAppearing rather than running in the constructor.
            toLoad = true;
            this.workoutGlobalId = workoutGlobalId;
        }

        public WorkoutProgressPage(List<WorkoutHistoryViewModel> histories)
        {
            InitializeComponent();
            // The data is already supplied, so OnAppearing never loads.
            toLoad = false;
            ((WorkoutProgressViewModel)BindingContext).SetData(histories);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (toLoad)
            {
                ((WorkoutProgressViewModel)BindingContext).LoadData(workoutGlobalId);
                // Cleared so that later appearances keep the loaded data instead of reloading.
                toLoad = false;
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        bool toLoad;
        string workoutGlobalId;
    }
}
