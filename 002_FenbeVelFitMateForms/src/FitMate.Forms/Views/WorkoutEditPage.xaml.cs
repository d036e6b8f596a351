using System;
using FenbeVel.FitMate.Forms.Model;
using FenbeVel.FitMate.Forms.Model.Clean;
using FenbeVel.FitMate.Forms.Utils;
using FenbeVel.FitMate.Forms.ViewModels;
using Microsoft.AppCenter.Analytics;
using Syncfusion.Data.Extensions;
using Syncfusion.XForms.PopupLayout;
using Xamarin.Forms;
using Syncfusion.XForms.TabView;

namespace FenbeVel.FitMate.Forms.Views
{
    [PageMetadata(Csv.WorkoutEditPageName, Csv.WorkoutGroup)]
    public partial class WorkoutEditPage : ContentPage
    {
        public WorkoutEditPage()
        {
            InitializeComponent();
        }

        private void ExerciseUp_OnClicked(object sender, EventArgs e)
        {
            Analytics.TrackEvent(TrackingEvents.WorkoutEditExUotClick);
            var vm = (WorkoutEditViewModel) this.BindingContext;
            vm.MoveUpCommand.Execute(((Button) sender).CommandParameter);
        }

        private void ExerciseDown_OnClicked(object sender, EventArgs e)
        {
            Analytics.TrackEvent(TrackingEvents.WorkoutEditExDotClick);
            var vm = (WorkoutEditViewModel) this.BindingContext;
            vm.MoveDownCommand.Execute(((Button) sender).CommandParameter);
        }

        private void ExerciseEdit_OnClicked(object sender, EventArgs e) {
            Analytics.TrackEvent(TrackingEvents.WorkoutEditExEditClick);
            var vm = (WorkoutEditViewModel) this.BindingContext;
            vm.GoTapCommand.Execute(((Button) sender).CommandParameter);
            
        }

        private void ExerciseDelete_OnClicked(object sender, EventArgs e) {
            Analytics.TrackEvent(TrackingEvents.WorkoutEditExDeleteClick);
            var vm = (WorkoutEditViewModel) this.BindingContext;
            vm.DeleteExerciseCommand.Execute(((Button) sender).CommandParameter);
        }
    }
}
