/*
 * Builds, in code, the row template for the page's history list. Each row is a two-column grid:
 * the wide left column stacks a title line (workout name, note text, watch icon), a start time and
 * a summary, and the fixed right column holds a details image button. Every view is bound by
 * property name to the row's binding context. Styles and the converter come from resources looked
 * up by key, and button taps go to the page's Popup_OnClicked handler.
 */
using Syncfusion.ListView.XForms;
using FenbeVel.FitMate.Forms.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FenbeVel.FitMate.Forms.Utils;
using mt = MarcTron.Plugin.Controls;

namespace FenbeVel.FitMate.Forms.Views
{
    public partial class HistoryPage : NoStatusBarPage
    {
        /// <summary>
        /// The returned DataTemplate runs its factory each time a row is created, so every row gets
        /// its own controls and bindings instead of sharing one instance.
        /// </summary>
        private DataTemplate CreateHistoryItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Padding = new Thickness(15, 5, 10, 5),
                    RowSpacing = 0,
                    ColumnSpacing = 0
                };
                // A single auto-height row lets the cell grow with wrapped name and summary text,
                // and the star column takes all the width left after the 34-unit button column.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(34) });

                var textStack = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Spacing = 0
                };

                var titleStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 0,
                    Margin = new Thickness(0, 5, 0, 0)
                };

                var nameLabel = new Label
                {
                    Style = (Style)FindResource("BasicBoldText"),
                    VerticalOptions = LayoutOptions.Center,
                    LineBreakMode = LineBreakMode.WordWrap
                };
                nameLabel.SetBinding(Label.TextProperty, new Binding("WorkoutName"));
                titleStack.Children.Add(nameLabel);

                var noteLabel = new Label
                {
                    Style = (Style)FindResource("BasicFontText"),
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(5, 0, 0, 0)
                };
                // The note label sits 5 units to the right of the name and shows whatever text
                // NoteIcon holds.
                noteLabel.SetBinding(Label.TextProperty, new Binding("NoteIcon"));
                titleStack.Children.Add(noteLabel);

                var watchImage = new Image
                {
                    Source = ImageSource.FromFile("watch.png"),
                    HeightRequest = 16,
                    VerticalOptions = LayoutOptions.Center
                };
                // FromWatch decides whether the watch icon is shown on the title line.
                watchImage.SetBinding(VisualElement.IsVisibleProperty, new Binding("FromWatch"));
                titleStack.Children.Add(watchImage);

                textStack.Children.Add(titleStack);

                var startTimeLabel = new Label
                {
                    Style = (Style)FindResource("SmallNormalText"),
                    VerticalOptions = LayoutOptions.Center
                };
                startTimeLabel.SetBinding(Label.TextProperty, new Binding("StartTimeString"));
                textStack.Children.Add(startTimeLabel);

                var summaryLabel = new Label
                {
                    Style = (Style)FindResource("SmallNormalText"),
                    VerticalOptions = LayoutOptions.Center,
                    LineBreakMode = LineBreakMode.WordWrap,
                    Margin = new Thickness(0, 0, 0, 5)
                };
                summaryLabel.SetBinding(Label.TextProperty, new Binding("Summary"));
                textStack.Children.Add(summaryLabel);

                // textStack sets no column, so it goes into column 0 by default.
                grid.Children.Add(textStack);

                var detailsButton = new ImageButton();
                detailsButton.Style = (Style)FindResource("SmallImageBttn");
                detailsButton.SetValue(Grid.ColumnProperty, 1);
                detailsButton.SetValue(ImageButton.SourceProperty, ImageSource.FromFile("detailssmall"));
                detailsButton.SetValue(ImageButton.DisabledSourceProperty, ImageSource.FromFile("detailssmalldisable"));
                detailsButton.HorizontalOptions = LayoutOptions.Center;
                detailsButton.VerticalOptions = LayoutOptions.Center;
                // A new button is built for each row, and every one of them raises this same page
                // handler.
                detailsButton.Clicked += Popup_OnClicked;
                detailsButton.SetBinding(Button.CommandParameterProperty, new Binding("GroupedIndex"));
                // The enabled state follows IsOngoing after it passes through the InverseBool
                // converter resource. While the button is disabled it shows the
                // detailssmalldisable image set above.
                detailsButton.SetBinding(VisualElement.IsEnabledProperty,
                    new Binding("IsOngoing", converter: (IValueConverter)FindResource("InverseBool")));
                detailsButton.Margin = new Thickness(0);
                grid.Children.Add(detailsButton);

                // The grid is wrapped in a ViewCell because the template must produce a cell, not
                // a bare view.
                return new ViewCell { View = grid };
            });
        }
    }
}
