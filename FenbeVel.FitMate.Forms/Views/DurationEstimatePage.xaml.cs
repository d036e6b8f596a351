/*
 * Fills the page's view model with precomputed workout duration figures, formatting the second
 * counts as short strings and passing the total through unchanged.
 */
using FenbeVel.FitMate.Forms.ViewModels;
using FenbeVel.FitMate.Forms.Utils;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FenbeVel.FitMate.Forms.Views {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DurationEstimatePage : ContentPage {
		public DurationEstimatePage(bool hasWarmupTime, ObservableCollection<ExerciseViewModel> exercises, int estimateWarmupSec, int estimateNumOfSets, int estimateExerciseSec, string totalDisplay) {
			InitializeComponent();

			// Must run after InitializeComponent; the cast throws if BindingContext is not a
			// DurationEstimateViewModel.
			var viewModel = (DurationEstimateViewModel)BindingContext;
			viewModel.Exercises = exercises;
			// Without warmup, "-" is shown and estimateWarmupSec is ignored.
			viewModel.WarmupDuration = hasWarmupTime ? DateTimeUtil.TotalSecToShortenString(estimateWarmupSec) : "-";
			viewModel.NumOfWorkoutSets = estimateNumOfSets.ToString();
			viewModel.DurationPerSet = DateTimeUtil.TotalSecToShortenString(estimateExerciseSec);
			viewModel.TotalDuration = totalDisplay;
		}
	}
}
