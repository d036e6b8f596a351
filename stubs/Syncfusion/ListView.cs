// Stand-in for Syncfusion.ListView.XForms.SfListView: one row per item made from ItemTemplate (or its selector)
// with the item as BindingContext, grouped by the data source's first group descriptor (groups in ascending key
// order, each under a row made from GroupHeaderTemplate with its GroupResult as BindingContext), between a header
// and a footer made from their templates with the list's BindingContext. Rows are remade when the items change.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Syncfusion.DataSource.Extensions;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public enum AutoFitMode
    {
        None,
        Height
    }

    public enum SelectionMode
    {
        None,
        Single,
        SingleDeselect,
        Multiple
    }

    public class SfListView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfListView),
            propertyChanged: (b, o, n) => ((SfListView)b).ItemsSourceChanged((IEnumerable)o, (IEnumerable)n));

        DataTemplate itemTemplate;
        DataTemplate groupHeaderTemplate;
        DataTemplate headerTemplate;
        DataTemplate footerTemplate;
        DataSource.DataSource dataSource = new DataSource.DataSource();
        List<Element> rows;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        // Setting a template or the data source remakes the rows.
        public DataTemplate ItemTemplate
        {
            get => itemTemplate;
            set => Reset(itemTemplate = value);
        }

        public DataTemplate GroupHeaderTemplate
        {
            get => groupHeaderTemplate;
            set => Reset(groupHeaderTemplate = value);
        }

        public DataTemplate HeaderTemplate
        {
            get => headerTemplate;
            set => Reset(headerTemplate = value);
        }

        public DataTemplate FooterTemplate
        {
            get => footerTemplate;
            set => Reset(footerTemplate = value);
        }

        public DataSource.DataSource DataSource
        {
            get => dataSource;
            set => Reset(dataSource = value);
        }

        public AutoFitMode AutoFitMode { get; set; }
        public SelectionMode SelectionMode { get; set; }
        public double ItemSize { get; set; }
        public double HeaderSize { get; set; }
        public double FooterSize { get; set; }
        public double GroupHeaderSize { get; set; }

        // The rows on screen in order: header, group headers each before their items, footer. The device runner shows these.
        public IReadOnlyList<Element> Rows
        {
            get
            {
                if (rows == null)
                    rows = CreateRows();
                return rows;
            }
        }

        public override IEnumerable<Element> LogicalChildren => base.LogicalChildren.Concat(Rows);

        List<Element> CreateRows()
        {
            var made = new List<Element>();
            AddRow(made, HeaderTemplate, null);
            var items = (ItemsSource ?? Enumerable.Empty<object>()).Cast<object>().ToList();
            var propertyName = DataSource?.GroupDescriptors.FirstOrDefault()?.PropertyName;
            if (propertyName == null)
            {
                foreach (var item in items)
                    AddRow(made, ItemTemplate, item);
            }
            else
            {
                foreach (var group in items.GroupBy(item => item?.GetType().GetProperty(propertyName)?.GetValue(item)).OrderBy(g => g.Key))
                {
                    AddRow(made, GroupHeaderTemplate, new GroupResult(group.Key));
                    foreach (var item in group)
                        AddRow(made, ItemTemplate, item);
                }
            }
            AddRow(made, FooterTemplate, null);
            return made;
        }

        // A row from its template; a null context leaves it the list's BindingContext.
        void AddRow(List<Element> made, DataTemplate template, object context)
        {
            if (template is DataTemplateSelector selector)
                template = selector.SelectTemplate(context, this);
            if (!(template?.CreateContent() is Element row))
                return;
            if (context != null)
                row.BindingContext = context;
            row.Parent = this;
            made.Add(row);
        }

        void ItemsSourceChanged(IEnumerable oldSource, IEnumerable newSource)
        {
            if (oldSource is INotifyCollectionChanged oldNotifying)
                oldNotifying.CollectionChanged -= SourceCollectionChanged;
            if (newSource is INotifyCollectionChanged newNotifying)
                newNotifying.CollectionChanged += SourceCollectionChanged;
            rows = null;
        }

        void SourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => rows = null;

        void Reset(object changed) => rows = null;
    }
}
