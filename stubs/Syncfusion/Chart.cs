// Stand-in for Syncfusion.SfChart.XForms: a chart with its axes and series; each series reads its points from the
// items it is bound to through XBindingPath and YBindingPath. Nothing is drawn: the device runner shows Points.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public class SfChart : View
    {
        ChartSeriesCollection series;

        public SfChart()
        {
            Series = new ChartSeriesCollection();
        }

        public ChartAxis PrimaryAxis { get; set; }
        public RangeAxisBase SecondaryAxis { get; set; }

        public ChartSeriesCollection Series
        {
            get => series;
            set
            {
                series = value;
                foreach (var added in value)
                    added.Parent = this;
                value.CollectionChanged += (s, e) =>
                {
                    foreach (var added in e.NewItems?.OfType<ChartSeries>() ?? Enumerable.Empty<ChartSeries>())
                        added.Parent = this;
                };
            }
        }

        // The series take the chart's BindingContext.
        public override IEnumerable<Element> LogicalChildren => base.LogicalChildren.Concat(series);
    }

    public class ChartSeriesCollection : ObservableCollection<ChartSeries>
    {
    }

    public abstract class ChartAxis : View
    {
        public bool ShowMajorGridLines { get; set; } = true;
    }

    public class CategoryAxis : ChartAxis
    {
        public double? Interval { get; set; }
    }

    public abstract class RangeAxisBase : ChartAxis
    {
    }

    public class NumericalAxis : RangeAxisBase
    {
    }

    // An Element here (a BindableObject in the real one) so that the chart's BindingContext reaches its binding.
    public abstract class ChartSeries : Element
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ChartSeries));

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public string XBindingPath { get; set; }
        public string YBindingPath { get; set; }
        public Color Color { get; set; }
        public bool EnableTooltip { get; set; }
        public bool ListenPropertyChange { get; set; }
        public DataTemplate TooltipTemplate { get; set; }

        // The (x, y) of each item now.
        public IReadOnlyList<KeyValuePair<object, object>> Points
            => (ItemsSource ?? Enumerable.Empty<object>()).Cast<object>()
                .Select(item => new KeyValuePair<object, object>(Read(item, XBindingPath), Read(item, YBindingPath))).ToList();

        static object Read(object item, string path) => path == null ? null : item?.GetType().GetProperty(path)?.GetValue(item);
    }

    public class ColumnSeries : ChartSeries
    {
    }
}
