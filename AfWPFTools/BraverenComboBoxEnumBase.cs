using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// This abstract class is the base class from which all Braveren combo boxes that contain common Enum values are derived from.
	/// It contains all the logic for handling the setting an enum value either as a state and as a value, as well as 
	/// all the logic needed to take an eumeration
	/// </summary>
	public abstract class BraverenComboBoxEnumBase : ComboBox
	{
		/// <summary>
		/// This is a property to indicate the constant value the eumeration should take if state is false.
		/// NULL indicates if state is false then the first item in the combobox is used
		/// </summary>
		public string FalseStateEnum { get; set; }

		/// <summary>
		/// This property is used as a "state" indicator which is used to indicate "ON" or "OFF"
		/// options
		/// </summary>
		public bool State
		{
			get { return (bool)GetValue(StateProperty); }
			set { SetValue(StateProperty, value); }
		}

		/// <summary>
		/// This static function is called when the <see cref="State"/> property changes witch allows the control to handle
		/// showing the correct eumeration value for true and false states when the Boolean value changes. when state is false
		/// the <see cref="FalseStateEnum"/> property is used. When state is true then show the current value of the enumeration
		/// property.
		/// </summary>
		/// <param name="d"></param>
		/// <param name="e"></param>
		private static void StateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			BraverenComboBoxEnumBase c = d as BraverenComboBoxEnumBase;
			if (c == null) return;

			// Turning the state on re-applies the selected item's value; turning it off pushes
			// FalseStateEnum, which does nothing when FalseStateEnum is null.
			if ((bool)e.NewValue == true)
				c.ItemToValue(c.SelectedItem as ComboBoxItem);
			else c.StringToValue(c.FalseStateEnum);
		}

		protected override void OnSelectionChanged(SelectionChangedEventArgs e)
		{
			base.OnSelectionChanged(e);

			// Every selection change, including one made from code in StringToItem, is pushed back
			// into the value and state.
			ItemToValue(SelectedItem as ComboBoxItem);
		}


		#region Visibility and visible items count 

		/// <summary>
		/// This static dependency property is used to determine how many of teh enumeration items
		/// are visible. This can be used in conjunction with the combo box binding and style to 
		/// show a specific set of enumeration or user controlled items. Combo boxes that let
		/// braveren users (rather than developers) define a method of operation for application
		/// are best being able to define their own groups of items
		/// </summary>
		public static readonly DependencyProperty VisibleItemsCountProperty = DependencyProperty.Register("VisibleItemsCount", typeof(System.Int32), typeof(BraverenComboBoxEnumBase));
		/// <summary>
		/// This is the setter and getter for the <see cref="BraverenComboBoxEnumBase.VisibleItemsCount"/> static dependency property.
		/// </summary>
		public int VisibleItemsCount
		{
			get { return (int)GetValue(VisibleItemsCountProperty); }
			set { SetValue(VisibleItemsCountProperty, value); }
		}

		/// <summary>
		/// This dependency property defines the visibility of one or more child items
		/// </summary>
		private static readonly DependencyProperty ItemVisibilityProperty = DependencyProperty.RegisterAttached("ItemVisibility", typeof(Visibility), typeof(BraverenComboBoxEnumBase), new PropertyMetadata(OnItemVisibilityPropertyChanged));
		/// <summary>
		/// This method can be used to determine the visibility for the ComboBox items
		/// </summary>
		/// <param name="d"></param>
		/// <returns></returns>
		public static Visibility GetItemVisibility(DependencyObject d)
		{
			return (Visibility)d.GetValue(ItemVisibilityProperty);
		}

		/// <summary>
		/// This is an attached event that is generated when the item visibility changes for a ComboBox item
		/// </summary>
		public static readonly RoutedEvent ItemVisibilityChangedEvent = EventManager.RegisterRoutedEvent("ItemVisibilityChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BraverenComboBoxEnumBase));

		/// <summary>
		/// This methos handles the attached property that the item visibility has changed. It
		/// subsequently fires the <see cref="ItemVisibilityChangedEvent"/> event so that
		/// the combo box can reactive appropriately.
		/// </summary>
		/// <param name="d"></param>
		/// <param name="e"></param>
		private static void OnItemVisibilityPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var item = d as UIElement;
			if (item == null)
				return;
			item.RaiseEvent(new RoutedEventArgs(ItemVisibilityChangedEvent));
		}
		
		/// <summary>
		/// This is an event handler or the <see cref="ItemVisibilityChangedEvent"/> event. It reacts to a visibility setting
		/// change by recalculating the count of the number of visible items so that the control will react dynamically.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnItemVisibilityChangedHandler(object sender, RoutedEventArgs e)
		{
			VisibleItemsCount = GetVisibleItemsCount();

			// Reset all the selected items to be the first visible item in the tree
			bool state = this.State;

			var selectedItem = SelectedItem as DependencyObject;
			// Only when the selected item has just become hidden and at least one item remains
			// visible is the selection moved to the first visible item.
			if (VisibleItemsCount > 0 && selectedItem != null && GetItemVisibility(selectedItem) != Visibility.Visible)
			{
				for (int i = 0; i < Items.Count; i++)
				{
					selectedItem = Items[i] as DependencyObject;
					// An entry that is not a dependency object has no visibility setting and is
					// treated as visible, so it can be chosen as well.
					if (selectedItem == null || GetItemVisibility(selectedItem) == Visibility.Visible)
					{
						SelectedItem = selectedItem;
						break;
					}
				}
			}

			// Changing the selection above recomputes State from the new item, so the state
			// captured beforehand is restored to keep the on/off setting unchanged.
			State = state;
		}

		/// <summary>
		/// This method calculates the total number of visible items in the combo box
		/// </summary>
		/// <returns></returns>
		private int GetVisibleItemsCount()
		{
			int result = 0;
			if (Items != null)
			{
				for (int i = 0; i < Items.Count; i++)
				{
					var item = Items[i] as UIElement;
					// Entries that are not UI elements, such as plain data objects, always count
					// as visible.
					if (item == null || item.Visibility == Visibility.Visible)
						result++;
				}
			}
			return result;
		}
		#endregion
		
		#region Item management

		protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
		{
			base.OnItemsChanged(e);
			// Remove this event handler and binding to Visibility it's doing name based binding
			if (e.OldItems != null)
			{
				for (int i = 0; i < e.OldItems.Count; i++)
				{
					var item = e.OldItems[i] as UIElement;
					if (item != null)
					{
						// Items that were removed lose their visibility binding and handler, so a
						// later visibility change on them does not recount this control.
						BindingOperations.ClearBinding(item, ItemVisibilityProperty);
						item.RemoveHandler(ItemVisibilityChangedEvent, new RoutedEventHandler(OnItemVisibilityChangedHandler));
					}
				}
			}

			// Bind to Visibility to make the property messaging system work (property messaging doesn't work to other name scopes)
			if (Items != null)
			{
				for (int i = 0; i < Items.Count; i++)
				{
					var item = Items[i] as UIElement;
					if (item != null)
					{
						// The attached property mirrors each item's own Visibility so that a
						// change raises the routed event even when the item sits in another name
						// scope.
						BindingOperations.SetBinding(item, ItemVisibilityProperty, new Binding("Visibility") { Source = item, Mode = BindingMode.OneWay });
						// Removing before adding stops a handler from being attached twice,
						// because every item is visited again on each collection change.
						item.RemoveHandler(ItemVisibilityChangedEvent, new RoutedEventHandler(OnItemVisibilityChangedHandler));
						item.AddHandler(ItemVisibilityChangedEvent, new RoutedEventHandler(OnItemVisibilityChangedHandler));
					}
				}
			}

			// Recalculate the visible count
			VisibleItemsCount = GetVisibleItemsCount();
		}
		#endregion

		#region Enumeration management
		/// <summary>
		/// This static dependency property defines teh interface to the combo box. The Enumeration string is the 
		/// value to be used as the selected item. On initialization it specifies which item to select. Also when this
		/// value is changed by the end user in the control it updates this field.
		/// </summary>
		public static readonly DependencyProperty StateProperty = DependencyProperty.Register("State", typeof(System.Boolean), typeof(BraverenComboBoxEnumBase),
																									 new PropertyMetadata(new PropertyChangedCallback(StateChanged)));
		/// <summary>
		/// This method gives the string value for the current combo box item that is setup for an enumeration
		/// </summary>
		/// <param name="cbi">This is the combo box item</param>
		/// <returns></returns>
		protected string ItemToString(ComboBoxItem cbi)
		{
			string valuestring = null;
			// Two possible places to get value from, the item is a string then use it directly
			if (cbi != null && cbi.Tag is string)
				valuestring = cbi.Tag as string;
			// or it is a special Braveren value then use the content
			if (cbi is BraverenComboBoxEnumItem && (cbi as BraverenComboBoxEnumItem).EnumValue != null)
				valuestring = (cbi as BraverenComboBoxEnumItem).EnumValue;

			return valuestring;
		}
		protected void ItemToValue(ComboBoxItem cbi)
		{
			if(cbi == null)
				return;

			string valuestring = ItemToString(cbi);
			if (valuestring == null)
				return;

			StringToValue(valuestring);
		}
		protected abstract void StringToValue(string valuestring);

		/// <summary>
		/// This is a method called by the <see cref="BraverenComboBoxEnum.EnumChanged"/> static dependency
		/// property event handler.
		/// It scans through all the items that have been bound in the combo box and determine
		/// which item should be selected based on the items dependency properties and the Enumeration property.
		/// </summary>
		/// <param name="valuestring"></param>
		public void StringToItem(string valuestring)
		{
			// Find the appropriate item off of the combo box to select and put into the list to show as selected
			foreach (object item in Items)
			{
				ComboBoxItem cbi = item as ComboBoxItem;
				string value = ItemToString(cbi);
				if (value != null && value == valuestring)
				{
					SelectedItem = cbi;
					State = true;
					return;
				}
			}

			// Didn't find a match - let's select the first item ALWAYS (if there are items)
			if (SelectedItem == null && Items.Count > 0)
				SelectedItem = Items[0];

			// Set the state to false because the string to item matching failed
			State = false;
		}
		#endregion
	}
}
