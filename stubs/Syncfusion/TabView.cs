// Stand-in for Syncfusion.XForms.TabView: a tab view holding its tab items, each with a header and a content view.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.TabView
{
    public class TabItemCollection : ObservableCollection<SfTabItem>
    {
    }

    public class SfTabView : View
    {
        TabItemCollection items;

        public SfTabView()
        {
            Items = new TabItemCollection();
        }

        /// <summary>
        /// Only stored here, since nothing is drawn, so no header limit applies, unlike Syncfusion,
        /// where it sets how many headers show at once.
        /// </summary>
        public int VisibleHeaderCount { get; set; }

        public TabItemCollection Items
        {
            get => items;
            set
            {
                items = value;
                foreach (var item in value)
                    item.Parent = this;
                value.CollectionChanged += (s, e) =>
                {
                    foreach (var item in e.NewItems?.OfType<SfTabItem>() ?? Enumerable.Empty<SfTabItem>())
                        item.Parent = this;
                };
            }
        }

        public override IEnumerable<Element> LogicalChildren => base.LogicalChildren.Concat(items);
    }

    public class SfTabItem : View
    {
        View headerContent;
        View content;

        public View HeaderContent
        {
            get => headerContent;
            set
            {
                headerContent = value;
                value.Parent = this;
            }
        }

        public View Content
        {
            get => content;
            set
            {
                content = value;
                value.Parent = this;
            }
        }

        public override IEnumerable<Element> LogicalChildren
            => base.LogicalChildren.Concat(new[] { headerContent, content }.Where(view => view != null));
    }
}
