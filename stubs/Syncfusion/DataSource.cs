// Stand-in for Syncfusion.DataSource: the list's data source with its group descriptors, the group a list shows
// under one header, and the sort direction the app's group comparer carries.
using System.Collections.ObjectModel;

namespace Syncfusion.DataSource
{
    public class DataSource
    {
        public ObservableCollection<GroupDescriptor> GroupDescriptors { get; } = new ObservableCollection<GroupDescriptor>();
    }

    public class GroupDescriptor
    {
        public string PropertyName { get; set; }
    }

    public enum ListSortDirection
    {
        Ascending,
        Descending
    }

    public interface ISortDirection
    {
        ListSortDirection SortDirection { get; set; }
    }
}

namespace Syncfusion.DataSource.Extensions
{
    // One group: the group header's BindingContext.
    public class GroupResult
    {
        internal GroupResult(object key)
        {
            Key = key;
        }

        public object Key { get; }
    }
}
