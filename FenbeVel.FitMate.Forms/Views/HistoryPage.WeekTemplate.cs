/*
 * Builds, in code, the list cell for one week row of the history page. The cell has a grid of two
 * rows and seven equal columns, with a label and a dot in each column. Each cell binds to numbered
 * properties of its data item (Day1–Day7, IsMonth1–IsMonth7, DayColor1–DayColor7) plus IsSelected.
 * Styles and converters come from FindResource, which checks the page's resources first and then
 * the application's.
 */
using Syncfusion.XForms.Border;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FenbeVel.FitMate.Forms.Views 
{
    public partial class HistoryPage : NoStatusBarPage
    {
        private const int DaysPerWeek = 7;

        // Builds one week row: a day number on top and an activity dot below for each day.
        private object LoadWeekTemplate()
        {
            var grid = new Grid
            {
                Padding = new Thickness(10, 4, 10, 0),
                RowSpacing = 0,
                ColumnSpacing = 0
            };
            // The row background follows IsSelected through the BoolToBgColor converter; if that
            // key is found nowhere, FindResource returns null and the binding has no converter.
            grid.SetBinding(VisualElement.BackgroundColorProperty,
                new Binding("IsSelected", converter: (IValueConverter)FindResource("BoolToBgColor")));

            // Row 0 (20 units tall) holds the day numbers and row 1 (10 units) holds the dots.
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
            for (int column = 0; column < DaysPerWeek; column++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            }

            for (int day = 1; day <= DaysPerWeek; day++)
            {
                // Binding names are 1-based and grid columns are 0-based, so day 3 binds Day3 and
                // DayColor3 and sits in column 2.
                int column = day - 1;

                var dayLabel = new Label
                {
                    Style = (Style)FindResource("SmallNormalText"),
                    HorizontalOptions = day == 6 ? LayoutOptions.CenterAndExpand : LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                dayLabel.SetBinding(Label.TextProperty, "Day" + day);
                dayLabel.SetBinding(Label.TextColorProperty, "IsMonth" + day);
                Grid.SetColumn(dayLabel, column);
                grid.Children.Add(dayLabel);

                var dayMarker = new SfBorder
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    BorderWidth = 0,
                    WidthRequest = 8,
                    HeightRequest = 8,
                    CornerRadius = new Thickness(4)
                };
                dayMarker.SetBinding(SfBorder.BackgroundColorProperty, "DayColor" + day);
                Grid.SetRow(dayMarker, 1);
                Grid.SetColumn(dayMarker, column);
                grid.Children.Add(dayMarker);
            }

            return new ViewCell { View = grid };
        }

        private object FindResource(string key)
        {
            // A key in the page's resources takes precedence over the same key in the
            // application's.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            var appResources = Application.Current?.Resources;
            if (appResources != null && appResources.TryGetValue(key, out value))
            {
                return value;
            }

            return null;
        }
    }
}
