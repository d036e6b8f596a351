// Stand-in for Syncfusion.SfPicker.XForms: a picker of one column (ItemsSource a list of items) or several (a list of
// lists, SelectedItem then a collection of one item a column); a change of SelectedItem raises SelectionChanged.
// Pick is the user's choice on the device.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfPicker.XForms
{
    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(object oldValue, object newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; }
        public object NewValue { get; }
    }

    public class SfPicker : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(object), typeof(SfPicker));
        public static readonly BindableProperty ColumnHeaderTextProperty = BindableProperty.Create(nameof(ColumnHeaderText), typeof(object), typeof(SfPicker));
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfPicker), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((SfPicker)b).SelectionChanged?.Invoke(b, new SelectionChangedEventArgs(o, n)));

        public object ItemsSource
        {
            get => GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public object ColumnHeaderText
        {
            get => GetValue(ColumnHeaderTextProperty);
            set => SetValue(ColumnHeaderTextProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        // The selected item's place in a one-column ItemsSource; -1 for none.
        public int SelectedIndex
        {
            get => (ItemsSource as IList)?.IndexOf(SelectedItem) ?? -1;
            set => SelectedItem = ItemsSource is IList items && value >= 0 && value < items.Count ? items[value] : null;
        }

        public bool IsOpen { get; set; }
        public bool EnableLooping { get; set; }
        public bool ShowHeader { get; set; } = true;
        public bool ShowColumnHeader { get; set; }
        public double PickerHeight { get; set; }
        public Color SelectedItemTextColor { get; set; }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        // The columns: the lists in ItemsSource, or ItemsSource itself as the one column.
        public IReadOnlyList<IList> Columns
        {
            get
            {
                var items = (ItemsSource as IEnumerable)?.Cast<object>().ToList() ?? new List<object>();
                if (items.Count > 0 && items.All(item => item is IList && !(item is string)))
                    return items.Cast<IList>().ToList();
                return new List<IList> { items };
            }
        }

        // Picks by the shown text: one item, or for several columns one text a column ("05 30" or "05:30").
        public void Pick(string text)
        {
            var columns = Columns;
            var parts = columns.Count == 1 ? new[] { text } : text.Split(new[] { ' ', ':' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != columns.Count)
                throw new ArgumentException($"The picker has {columns.Count} columns");
            var picked = parts.Select((part, i) => columns[i].Cast<object>().FirstOrDefault(item => item?.ToString() == part)
                ?? throw new ArgumentException($"No item \"{part}\" in the picker")).ToList();
            SelectedItem = columns.Count == 1 ? picked[0] : new ObservableCollection<object>(picked);
        }
    }
}
