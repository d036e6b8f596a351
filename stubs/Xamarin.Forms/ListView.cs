// Stand-in for Xamarin.Forms' ListView, ItemsView<T>, Cell/ViewCell, DataTemplate and DataTemplateSelector:
// one cell per item made from the template with the item as its BindingContext, remade when the items change;
// SendItemTapped/SendRefreshing are the finger's tap and pull.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public class DataTemplate
    {
        readonly Func<object> loadTemplate;

        public DataTemplate()
        {
        }

        public DataTemplate(Func<object> loadTemplate)
        {
            this.loadTemplate = loadTemplate;
        }

        public object CreateContent() => loadTemplate?.Invoke();
    }

    public abstract class DataTemplateSelector : DataTemplate
    {
        public DataTemplate SelectTemplate(object item, BindableObject container) => OnSelectTemplate(item, container);

        protected abstract DataTemplate OnSelectTemplate(object item, BindableObject container);
    }

    public abstract class Cell : Element
    {
        public double Height { get; set; } = -1;
    }

    [ContentProperty("View")]
    public class ViewCell : Cell
    {
        View view;

        public View View
        {
            get => view;
            set
            {
                view = value;
                Adopt(value);
            }
        }

        public override IEnumerable<Element> LogicalChildren
        {
            get
            {
                if (view != null)
                    yield return view;
            }
        }
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object group, object item, int itemIndex)
        {
            Group = group;
            Item = item;
            ItemIndex = itemIndex;
        }

        public object Group { get; }
        public object Item { get; }
        public int ItemIndex { get; }
    }

    public class ItemsView<TVisual> : View where TVisual : BindableObject
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsView<TVisual>),
            propertyChanged: (b, o, n) => ((ItemsView<TVisual>)b).ItemsSourceChanged((IEnumerable)o, (IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsView<TVisual>),
            propertyChanged: (b, o, n) => ((ItemsView<TVisual>)b).Reset());

        List<TVisual> items;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        // One visual per item, made from ItemTemplate (or its selector) with the item as BindingContext.
        public IReadOnlyList<TVisual> Items
        {
            get
            {
                if (items == null)
                {
                    items = new List<TVisual>();
                    foreach (var item in ItemsSource ?? Enumerable.Empty<object>())
                        items.Add(CreateItem(item));
                }
                return items;
            }
        }

        protected virtual TVisual CreateDefault(object item) => default;

        TVisual CreateItem(object item)
        {
            var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
            var visual = template?.CreateContent() is TVisual made ? made : CreateDefault(item);
            if (visual != null)
            {
                visual.BindingContext = item;
                (visual as Element).Parent = this;
            }
            return visual;
        }

        void ItemsSourceChanged(IEnumerable oldSource, IEnumerable newSource)
        {
            if (oldSource is INotifyCollectionChanged oldNotifying)
                oldNotifying.CollectionChanged -= SourceCollectionChanged;
            if (newSource is INotifyCollectionChanged newNotifying)
                newNotifying.CollectionChanged += SourceCollectionChanged;
            Reset();
        }

        void SourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Device.RunOnMainThread(Reset);

        void Reset() => items = null;

        public override IEnumerable<Element> LogicalChildren => base.LogicalChildren.Concat(Items.OfType<Element>());
    }

    public class ListView : ItemsView<Cell>
    {
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ListView), null, BindingMode.OneWayToSource);
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(ListView), false, BindingMode.TwoWay);
        public static readonly BindableProperty RefreshCommandProperty = BindableProperty.Create(nameof(RefreshCommand), typeof(ICommand), typeof(ListView));

        object header;
        Element footerView;

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public bool IsRefreshing
        {
            get => (bool)GetValue(IsRefreshingProperty);
            set => SetValue(IsRefreshingProperty, value);
        }

        public ICommand RefreshCommand
        {
            get => (ICommand)GetValue(RefreshCommandProperty);
            set => SetValue(RefreshCommandProperty, value);
        }

        public object Header
        {
            get => header;
            set
            {
                header = value;
                Adopt(value as Element);
            }
        }

        public object Footer { get; set; }
        public DataTemplate FooterTemplate { get; set; }
        public bool HasUnevenRows { get; set; }
        public bool IsPullToRefreshEnabled { get; set; }
        public int RowHeight { get; set; } = -1;
        public SeparatorVisibility SeparatorVisibility { get; set; }
        public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        // The whole list is on the console screen: nothing to scroll.
        public void ScrollTo(object item, ScrollToPosition position, bool animated)
        {
        }

        // Without a template a row shows the item's text.
        protected override Cell CreateDefault(object item)
        {
            var label = new Label();
            label.SetBinding(Label.TextProperty, ".");
            return new ViewCell { View = label };
        }

        // A tap on a row: selects the item, then raises ItemTapped.
        public void SendItemTapped(object item)
        {
            // Xamarin.Forms' ListView also raises ItemSelected when a tap changes the selection,
            // but this stub has no such event, so only ItemTapped is raised.
            SelectedItem = item;
            var index = ItemsSource?.Cast<object>().ToList().IndexOf(item) ?? -1;
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(null, item, index));
        }

        // A pull to refresh.
        public void SendRefreshing()
        {
            if (!IsPullToRefreshEnabled)
                return;
            IsRefreshing = true;
            // Xamarin.Forms' ListView also raises a Refreshing event on a pull, but this stub has
            // no such event and only runs RefreshCommand.
            if (RefreshCommand?.CanExecute(null) == true)
                RefreshCommand.Execute(null);
        }

        public override IEnumerable<Element> LogicalChildren
        {
            get
            {
                if (header is Element headerElement)
                    yield return headerElement;
                foreach (var child in base.LogicalChildren)
                    yield return child;
                // A Footer that is itself a view with no FooterTemplate is never shown in this
                // stub, while Xamarin.Forms' ListView shows it. The footer view is made only once,
                // so a later change of Footer or FooterTemplate does not remake it or update its
                // BindingContext.
                if (Footer != null && FooterTemplate != null && footerView == null)
                {
                    footerView = FooterTemplate.CreateContent() as Element;
                    if (footerView != null)
                    {
                        footerView.BindingContext = Footer;
                        footerView.Parent = this;
                    }
                }
                if (footerView != null)
                    yield return footerView;
            }
        }
    }
}
