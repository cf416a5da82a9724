/*
 * Header row of the media library browser, bound to the MediaLibraryModel held in its DataContext.
 * A ModelChangeTracker made in the constructor reports model property changes and the moment a
 * model handler is installed; the second of these hooks the Columns collection and marks the
 * sorting column. Clicking a column writes SortKey and SortOrder to the model, and when those
 * properties change each column's IsSorting and SortOrder are reset from the model. A popup lists
 * the optional columns as checkable menu items and writes their visibility back when it closes,
 * and column changes are saved with SaveOptions(LibraryOptionsBlock.Columns).
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    /// <summary>
    /// Interaction logic for ColumnHeaderControl.xaml
    /// </summary>
    public partial class ColumnHeaderControl: UserControl, IModelChangeTrackerTarget<ColumnHeaderControl>
    {
        #region model accessors
        MediaLibraryModel Model
        {
            get
            {
                // Null when the DataContext is not a MediaLibraryModel; only
                // OnModelHandlerInstalled checks for that, so the other handlers need a model to
                // be bound before they run.
                return DataContext as MediaLibraryModel;
            }
        }
        #endregion
        
        //
        // IModelChangeTrackerTarget implementation
        //
        
        // - property
        public ModelChangeTracker<ColumnHeaderControl> ChangeTracker
        {
            get 
            { 
                return _tracker;
            }
        }
        // - implementation
        static ColumnHeaderControl()
        {
            // Runs once for the type, before the first instance and its tracker are created.
            ModelChangeTracker<ColumnHeaderControl>.Init();
        }
        
        public ColumnHeaderControl()
        {
            InitializeComponent();
            _tracker = new ModelChangeTracker<ColumnHeaderControl>(this, OnModelPropertyChanged);
            _tracker.ModelHandlerInstalled += new EventHandler<EventArgs>(OnModelHandlerInstalled);
        }
        void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only sort changes matter here; any other property name is ignored.
            if ((e.PropertyName == "SortKey") || (e.PropertyName == "SortOrder")) 
			{
				// reState the column sort buttons to reflect the current sort order
				// in the library.
                InitSortingColumnFromModel();
				return;
            }
        }
        void OnModelHandlerInstalled(object sender, EventArgs e)
        {
            if ((Model != null) && (Model.Columns != null))
            {
                // Hooks the column list so that any add, remove or move is saved, then marks the
                // sorting column for the newly installed model.
                Model.Columns.CollectionChanged += new NotifyCollectionChangedEventHandler(OnHeaderItemsCollectionChanged);
                InitSortingColumnFromModel();
            }
        }
		
        void OnModelHandlerReleased(object sender, EventArgs e)
        {
            Model.Columns.CollectionChanged -= new NotifyCollectionChangedEventHandler(OnHeaderItemsCollectionChanged);
        }

        void OnHeaderItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any change to the column list saves the column options at once, with no batching.
            Model.SaveOptions(LibraryOptionsBlock.Columns);
        }
        
        #region event handlers
        void OnLoaded(object sender, RoutedEventArgs e)
        {
            BraverenListBox lb = columnHeaderListBox;
            // conect up draging and dropping
            lb.AllowDragFlags = DragFlags.Enable | DragFlags.CopySelf | DragFlags.RepositionSelf;
            lb.AllowDropFlags = DropFlags.OntoChild | DropFlags.BesideChild;
        }

        void OnHeaderRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            headerChooserPopup.IsOpen = true;
        }
        void OnColumnChooserMouseLeave(object sender, RoutedEventArgs e)
        {
            Popup popup = sender as Popup;
            // Setting IsOpen to false raises the popup's Closed event, so leaving the chooser also
            // applies the checked choices.
            popup.IsOpen = false;
        }

        void OnColumnChooserOpened(object sender, EventArgs e)
        {
            Popup popup = sender as Popup;
            Menu menu = popup.Child as Menu;
            // The menu is rebuilt on every opening so the check marks match the columns' current
            // IsVisible values; only optional columns get an item, in column order.
            menu.Items.Clear();
            foreach (IBrowserColumnModel col in Model.Columns)
            {
                if (col.IsOptional)
                {
                    MenuItem item = new MenuItem();
                    item.Header = col.ColumnLabel;
                    item.IsCheckable = true;
                    item.IsChecked = col.IsVisible;
                    menu.Items.Add(item);
                }
            }
        }

        void OnColumnChooserClosed(object sender, EventArgs e)
        {
            Popup popup = sender as Popup;
            Menu menu = popup.Child as Menu;
            // idx walks the menu items in step with the optional columns and relies on the item
            // order built on opening, so the column list must not change while the popup is open.
            int idx = 0;
            foreach (IBrowserColumnModel col in Model.Columns)
            {
                if (col.IsOptional)
                {
                    col.IsVisible = (menu.Items[idx++] as MenuItem).IsChecked;
                }
            }
            Model.SaveOptions(LibraryOptionsBlock.Columns);
        }

        void OnColumnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A press starts a possible click; the position is kept to tell a click from a drag.
            _buttonPressed = true;
            _buttonPressPosition = e.GetPosition(this);
        }

        void OnColumnMouseMove(object sender, MouseEventArgs e)
        {
            // Any movement at all, even a single pixel, cancels the click, so a press that turns
            // into a drag does not change the sort.
            if (_buttonPressed && e.GetPosition(this) != _buttonPressPosition)
            {
                _buttonPressed = false;
            }
        }

        void OnColumnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (_buttonPressed)
            {
                // Only a release with no movement since the press counts as a click.
                OnColumnClick(sender, e);
            }
        }

        void OnColumnClick(object sender, RoutedEventArgs e)
        {
            IBrowserColumnModel col = (sender as FrameworkElement).DataContext as IBrowserColumnModel;
            // Example: clicking the column that is already sorting Ascending sets Descending;
            // clicking any other column makes its key the sort key and starts it Ascending.
            if (col.IsSorting)
            {
				// flip the sort order whenever they click the sort order button.
                ListSortDirection newSortDirection = (col.SortOrder == ListSortDirection.Ascending) ?
                    ListSortDirection.Descending : ListSortDirection.Ascending;

                Model.SortOrder = newSortDirection;
            }
            else
            {
                Model.SortKey = col.SortKey;
				Model.SortOrder = ListSortDirection.Ascending;
            }
        }
        
        void InitSortingColumnFromModel()
        {
            // Every column whose SortKey equals the model's is marked as sorting and takes the
            // model's order, and all others are cleared; with no match, no column shows as
            // sorting.
            foreach (IBrowserColumnModel col in Model.Columns)
            {
                if (col.SortKey == Model.SortKey)
                {
                    col.IsSorting = true;
                    col.SortOrder = Model.SortOrder;
                }
                else
                {
                    col.IsSorting = false;
                }
            }
        }
        void OnGridMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Saves on every left button release over the grid, whether or not anything changed.
            Model.SaveOptions(LibraryOptionsBlock.Columns);
        }

        #endregion event handlers 

		#region private members
        ModelChangeTracker<ColumnHeaderControl> _tracker;
        /// <summary>
        /// True from a press on a column until the first pointer move; together with
        /// _buttonPressPosition it tells a click from a drag.
        /// </summary>
        bool _buttonPressed;
        Point _buttonPressPosition;

		#endregion
    }
}
