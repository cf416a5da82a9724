/*
 * A ComboBox whose items are PopupToolBarItem objects, each of which can be shown on or hidden
 * from a toolbar, with a template check box that shows or hides them all at once. When ItemsSource
 * changes, the control moves its listeners from the old items to the new ones and tracks both
 * collection changes and each item's PropertyChanged. Items are gathered from the source itself
 * and from one level of nested lists or CollectionContainers. A ShowOnToolBar change recomputes
 * the check box, and an IsHighlighted change updates HighlightedItem. The _isCheckedInProgress
 * flag separates the check box being set by code from the user clicking it.
 */
using System;
using Braveren.AppFramework;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Braveren.AppFramework.WPF
{
    public class PopupToolBar : ComboBox
    {
        /// <summary>
        /// Set from the template part PART_SelectAll in OnApplyTemplate. It stays null when the
        /// template has no CheckBox by that name, and the select-all logic is then skipped.
        /// </summary>
        private ToggleButton _partSelectAll;

        #region Attached properties

        /// <summary>
        /// Holds the item whose IsHighlighted last changed to true. It is cleared to null whenever
        /// any tracked item reports false; see item_PropertyChanged.
        /// </summary>
        public static readonly DependencyProperty HighlightedItemProperty = DependencyProperty.Register("HighlightedItem", typeof(PopupToolBarItem), typeof(PopupToolBar), new UIPropertyMetadata(null));

        /// <summary>
        /// Set in templates on the element whose DataContext is the PopupToolBarItem.
        /// IsHighlightedChanged copies the new value into that item's IsHighlighted, which raises
        /// PropertyChanged and so reaches item_PropertyChanged.
        /// </summary>
        public static readonly DependencyProperty IsHighlightedProperty =
            DependencyProperty.RegisterAttached("IsHighlighted", typeof(bool), typeof(PopupToolBar), new FrameworkPropertyMetadata(false, IsHighlightedChanged));
        public static void SetIsHighlighted(UIElement element, bool value)
        {
            element.SetValue(IsHighlightedProperty, value);
        }
        public static bool GetIsHighlighted(UIElement element)
        {
            return (bool)element.GetValue(IsHighlightedProperty);
        }
        public static void IsHighlightedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as FrameworkElement).IfNotNull(el => (el.DataContext as PopupToolBarItem).IfNotNull(item => item.IsHighlighted = (e.NewValue is bool) && (bool)e.NewValue));
        }
        public PopupToolBarItem HighlightedItem
        {
            get
            {
                return (PopupToolBarItem)GetValue(HighlightedItemProperty);
            }
            set
            {
                SetValue(HighlightedItemProperty, value);
            }
        }
        #endregion

        #region DropDownButtonCaption DependencyProperty

        /// <summary>
        /// Text for the template's drop-down button. Like the three texts below it, this class only
        /// stores the value and reads it nowhere itself.
        /// </summary>
        [Localizability(LocalizationCategory.Text, Modifiability = Modifiability.Modifiable, Readability = Readability.Readable)]
        public string DropDownButtonCaption
        {
            get
            {
                return (string)GetValue(DropDownButtonCaptionProperty);
            }
            set
            {
                SetValue(DropDownButtonCaptionProperty, value);
            }
        }

        public static readonly DependencyProperty DropDownButtonCaptionProperty =
            DependencyProperty.Register("DropDownButtonCaption", typeof(string), typeof(PopupToolBar), new UIPropertyMetadata(null));
        #endregion

        #region DropDownButtonContent DependencyProperty

        [Localizability(LocalizationCategory.Text, Modifiability = Modifiability.Modifiable, Readability = Readability.Readable)]
        public string DropDownButtonContent
        {
            get
            {
                return (string)GetValue(DropDownButtonContentProperty);
            }
            set
            {
                SetValue(DropDownButtonContentProperty, value);
            }
        }

        public static readonly DependencyProperty DropDownButtonContentProperty =
            DependencyProperty.Register("DropDownButtonContent", typeof(string), typeof(PopupToolBar), new UIPropertyMetadata(null));
        #endregion

        #region SelectAllCheckBoxText DependencyProperty

        [Localizability(LocalizationCategory.Text, Modifiability = Modifiability.Modifiable, Readability = Readability.Readable)]
        public string SelectAllCheckBoxText
        {
            get
            {
                return (string)GetValue(SelectAllCheckBoxTextProperty);
            }
            set
            {
                SetValue(SelectAllCheckBoxTextProperty, value);
            }
        }

        public static readonly DependencyProperty SelectAllCheckBoxTextProperty =
            DependencyProperty.Register("SelectAllCheckBoxText", typeof(string), typeof(PopupToolBar), new UIPropertyMetadata(null));
        #endregion

        #region PopupDescription DependencyProperty

        [Localizability(LocalizationCategory.Text, Modifiability = Modifiability.Modifiable, Readability = Readability.Readable)]
        public string PopupDescription
        {
            get
            {
                return (string)GetValue(PopupDescriptionProperty);
            }
            set
            {
                SetValue(PopupDescriptionProperty, value);
            }
        }

        public static readonly DependencyProperty PopupDescriptionProperty =
            DependencyProperty.Register("PopupDescription", typeof(string), typeof(PopupToolBar), new UIPropertyMetadata(null));
        #endregion

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            // Listeners leave the old source before the new source is hooked, so no old item keeps
            // calling back into this control.
            base.OnItemsSourceChanged(oldValue, newValue);
            (oldValue as INotifyCollectionChanged).IfNotNull(i => i.CollectionChanged -= notifyCollectionChanged_CollectionChanged);
            foreach (var item in GetAllItems(oldValue))
                RemoveItemHandlers(item);
            // ItemsSource already holds newValue here, because this override runs after the
            // property has changed.
            SetDataContextToCollection(ItemsSource);
        }

        /// <summary>
        /// Hooks the collection and every item that GetAllItems finds, gives each item without a
        /// DataContext the toolbar's own DataContext, then syncs the check box. A null collection
        /// returns at once, which is how clearing ItemsSource ends.
        /// </summary>
        private void SetDataContextToCollection(IEnumerable collection)
        {
            if (collection == null)
                return;
            (collection as INotifyCollectionChanged).IfNotNull(i => i.CollectionChanged += notifyCollectionChanged_CollectionChanged);
            foreach (var item in GetAllItems(collection))
            {
                AddItemHandlers(item);
                if (item.DataContext == null)
                    item.DataContext = DataContext;
            }
            RefreshAllItems();
        }

        /// <summary>
        /// OldItems is null for an Add and NewItems is null for a Remove. GetAllItems turns null
        /// into an empty list, so the matching loop runs zero times. Only handlers are set here;
        /// DataContext is assigned only in SetDataContextToCollection.
        /// </summary>
        private void notifyCollectionChanged_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var item in GetAllItems(e.OldItems))
                RemoveItemHandlers(item);
            foreach (var item in GetAllItems(e.NewItems))
                AddItemHandlers(item);
            RefreshAllItems();
        }

        private void AddItemHandlers(PopupToolBarItem item)
        {
            item.PropertyChanged += item_PropertyChanged;
        }

        private void RemoveItemHandlers(PopupToolBarItem item)
        {
            item.PropertyChanged -= item_PropertyChanged;
        }

        /// <summary>
        /// Only two property names matter. IsHighlighted moves HighlightedItem to this item or
        /// clears it, and ShowOnToolBar recomputes the select-all check box; every other name is
        /// ignored.
        /// </summary>
        private void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PopupToolBarItem item = sender as PopupToolBarItem;
            switch (e.PropertyName)
            {
                case "IsHighlighted":
                    if (item != null)
                        HighlightedItem = item.IsHighlighted ? item : null;
                    break;
                case "ShowOnToolBar":
                    RefreshAllItems();
                    break;
                default:
                    break;
            }
        }

        private void item_ShowOnToolBarChanged(object sender, EventArgs e)
        {
            RefreshAllItems();
        }

        /// <summary>
        /// The check box is checked only when no visible, unlocked item has ShowOnToolBar false.
        /// For example, three such items with one hidden from the toolbar give a count of 1, so
        /// IsChecked becomes false. The flag wraps the assignment because that assignment fires
        /// Checked or Unchecked, and without the flag ModifyAllItems would push the state onto
        /// every item.
        /// </summary>
        private void RefreshAllItems()
        {
            if (_partSelectAll != null)
            {
                var uncheckedItems = GetItemsByShowOnToolBar(false);
                _isCheckedInProgress = true;
                _partSelectAll.IsChecked = (uncheckedItems.Count() == 0);
                _isCheckedInProgress = false;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The field is a ToggleButton but the part is looked up as a CheckBox, so a part of
            // another toggle type leaves the field null.
            _partSelectAll = this.GetTemplateChild("PART_SelectAll") as CheckBox;
            if (_partSelectAll != null)
            {
                _partSelectAll.Checked += partSelectAll_Checked;
                _partSelectAll.Unchecked += partSelectAll_Unchecked;
            }
            // Runs once the part exists, so the check box matches items that were loaded before
            // the template was applied.
            RefreshAllItems();
        }

        void partSelectAll_Unchecked(object sender, RoutedEventArgs e)
        {
            ModifyAllItems(false);
        }

        void partSelectAll_Checked(object sender, RoutedEventArgs e)
        {
            ModifyAllItems(true);
        }

        /// <summary>
        /// True only while RefreshAllItems sets IsChecked itself. ModifyAllItems reads it to tell
        /// code changes from user clicks.
        /// </summary>
        bool _isCheckedInProgress = false;
        /// <summary>
        /// Changes only the items whose ShowOnToolBar differs from the target. Each change raises
        /// PropertyChanged and so calls RefreshAllItems, which may flip the check box under the
        /// flag until the last item is changed. The flag stops those nested Checked or Unchecked
        /// events from starting another pass.
        /// </summary>
        private void ModifyAllItems(bool showOnToolBar)
        {
            if (_isCheckedInProgress)
                return;
            foreach (var item in GetItemsByShowOnToolBar(!showOnToolBar))
                item.ShowOnToolBar = showOnToolBar;
        }

        private IEnumerable<PopupToolBarItem> GetItemsByShowOnToolBar(bool showOnToolBar)
        {
            return GetItemsByShowOnToolBar(ItemsSource, showOnToolBar);
        }

        /// <summary>
        /// Gathers items from three places, one level deep: the collection itself, the Collection
        /// of each CollectionContainer in it, and each IEnumerable element in it. All three filter
        /// on the requested ShowOnToolBar value, IsItemVisible and not IsLockedItem. Union drops an
        /// item reached twice, compared by reference because DependencyObject seals Equals. For
        /// example, a source holding item A and a list of B and A yields A, then B. The query is
        /// lazy and runs when it is enumerated.
        /// </summary>
        private IEnumerable<PopupToolBarItem> GetItemsByShowOnToolBar(IEnumerable collection, bool showOnToolBar)
        {
            if (collection == null)
                return new List<PopupToolBarItem>();
            var first = from item in collection.OfType<PopupToolBarItem>() where item.ShowOnToolBar == showOnToolBar && item.IsItemVisible && !item.IsLockedItem select item;
            foreach (var lstContainer in collection.OfType<CollectionContainer>())
                if (lstContainer.Collection != null)
                    first = first.Union(from item in lstContainer.Collection.OfType<PopupToolBarItem>() where item.ShowOnToolBar == showOnToolBar && item.IsItemVisible && !item.IsLockedItem select item);
            foreach (var lst in collection.OfType<IEnumerable>())
                first = first.Union(from item in lst.OfType<PopupToolBarItem>() where item.ShowOnToolBar == showOnToolBar && item.IsItemVisible && !item.IsLockedItem select item);
            return first;
        }

        private IEnumerable<PopupToolBarItem> GetAllItems()
        {
            return GetAllItems(ItemsSource);
        }

        /// <summary>
        /// Uses the same three sources as GetItemsByShowOnToolBar but with no filter, so hidden and
        /// locked items get handlers too. A null collection gives an empty list.
        /// </summary>
        private IEnumerable<PopupToolBarItem> GetAllItems(IEnumerable collection)
        {
            if (collection == null)
                return new List<PopupToolBarItem>();
            var first = from item in collection.OfType<PopupToolBarItem>() select item;
            foreach (var lstContainer in collection.OfType<CollectionContainer>())
                if (lstContainer.Collection != null)
                    first = first.Union(from item in lstContainer.Collection.OfType<PopupToolBarItem>() select item);
            foreach (var lst in collection.OfType<IEnumerable>())
                first = first.Union(from item in lst.OfType<PopupToolBarItem>() select item);
            return first;
        }
    }
}
