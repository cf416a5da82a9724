/*
 * An attached property for a ListBox. When set to true, it subscribes a SelectionChanged handler
 * that scrolls the selected item into view. When set back to false, it removes that handler.
 */
using System.Windows;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
	public static class BraverenListBoxExtender
	{
		public static readonly DependencyProperty AutoScrollToSelectedItemProperty =
			DependencyProperty.RegisterAttached("AutoScrollToSelectedItem", typeof(bool), typeof(BraverenListBoxExtender),
			new UIPropertyMetadata(false, OnAutoScrollToSelectedItemChanged));

		public static bool GetAutoScrollToSelectedItem(ListBox listBox)
		{
			return (bool)listBox.GetValue(AutoScrollToSelectedItemProperty);
		}

		public static void SetAutoScrollToSelectedItem(ListBox listBox, bool value)
		{
			listBox.SetValue(AutoScrollToSelectedItemProperty, value);
		}

		private static void OnAutoScrollToSelectedItemChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
		{
			ListBox listBox = depObj as ListBox;
			if (listBox == null)
				return;
			if (!(e.NewValue is bool))
				return;

			// The callback runs only when the value actually changes, so the handler is added at
			// most once per list box.
			if ((bool)e.NewValue)
			{
				listBox.SelectionChanged += OnListBoxSelectionChanged;
			}
			else
			{
				listBox.SelectionChanged -= OnListBoxSelectionChanged;
			}
		}

		private static void OnListBoxSelectionChanged(object sender, RoutedEventArgs e)
		{
			// Only respond to direct events from the listbox
			if (sender != e.OriginalSource)
				return;
			ListBox listbox = sender as ListBox;
			if (listbox == null || listbox.Items.Count == 0)
				return;

			// With no selection, the first item is scrolled into view. An empty list has already
			// returned above.
			object selected = (listbox.SelectedItem != null) ? listbox.SelectedItem : listbox.Items[0];
			listbox.ScrollIntoView(selected);
		}
	}
}
