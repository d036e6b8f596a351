/*
 * Shows a workout list backed by the view model that the XAML sets as its binding context. The
 * constructor stores how the page was reached, and that origin is passed on to the setup page.
 * Data reloads each time the page appears. Deletion asks for confirmation first.
 */
using System;
using FenbeVel.FitMate.Forms.Resources;
using FenbeVel.FitMate.Forms.Utils;
using FenbeVel.FitMate.Forms.ViewModels;
using FenbeVel.FitMate.Forms.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FenbeVel.FitMate.Forms.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WorkoutSelectionPage : ContentPage
	{
		public WorkoutSelectionPage(WorkoutSetupPageOrigin origin)
		{
			InitializeComponent();

			// The cast depends on InitializeComponent having already set BindingContext from the
			// XAML.
			var model = (WorkoutSelectionViewModel)BindingContext;

            NavigationPage.SetBackButtonTitle(this, string.Empty);

            model.Origin = origin;
			// The back button is hidden only when the page is reached after a deletion.
			NavigationPage.SetHasBackButton(this, origin != WorkoutSetupPageOrigin.WorkoutSelectionAfterDeletion);
		}


        protected override void OnAppearing()
        {
	        base.OnAppearing();
			var model = (WorkoutSelectionViewModel)BindingContext;
			// Reloading here also refreshes the list on return from a pushed setup page.
			model.LoadData();
        }


		private void Add_OnClicked(object sender, EventArgs e)
		{
			var model = (WorkoutSelectionViewModel)BindingContext;
            Navigation.PushAsync(new SecondSetupPage(model.Origin));
		}


		private void WorkoutDelete_OnClicked(object sender, EventArgs e)
		{
			Device.BeginInvokeOnMainThread(async () =>
			{
				var result = await DisplayAlert(AppResources.Confirmation, AppResources.ConfirmDeleteWorkout, AppResources.OK, AppResources.Cancel);

				if (result)
				{
					// CommandParameter must be a boxed int, or this cast throws.
					var groupId = (int)((Button)sender).CommandParameter;
					var model = (WorkoutSelectionViewModel)BindingContext;

                    model.DeleteWorkout(groupId);
				}
			});
		}
	}
}
