/*
 * Hosts the list of DVD menus and turns user gestures on it into commands on a DVDMenuListModel
 * taken from the DataContext. Context-menu items, item buttons and item double-clicks each call
 * one model command for the clicked IMenuListItem. Drag and drop runs in two phases: OnCanDrop
 * asks the model in test mode (CanDoTestOnly true) and sets the drag effect, then OnDropped runs
 * the same command for real. Both phases turn the drop site into a list position, either through
 * GetTargetIndex for the item under the pointer or through GetElementIndexRightOfDropPoint for a
 * drop onto the list background. The drag hooks are attached in OnLoaded and removed in
 * OnUnloaded.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.Util;

namespace Braveren.NGStudio.EditorComponents.DVDEditorComponents
{
    public partial class DVDMenuListViewControl : UserControl
    {
        //-------------------------------------------------
        private bool _isLoaded = false;
        //-------------------------------------------------
        private static readonly DependencyPropertyKey MyModelPropertyKey =
            DependencyProperty.RegisterReadOnly("MyModel", typeof(DVDMenuListModel), typeof(DVDMenuListViewControl), new FrameworkPropertyMetadata(null));
        /// <summary>
        /// Only the getter is public; writing needs MyModelPropertyKey, so the model can be set
        /// only from inside this control.
        /// </summary>
        public static readonly DependencyProperty MyModelProperty =
            MyModelPropertyKey.DependencyProperty;

        /// <summary>
        /// Null whenever the DataContext is not a DVDMenuListModel, which is why every handler
        /// below checks it before calling a command.
        /// </summary>
        private DVDMenuListModel MyModel
        {
            get { return (DVDMenuListModel)GetValue(MyModelProperty); }
        }
        /// <summary>
        /// Goes through the private key because a read-only dependency property cannot be set
        /// through its public identifier.
        /// </summary>
        private void SetMyModel(DVDMenuListModel value)
        {
            SetValue(MyModelPropertyKey, value);
        }
        //-------------------------------------------------
        public DVDMenuListViewControl(IModel model )
        {
            // Set the handler for the data context change first
            // so we are sure to get the value for the data context.
            this.DataContextChanged += OnDataContextChanged;

            // Set the data context to start the initialization.
            DataContext = model;

            // Initialize the UI.
            InitializeComponent();
            
            // Drag hooks follow the control's presence in the visual tree: they are attached on
            // Loaded and detached on Unloaded.
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;

            // A tunnelling preview handler on the list box runs before any item sees the press, so
            // the model hears about every press in the list. DVDMenuListBoxItem leaves OnMouseDown
            // empty.
            this.MenuListBox.PreviewMouseDown += new MouseButtonEventHandler(OnMenuListBox_MouseDown);


            // DVDMenuListBoxItem raises this custom event as a bubbling event on double-click, so
            // one handler here serves every item.
            this.AddHandler(DVDMenuListBoxItem.MouseDoubleClickEvent, new RoutedEventHandler(OnDVDMenuItemDoubleClick));
        }
        //-------------------------------------------------
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any other kind of DataContext, including null, clears the model, and the handlers
            // then do nothing.
            if (this.DataContext is DVDMenuListModel)
            {
                SetMyModel( this.DataContext as DVDMenuListModel );
            }
            else
            {
                SetMyModel( null );
            }
        }
        //-------------------------------------------------
        private void OnMenuItemContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Runs before the item's context menu is shown, so the check mark reflects the item's
            // current IsAutoMode value each time the menu opens.
            if (sender is FrameworkElement)
            {
                FrameworkElement myElement = sender as FrameworkElement;

                IMenuListItem menuListItem = myElement.DataContext as IMenuListItem;

                if (menuListItem == null)
                    return;

                // The name is looked up from the element that owns the menu; the check state is
                // set only when the name resolves to a MenuItem.
                object autoModeItem = myElement.FindName("AutoModeItem");
                if (autoModeItem != null && autoModeItem is MenuItem)
                {
                    (autoModeItem as MenuItem).IsChecked = menuListItem.IsAutoMode;
                }
            }
        }
        //-------------------------------------------------
        private void findSource_Click(object sender, RoutedEventArgs e)
        {
            // The menu item inherits the list item's DataContext, so that data item identifies
            // which menu to navigate to.
            MenuItem myItem = sender as MenuItem;
            if (myItem != null && MyModel != null)
            {
                MyModel.NavigateToMenuItem(myItem.DataContext as IMenuListItem);
            }
        }
        //-------------------------------------------------
        private void OnCreateSceneSelectionClick(object sender, RoutedEventArgs e)
        {
            MenuItem myItem = sender as MenuItem;
            if( myItem != null && MyModel != null )
            {
                IMenuListItem myListItem = myItem.DataContext as IMenuListItem;
                if( myListItem != null )
                {
                    MyModel.PopulateSceneSelectionCommand(myListItem);
                }
            }
        }
        //-------------------------------------------------
        private void OnAutoModeClick(object sender, RoutedEventArgs e)
        {
            MenuItem myItem = sender as MenuItem;
            // Only a checkable menu item acts; the mode change itself is left to the model
            // command, and the check mark is refreshed on the next opening.
            if (MyModel != null && myItem != null && myItem.IsCheckable)
            {
                IMenuListItem myListItem = myItem.DataContext as IMenuListItem;
                if (myListItem != null)
                {
                    MyModel.SetSceneSelectionModeCommand( myListItem);
                }
            }
            
        }
         //-------------------------------------------------
        private void OnDVDMenuItemDoubleClick(object sender, RoutedEventArgs e)
        {
            // The item raises the event with itself as the source, so OriginalSource is the
            // DVDMenuListBoxItem and its Content is the data item.
            DVDMenuListBoxItem mydvdMenuListBoxItem = e.OriginalSource as DVDMenuListBoxItem;

            if (mydvdMenuListBoxItem != null && mydvdMenuListBoxItem.Content is IMenuListItem && MyModel != null)
            {
                MyModel.EditMenuCommand(mydvdMenuListBoxItem.Content as IMenuListItem);
            }
        }

        private void OnMenuListBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (MyModel != null)
            {
                // Reports every press in the list to the model, whether or not it lands on an
                // item.
                MyModel.MouseDownOnMenuList();
            }
        }
        //-------------------------------------------------
        private void OnLoaded(object sender, RoutedEventArgs e)
        {

            // Loaded can fire again without an Unloaded in between; this guard keeps the drag
            // handlers from being attached twice.
            if (_isLoaded == true)
            {
                return;
            }

            _isLoaded = true;

            // We always drop as an add at the end - plus we provide feedback
            // if dropping on a copy of a menu in this list. [Same rule as used
            // by edit library]
            MenuListBox.AllowDropFlags = ( DropFlags.OntoRoot
                                         | DropFlags.OntoRoot
                                         | DropFlags.RightHandChild);

            // D&D
            MenuListBox.AllowDragFlags     = DragFlags.Enable;//Drag and drop link disabled
            MenuListBox.DragDataFormat     = DragDropFormats.DbObjectList;

            // The handlers added here must match the ones removed in OnUnloaded one for one, or a
            // reload would double each callback.
            MenuListBox.PreviewDragEnter += OnPreviewDragEnter;
            MenuListBox.BeginDrag        += OnBeginDrag;
            MenuListBox.CanDrop          += OnCanDrop;
            MenuListBox.Dropped          += OnDropped;
        }
        //-------------------------------------------------
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Clearing the flag lets the next Loaded attach the handlers again.
            _isLoaded = false;

            if (MenuListBox != null)
            {
                MenuListBox.PreviewDragEnter -= OnPreviewDragEnter;
                MenuListBox.BeginDrag        -= OnBeginDrag;
                MenuListBox.CanDrop          -= OnCanDrop;
                MenuListBox.Dropped          -= OnDropped;
            }
        }
        #region DragAndDrop   
        //-------------------------------------------------
        private void OnPreviewDragEnter(object sender, DragEventArgs e)
        {
            // Buttons and chapter markers can only be linked to an existing menu, so for them only
            // a drop onto an item is allowed. Any other data may land on the background or on
            // either side of an item. The chosen flags stay in force until the next drag enter or
            // BeginDrag.
            if (e.Data.GetDataPresent(DragDropFormats.DVDButton) ||
                    e.Data.GetDataPresent(DragDropFormats.DVDMarker))
            {
                MenuListBox.AllowDropFlags = DropFlags.OntoChild;
            }
            else
            {
                MenuListBox.AllowDropFlags = (DropFlags.OntoRoot | DropFlags.OntoRoot | DropFlags.LeftHandChild | DropFlags.RightHandChild);
            }
        }
        //-------------------------------------------------
        private void OnBeginDrag(object sender, DraggingEventArgs e)
        {
            // Without a model there is nothing to drag, so no data object is set.
            if (MyModel == null)
            {
                return;
            }
            if (e.RelatedSource is DVDMenuListBoxItem)
            {
                // Restores the wide drop flags, which an earlier drag enter with button or marker
                // data may have narrowed to OntoChild.
                MenuListBox.AllowDropFlags = (DropFlags.OntoRoot | DropFlags.OntoRoot | DropFlags.LeftHandChild | DropFlags.RightHandChild);
                DVDMenuListBoxItem dvdMenuListBoxItem = e.RelatedSource as DVDMenuListBoxItem;
                if (dvdMenuListBoxItem.Content is IMenuListItem)
                {
                    const int numItemsInDrag = 5;     // We create a grid with up to 5 thumbnails
                    IMenuListItem myMenuListItem = dvdMenuListBoxItem.Content as IMenuListItem;

                    // The model decides which menus travel with this item; the whole list becomes
                    // the payload, and only the thumbnails are capped.
                    IList<IMenuListItem> menusForDrag = MyModel.GetMenusForDrag(myMenuListItem);
                    int count = 0;

                    ItemContainerGenerator myGenerater = MenuListBox.ItemContainerGenerator;
                    List<UIElement> dragFeedbackMenuThumbnails = new List<UIElement>();
                    foreach (IMenuListItem menu in menusForDrag)
                    {
                        // Items without a generated container yield null here and add no
                        // thumbnail.
                        DependencyObject containerForThumb = myGenerater.ContainerFromItem(menu);
                        if (containerForThumb is FrameworkElement)
                        {
                            MenuListThumbnail thumbnail = VisualTree.FindAssignableChild<MenuListThumbnail>(containerForThumb as UIElement);
                            if (thumbnail != null)
                            {
                                dragFeedbackMenuThumbnails.Add(thumbnail);
                                // count grows only when a thumbnail is found, so the loop stops
                                // after five thumbnails rather than five menus. With eight menus
                                // and no container for the third, the thumbnails come from menus
                                // 1, 2, 4, 5 and 6.
                                ++count;
                            }
                        }

                        if (count == numItemsInDrag)
                        {
                            break;
                        }
                    }
                    // When no thumbnail was found, no data object or feedback is set.
                    if (dragFeedbackMenuThumbnails.Count > 0)
                    {
                        // An empty or null menu list stops the drag setup here, before any data
                        // object is set.
                        IList<IDVDMenu> dvdMenuList = MyModel.GetIDVDMenuFromIMenuListItem(menusForDrag);
                        if (dvdMenuList == null || dvdMenuList.Count == 0)
                        {
                            return;
                        }
                        e.AllowedEffects = DragDropEffects.Link;
                        // The payload is the DVDMenu format, which OnCanDrop and OnDropped treat
                        // as a move when it is dropped back on this list.
                        e.DataObject = new DataObject(DragDropFormats.DVDMenu, dvdMenuList);
                        // The feedback gets the full menu count, which can be larger than the
                        // number of thumbnails shown, for example 8 menus with 5 thumbnails.
                        e.DragFeedback = new DragFeedbackControl(dragFeedbackMenuThumbnails, menusForDrag.Count);
                        e.DragFeedbackLayoutType = LayoutType.Pile;
                        e.DragFeedbackOffset = new Point(0,0);
                    }
                }
            }
        }
        //-------------------------------------------------
        private void OnCanDrop(object sender, DropEventArgs e)
        {
            // Determine if we can drop this data for the specified drag style
            // at the drop site/tracker.

            if (MyModel == null)
            {
                return;
            }
            else if (e.DragEventArgs.Data.GetDataPresent(DragDropFormats.DbObjectList))
            {
                
                // A DbObjectList payload holds database objects that are to become menus, either
                // replacing one or being added.
                List<IDbObject> dbObjectList = DataObjectHelper.GetData(e.DragEventArgs.Data, DragDropFormats.DbObjectList) as List<IDbObject>;
                
                if (dbObjectList != null && MyModel != null)
                {
                   
                    // A drop onto an item asks whether the dragged objects can replace the menu at
                    // that item's position.
                    if (e.DropFlags == DropFlags.OntoChild)
                    {
                        int targetIndex = this.GetTargetIndex(e);
                        if (MyModel.CanReplaceMenu(dbObjectList,targetIndex) == true )
                        {
                            e.DragEventArgs.Effects = DragDropEffects.All;
                            return;
                        }
                    }
                    else if (e.DropFlags == DropFlags.OntoRoot)
                    {
                        // For a drop on the background the test places the new menus at the end,
                        // at an index equal to the item count.
                        int newIndex = MenuListBox.Items.Count;
                        if(MyModel.CanAddMenu(dbObjectList, newIndex) == true)
                        {
                            e.DragEventArgs.Effects = DragDropEffects.All;
                            return;
                        }
                    }
                    else//Drag and drop link disabled, replace with insert.
                    {
                        // A drop on an item's left side inserts before it and a right side inserts
                        // after it. Target index 2 with RightHandChild becomes 3.
                        int targetIndex = this.GetTargetIndex(e);
						if (targetIndex >= 0 && e.DropFlags == DropFlags.RightHandChild)
						{
							targetIndex++;
						}

                        if (MyModel.CanAddMenu(dbObjectList, targetIndex) == true)
                        {
                            e.DragEventArgs.Effects = DragDropEffects.All;
                            return;
                        }

                    }
                }
                
            }
            else if (e.DragEventArgs.Data.GetDataPresent(DragDropFormats.DVDMarker))
            {
                // A marker is accepted only on an item and only when OnCanDropMarker's test
                // command succeeds.
                IChapterListItem marker = DataObjectHelper.GetData(e.DragEventArgs.Data, DragDropFormats.DVDMarker) as IChapterListItem;
                if (marker != null && e.DropFlags == DropFlags.OntoChild && OnCanDropMarker(sender, e) == true)
                {
                    e.DragEventArgs.Effects = DragDropEffects.Link;
                    return;
                }
            }
            else if (e.DragEventArgs.Data.GetDataPresent(DragDropFormats.DVDButton))
            {
                // Test mode: the button link is checked but not performed.
                IDVDButtonInfo buttonInfo = DataObjectHelper.GetData(e.DragEventArgs.Data, DragDropFormats.DVDButton) as IDVDButtonInfo;
                if (e.DropFlags == DropFlags.OntoChild && DoLinkButtonToMenuCommand(e, buttonInfo, true) == true)
                {
                    e.DragEventArgs.Effects = DragDropEffects.Link;
                    return;
                }
            }
            else if (e.DragEventArgs.Data.GetDataPresent(DragDropFormats.DVDMenu) && this.DoMoveMenu(sender, e, true) == true)//Drag and drop link disabled
            {
                // Menus dragged from this list report a Link effect when the model accepts the
                // move in test mode.
                e.DragEventArgs.Effects = DragDropEffects.Link;
                return;
            }
            // Every path that did not return refuses the drop; DropFlags.None signals no valid
            // drop site.
            e.DragEventArgs.Effects = DragDropEffects.None;
            e.DropFlags = DropFlags.None;
        }
        //-------------------------------------------------
        private bool DoMoveMenu( object sender, DropEventArgs e, bool CanDoTestOnly)
        {
            // Dragged menus are matched to list rows by ObjectId, because the payload holds
            // IDVDMenu objects and not the list's own items.
            IList<IDVDMenu> dvdMenus = DataObjectHelper.GetData(e.DragEventArgs.Data, DragDropFormats.DVDMenu) as IList<IDVDMenu>;
            if (dvdMenus != null)
            {
                if (dvdMenus.Count > 0)
                {
                    // Gathers the list positions of the dragged menus. With items A, B, C, D and
                    // B, D dragged, the result is {1, 3}. The inner break adds each row at most
                    // once.
                    uint movingIndacesStart = 0;
                    IList<uint> movingMenuIndices = new List<uint>();
                    foreach (IMenuListItem item in MenuListBox.Items)
                    {
                        foreach (IDVDMenu menu in dvdMenus)
                        {
                            if (item.ObjectId == menu.ObjectId)
                            {
                                movingMenuIndices.Add(movingIndacesStart);
                                break;
                            }
                        }
                        ++movingIndacesStart;
                    }

                    if (e.DropFlags == DropFlags.OntoRoot)
                    {
                        // Returns null only when the flags are not OntoRoot or the list box is
                        // missing; otherwise the value is at least 0, so the uint cast below is
                        // valid.
                        int? newIndex = GetElementIndexRightOfDropPoint(e);
                        if ( newIndex == null )
                        {
                            return false;
                        }
                        return MyModel.DVDMenuMoveCommand(movingMenuIndices, (uint)newIndex, CanDoTestOnly);
                    }
                    else//Drag and drop link disabled, replace link with insert.
                    {
                        
                        int targetIndex = this.GetTargetIndex(e);
                        // The drop site is not a menu item in this list, so no move is possible.
                        if (targetIndex < 0 )
                        {
                            return false;
                        }
						// A drop onto an item and a drop on its right side both insert after it; a
						// left-side drop keeps the index and inserts before. Target 1 dropped on
						// the right gives 2.
						if (e.DropFlags == DropFlags.OntoChild || e.DropFlags == DropFlags.RightHandChild)
                        {
							targetIndex = targetIndex + 1;
                        }
                        return MyModel.DVDMenuMoveCommand(movingMenuIndices, (uint)targetIndex, CanDoTestOnly);
                        
                    }
                }
            }
            return false;
        }
        //-------------------------------------------------
        private bool OnCanDropMarker(object sender, DropEventArgs e)
        {
            IChapterListItem marker = DataObjectHelper.GetData(e.DragEventArgs.Data, DragDropFormats.DVDMarker) as IChapterListItem;

            // Only chapter markers of type Start are accepted; the model then decides in test mode
            // whether the target menu can take the return link.
            return (marker != null) &&
                   (marker.ItemType == ChapterListItemType.Start) &&
                   (DoSetProgramChainReturnCommand(marker.LinkUID, GetTargetIndex(e), true));
        }
        //-------------------------------------------------
        private bool DoSetProgramChainReturnCommand(uint LinkUid, int TargetMenuIndex, bool CanDoTestOnly)
        {
            if (MyModel == null)
            {
                return false;
            }
            // The model command takes a list of link ids, so the single id is wrapped.
            IList<uint> linkUidList = new List<uint>();
            linkUidList.Add(LinkUid);
           
            return ( MyModel.DVDSetProgramChainReturnCommand(linkUidList, TargetMenuIndex, CanDoTestOnly) == true);
           
        }
        //-------------------------------------------------
        private void OnDropped(object sender, DropEventArgs e)
        {
            // Mirrors OnCanDrop branch by branch but runs each command for real instead of testing
            // it.
            if (e.DragEventArgs.Data.GetDataPresent(DragDropFormats.DbObjectList))
            {
                if (MyModel == null)
                {
                    return;
                }
                List<IDbObject> dbObjectList = DataObjectHelper.GetData(e.DragEventArgs.Data, DragDropFormats.DbObjectList) as List<IDbObject>;
                if (e.DropFlags == DropFlags.OntoChild)
                {
                    int targetIndex = this.GetTargetIndex(e);                  
                    // Replaces the menu at the target item's position with the dropped objects.
                    MyModel.ReplaceMenuCommand(dbObjectList, targetIndex );
                }
                else if (e.DropFlags == DropFlags.OntoRoot)
                {
                    // Unlike the test in OnCanDrop, the real add on the background uses the
                    // pointer position, so menus land before the first item whose left edge is at
                    // or right of the pointer.
                    int? targetIndex = GetElementIndexRightOfDropPoint(e);
                    if (targetIndex != null)
                    {
                        MyModel.AddMenuCommand(dbObjectList, (int)targetIndex);
                    }
                }
                else//Drag and drop link disabled
                {
                    int targetIndex = this.GetTargetIndex(e);
                    // The same left/right rule as in OnCanDrop: a right-side drop inserts one past
                    // the target item.
                    if (targetIndex >= 0 && e.DropFlags == DropFlags.RightHandChild)
                    {
                        targetIndex++;
                    }
                    MyModel.AddMenuCommand(dbObjectList, targetIndex);
                }
            }
            else if (e.DragEventArgs.Data.GetDataPresent(DragDropFormats.DVDMarker))
            {
                IChapterListItem marker = DataObjectHelper.GetData(e.DragEventArgs.Data, DragDropFormats.DVDMarker) as IChapterListItem;
                if (marker != null && e.DropFlags == DropFlags.OntoChild)
                {
                    // Same Start-type rule as OnCanDropMarker, now applied for real.
                    DoSetProgramChainReturnCommand(marker.LinkUID, GetTargetIndex(e), false);
                }
            }
            else if (e.DragEventArgs.Data.GetDataPresent(DragDropFormats.DVDButton))
            {
                IDVDButtonInfo buttonInfo = DataObjectHelper.GetData(e.DragEventArgs.Data, DragDropFormats.DVDButton) as IDVDButtonInfo;
                if (e.DropFlags == DropFlags.OntoChild)
                {
                    // Links the first dragged button to the menu under the pointer.
                    DoLinkButtonToMenuCommand(e, buttonInfo, false);
                }
            }
            else if (e.DragEventArgs.Data.GetDataPresent(DragDropFormats.DVDMenu))//Drag and drop link disabled.
            {
                IList<IDVDMenu> dvdMenus = DataObjectHelper.GetData(e.DragEventArgs.Data, DragDropFormats.DVDMenu) as IList<IDVDMenu>;
                if (dvdMenus != null)
                {
                    // A move is performed for all four placements; DoMoveMenu splits background
                    // drops from item drops.
                    if ((e.DropFlags == DropFlags.OntoRoot) || (e.DropFlags == DropFlags.OntoChild) || (e.DropFlags == DropFlags.LeftHandChild) ||
                        (e.DropFlags == DropFlags.RightHandChild))
                        
                    {
                        DoMoveMenu(sender, e, false);
                    }
                }
            }
            // Marks the drop as consumed whatever branch ran.
            e.Handled = true;
        }
        //-------------------------------------------------
        private int? GetElementIndexRightOfDropPoint(DropEventArgs e)
        {
            // Get the drop location in our coordinates
            if (e.DropFlags != DropFlags.OntoRoot)
            {
                return null;
            }
            // Position in this control's coordinates, so it can be compared with the item
            // positions translated below.
            Point dropPoint = e.DragEventArgs.GetPosition(this);
            if (MenuListBox != null)
            {
                if (MenuListBox.Items.Count > 0)
                {
                    ItemContainerGenerator generator = MenuListBox.ItemContainerGenerator;
                    if (generator != null)
                    {
                        int index = 0;
                        foreach (IMenuListItem listItem in MenuListBox.Items)
                        {
                            DependencyObject container = generator.ContainerFromItem(listItem);
                            if (container is UIElement)
                            {
                                // The top-left corner of each item's container, in the same
                                // coordinates as the drop point.
                                Point containerPoint = (container as UIElement).TranslatePoint(new Point(0, 0), this);
                                // Only X is compared, so items are treated as laid out left to
                                // right. With left edges at 0, 120 and 240, a drop at X=130 gives
                                // index 2 and a drop at X=0 gives 0.
                                if (dropPoint.X <= containerPoint.X)
                                {
                                    return index;
                                }
                            }
                            ++index;
                        }
                    }
                }
                // When the list is empty or the pointer is past every item, the drop appends at
                // the end.
                return (MenuListBox.Items.Count);
            }
            return null;
        }
        //-------------------------------------------------
        private bool DoLinkButtonToMenuCommand(DropEventArgs DropArgs, IDVDButtonInfo ButtonInfo, bool CanDoTestOnly)
        {
            if (MyModel != null)
            {
                if (ButtonInfo != null)
                {
                    // Only the first button id is linked; any further ids are ignored.
                    if (ButtonInfo.ButtonIds.Count > 0)
                    {
                        int targetMenu = GetTargetIndex(DropArgs);
                        if (targetMenu >= 0)
                        {
                            // targetMenu was checked to be non-negative, so the uint cast keeps
                            // its value.
                            return MyModel.LinkButtontoMenuCommand(ButtonInfo.ButtonIds[0], (uint)targetMenu, CanDoTestOnly);
                        }
                    }
                }
            }
            return false;
        }
        //-------------------------------------------------
        private int GetTargetIndex(DropEventArgs e)
        {
            
            // RelatedTarget is the element under the drop; anything other than a
            // DVDMenuListBoxItem gives -1.
            DVDMenuListBoxItem dvdMenuListBoxItem = e.RelatedTarget as DVDMenuListBoxItem;

            if (dvdMenuListBoxItem == null || dvdMenuListBoxItem.Content == null)
            {
                return -1;
            }

            if (dvdMenuListBoxItem.Content is IMenuListItem)
            {
                IMenuListItem myMenuListItem = dvdMenuListBoxItem.Content as IMenuListItem;
                if (this.MenuListBox != null && this.MenuListBox.Items != null)
                {
                    // IndexOf returns -1 when the item is no longer in the list, so -1 means no
                    // valid target in every path.
                    int myTargetIndex = this.MenuListBox.Items.IndexOf(myMenuListItem); 
                    return myTargetIndex;
                }
            }
            return -1;
        }
        //-------------------------------------------------
        private void OnAutoModeButton_Click(object sender, RoutedEventArgs e)
        {
            // The direct cast requires the sender to be a Button; any other sender throws.
            Button button = (Button)sender;
            IMenuListItem myListItem = button.DataContext as IMenuListItem;
            if (myListItem != null && MyModel != null)
            {
                MyModel.SetSceneSelectionModeCommand(myListItem);
            }
        }
        //-------------------------------------------------
        private void OnCreateSceneSelectionButton_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern as the auto-mode button: the button's DataContext is the list item.
            Button button = (Button)sender;
            IMenuListItem myListItem = button.DataContext as IMenuListItem;
            if (myListItem != null && MyModel != null)
            {
                MyModel.PopulateSceneSelectionCommand(myListItem);
            }
        }
        #endregion
    }
}
