/*
 * An observable list of items grouped under one header of type K.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace FenbeVel.FitMate.Forms.ViewModels
{
    public class ExpandableListViewGroup<K, T> : ObservableCollection<T> where K : ExpandableListViewGroupHeader
    {
        public K Key { get; private set; }

        public ExpandableListViewGroup(K key)
        {
            Key = key;
        }

        public ExpandableListViewGroup(K key, IEnumerable<T> items)
            : this(key)
        {
            // Items are added through Items, the wrapped list, so no collection-change event fires
            // per item while the group is built.
            foreach (var item in items)
            {
                Items.Add(item);
            }
        }
    }
}
