/*
 * Builds the list cell for one exercise row: a bordered frame holding a round-name label, a
 * summary label and a row of four image buttons (up, down, edit, delete). Labels and enabled
 * states bind to the row's binding context. Each button's click goes to a handler on the owning
 * page, and each button also has ExerciseOrder bound to a command-parameter property. Styles and
 * colors are looked up by key, first in the page's resources and then in the application's.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace FenbeVel.FitMate.Forms.Views
{
	public partial class SecondSetupPage : ContentPage
	{
		/// <summary>
		/// A new template object is built on every call, with the page as both the owner of the
		/// click handlers and the only resource scope searched before the application.
		/// </summary>
		private object LoadExerciseTemplate () => new ExerciseTemplate { root = this, parentValues = new object[] { this } }.LoadDataTemplate ();

		private sealed partial class ExerciseTemplate {
			/// <summary>
			/// Must be set before LoadDataTemplate runs, because the click handlers are subscribed
			/// through it.
			/// </summary>
			internal SecondSetupPage root;
			/// <summary>
			/// Searched in array order, so the first element holding a key wins over later ones and
			/// over the application resources.
			/// </summary>
			internal object[] parentValues;

			internal object LoadDataTemplate ()
			{
				var cell = new ViewCell ();
				cell.Height = 123;

				var frame = new Frame ();
				frame.Margin = new Thickness (10, 5, 10, 5);
				frame.BorderColor = (Color)FindResource ("SecondaryBg");
				frame.CornerRadius = 5f;
				frame.HasShadow = false;
				frame.Padding = new Thickness (0);

				var stack = new StackLayout ();
				stack.Orientation = StackOrientation.Vertical;

				var roundLabel = new Label ();
				roundLabel.SetBinding (Label.TextProperty, new Binding ("RoundName"));
				roundLabel.Style = (Style)FindResource ("BasicBoldText");
				roundLabel.Margin = new Thickness (10, 5, 10, 0);
				stack.Children.Add (roundLabel);

				var summaryLabel = new Label ();
				summaryLabel.SetBinding (Label.TextProperty, new Binding ("ExerciseSummary"));
				summaryLabel.Style = (Style)FindResource ("BasicNormalText");
				summaryLabel.Margin = new Thickness (10, 0, 10, 0);
				stack.Children.Add (summaryLabel);

				var grid = new Grid ();
				grid.Margin = new Thickness (10, 10, 10, 5);
				grid.RowSpacing = 0;
				grid.ColumnSpacing = 0;
				// One 34-unit row and four equal star columns give each button a quarter of the
				// width. The up button sets no column, so it stays in the default column 0.
				grid.RowDefinitions.Add (new RowDefinition { Height = new GridLength (34) });
				grid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });
				grid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });
				grid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });
				grid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });

				var upButton = new ImageButton ();
				upButton.Style = (Style)FindResource ("SmallImageBttn");
				upButton.SetValue (ImageButton.SourceProperty, ImageSource.FromFile ("upsmall"));
				upButton.SetValue (ImageButton.DisabledSourceProperty, ImageSource.FromFile ("upsmalldisable"));
				// Bound one way from CanUp, so the button follows the item's state and shows the
				// disabled image when the item cannot move up.
				upButton.SetBinding (VisualElement.IsEnabledProperty, new Binding ("CanUp", BindingMode.OneWay));
				upButton.HorizontalOptions = LayoutOptions.Center;
				upButton.Clicked += root.ExerciseUp_OnClicked;
				upButton.SetBinding (Button.CommandParameterProperty, new Binding ("ExerciseOrder"));
				grid.Children.Add (upButton);

				var downButton = new ImageButton ();
				downButton.Style = (Style)FindResource ("SmallImageBttn");
				downButton.SetValue (ImageButton.SourceProperty, ImageSource.FromFile ("downsmall"));
				downButton.SetValue (ImageButton.DisabledSourceProperty, ImageSource.FromFile ("downsmalldisable"));
				downButton.SetBinding (VisualElement.IsEnabledProperty, new Binding ("CanDown", BindingMode.OneWay));
				Grid.SetColumn (downButton, 1);
				downButton.HorizontalOptions = LayoutOptions.Center;
				downButton.Clicked += root.ExerciseDown_OnClicked;
				downButton.SetBinding (Button.CommandParameterProperty, new Binding ("ExerciseOrder"));
				grid.Children.Add (downButton);

				// Unlike the up and down buttons, this button has no IsEnabled binding and no
				// disabled image, so it stays enabled for every row.
				var editButton = new ImageButton ();
				editButton.Style = (Style)FindResource ("SmallImageBttn");
				editButton.SetValue (ImageButton.SourceProperty, ImageSource.FromFile ("editsmall"));
				Grid.SetColumn (editButton, 2);
				editButton.HorizontalOptions = LayoutOptions.Center;
				editButton.Clicked += root.ExerciseEdit_OnClicked;
				editButton.SetBinding (Button.CommandParameterProperty, new Binding ("ExerciseOrder"));
				grid.Children.Add (editButton);

				var deleteButton = new ImageButton ();
				deleteButton.Style = (Style)FindResource ("SmallImageBttn");
				deleteButton.SetValue (ImageButton.SourceProperty, ImageSource.FromFile ("deletesmall"));
				deleteButton.SetValue (ImageButton.DisabledSourceProperty, ImageSource.FromFile ("deletesmalldisable"));
				Grid.SetColumn (deleteButton, 3);
				deleteButton.HorizontalOptions = LayoutOptions.Center;
				deleteButton.Clicked += root.ExerciseDelete_OnClicked;
				deleteButton.SetBinding (Button.CommandParameterProperty, new Binding ("ExerciseOrder"));
				grid.Children.Add (deleteButton);

				stack.Children.Add (grid);
				frame.Content = stack;
				cell.View = frame;
				return cell;
			}

			private object FindResource (string key)
			{
				// Only elements that are VisualElements with a non-null Resources dictionary are
				// checked. With the single page entry, only the page's own dictionary is searched.
				foreach (var parent in parentValues) {
					if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue (key, out var value))
						return value;
				}
				if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue (key, out var appValue))
					return appValue;
				// A missing or misspelled key throws while the cell is being built, instead of
				// leaving a null style or color.
				throw new KeyNotFoundException ("StaticResource not found for key " + key);
			}
		}
	}
}
