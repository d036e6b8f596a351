/*
 * Part of the main page: it runs the view model's CopyExistingWorkout when an item is selected,
 * builds a list row template in code, looks up styles by key, and loads the page's XAML at run
 * time. The select handler does the copy on a thread-pool task. Then, on the main thread, it
 * refreshes the display properties, shows a toast naming the workout and sets the display mode
 * back to Main. Each row binds to its item's WorkoutName, Summary and GroupId, and its delete
 * button carries the GroupId as its command parameter.
 */
using FenbeVel.FitMate.Forms.Resources;
using System;
using System.Threading.Tasks;
using FenbeVel.FitMate.Forms.Models;
using FenbeVel.FitMate.Forms.Services;
using FenbeVel.FitMate.Forms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FenbeVel.FitMate.Forms.Views
{
    public partial class MainPage : NoStatusBarPage
    {
        private readonly static Xamarin.Forms.Color SpotifyColor = Xamarin.Forms.Color.FromHex("1DB954");
        public static bool ReloadPremium = false;
        private static bool trySync = false;

        /// <summary>
        /// If CopyExistingWorkout throws, the exception leaves this async void handler through the
        /// await, and none of the main-thread steps run.
        /// </summary>
        private async void OtherWorkoutSelect_OnClicked(object sender, EventArgs e)
        {
            var context = BindingContext as MainViewModel;
            await Task.Run(async () =>
            {
                await context.CopyExistingWorkout();
                // Task.Run completes once this action is posted, not once it has run; the
                // view-model changes inside must stay on the main thread because bound controls
                // react to them.
                Device.BeginInvokeOnMainThread(() =>
                {
                    context.ReloadDisplayProperties();
                    DependencyService.Get<IToastService>().Show($"{AppResources.Workout} \"{context.WorkoutName}\" {AppResources.CreatedNoCap}");
                    context.DisplayMode = MainDisplayMode.Main;
                });
            });
        }

        private DataTemplate CreateOtherWorkoutItemTemplate()
        {
            return new DataTemplate(() =>
            {
                // Xamarin.Forms uses a cell's Height only when its ListView has HasUnevenRows set.
                var cell = new ViewCell { Height = 72d };

                var grid = new Grid { Margin = new Thickness(0d, 5d, 15d, 0d) };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // The text takes the remaining width (star column 0), and the delete button gets a
                // fixed 34-unit column 1.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(34) });

                var textStack = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(15d, 0d, 0d, 0d)
                };

                var nameLabel = new Label
                {
                    Style = FindStyle("BasicBoldText"),
                    VerticalOptions = LayoutOptions.Center
                };
                nameLabel.SetBinding(Label.TextProperty, "WorkoutName");
                textStack.Children.Add(nameLabel);

                var summaryLabel = new Label
                {
                    Style = FindStyle("SmallNormalText"),
                    VerticalOptions = LayoutOptions.Center,
                    LineBreakMode = LineBreakMode.WordWrap
                };
                summaryLabel.SetBinding(Label.TextProperty, "Summary");
                textStack.Children.Add(summaryLabel);

                // Added without a column, so the text stack sits in column 0 by default.
                grid.Children.Add(textStack);

                // This is the ImageButton of this namespace, a Button subclass, which wins over
                // Xamarin.Forms.ImageButton here. That is why Button.CommandParameterProperty
                // applies below.
                var deleteButton = new ImageButton();
                deleteButton.Style = FindStyle("SmallImageBttn");
                deleteButton.SetValue(ImageButton.SourceProperty, ImageSource.FromFile("deletesmall"));
                deleteButton.SetValue(Grid.ColumnProperty, 1);
                deleteButton.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                deleteButton.Clicked += OtherWorkoutDelete_OnClicked;
                // No Command is set, so the parameter only carries data: the Clicked handler can
                // read the row's GroupId from the sender button's CommandParameter.
                deleteButton.SetBinding(Button.CommandParameterProperty, "GroupId");
                grid.Children.Add(deleteButton);

                cell.View = grid;
                return cell;
            });
        }

        /// <summary>
        /// Page resources win over application resources for the same key. A page entry that is not
        /// a Style gives null without trying the application's, and a key found in neither gives
        /// null.
        /// </summary>
        private Style FindStyle(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value as Style;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as Style;
            return null;
        }

        /// <summary>
        /// Loads the page's XAML into this instance, then fills the named fields. The lookups must
        /// follow LoadFromXaml, because that call creates the name scope they search.
        /// </summary>
        private void __InitComponentRuntime()
        {
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml((global::Xamarin.Forms.BindableObject)(this), typeof(global::FenbeVel.FitMate.Forms.Views.MainPage));
            MainGrid = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Grid>((global::Xamarin.Forms.Element)(this), "MainGrid");
            HourLabel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>((global::Xamarin.Forms.Element)(this), "HourLabel");
            Colon1Label = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>((global::Xamarin.Forms.Element)(this), "Colon1Label");
            Min1Label = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>((global::Xamarin.Forms.Element)(this), "Min1Label");
            Min2Label = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>((global::Xamarin.Forms.Element)(this), "Min2Label");
            Colon2Label = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>((global::Xamarin.Forms.Element)(this), "Colon2Label");
            Sec1Label = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>((global::Xamarin.Forms.Element)(this), "Sec1Label");
            Sec2Label = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>((global::Xamarin.Forms.Element)(this), "Sec2Label");
            Colon3Label = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>((global::Xamarin.Forms.Element)(this), "Colon3Label");
            TenthLabel = global::Xamarin.Forms.NameScopeExtensions.FindByName<global::Xamarin.Forms.Label>((global::Xamarin.Forms.Element)(this), "TenthLabel");
        }
    }
}
