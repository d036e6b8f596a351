/*
 * Shows one exercise's progress: the constructor keeps the exercise id and creates the view model,
 * and every appearance asks that view model to load data for the id.
 */
using FenbeVel.FitMate.Forms.ViewModels;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FenbeVel.FitMate.Forms.Views
{
    public partial class ExerciseProgressPage : ContentPage
    {
        private string exerciseGlobalId;

        public ExerciseProgressPage(string exerciseGlobalId)
        {
            InitializeComponent();

            BindingContext = new ExerciseProgressViewModel(Acr.UserDialogs.UserDialogs.Instance);
            this.exerciseGlobalId = exerciseGlobalId;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on a thread-pool task without awaiting, so OnAppearing returns at once and the
            // load repeats on each reappearance.
            Task.Run(async () => await ((ExerciseProgressViewModel)BindingContext).LoadData(exerciseGlobalId));
        }
    }
}
