/*
 * Builds a page that marks the current training order in its view model and passes along the
 * callback that receives the user's chosen order.
 */
using System;
using FenbeVel.FitMate.Forms.Models;
using FenbeVel.FitMate.Forms.Resources;
using FenbeVel.FitMate.Forms.ViewModels;
using Xamarin.Forms;

namespace FenbeVel.FitMate.Forms.Views
{
	public partial class ExerciseOrderSelectionPage : ContentPage
    {
		public ExerciseOrderSelectionPage(ExerciseTrainingOrder currentSelection, Action<ExerciseTrainingOrder> commitAction)
        {
            InitializeComponent();

			Title = AppResources.ExerciseOrderCap;

			var viewModel = (ExerciseOrderSelectionViewModel)BindingContext;
			// The enum value is used directly as a list index, so ExerciseOrders must follow the
			// enum's numeric order, and a value past the list's end throws.
			viewModel.ExerciseOrders[(int)currentSelection].IsCurrentSelection = true;
			viewModel.CommitAction = commitAction;
			NavigationPage.SetBackButtonTitle(this, string.Empty);
        }
    }
}
