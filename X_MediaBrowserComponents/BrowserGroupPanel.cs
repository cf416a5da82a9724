/*
 * Shows a list of uint record ids as tiles in a virtualizing tile panel, which is this decorator's
 * only child, and splits them into contiguous groups named by the first GroupDescription. A second
 * panel of group header models floats above the tiles in the adorner layer. Changes to Items flow
 * through OnItemsCollectionChanged into incremental add and remove helpers that shift, split or
 * merge group start indices, while a Reset or a cleared panel leads to a full rebuild in
 * CreateGroupsFromItems. Most changes only mark the headers stale, and OnRender or
 * OnGroupLayoutChanged rebuild or relayout them later. Loaded and Unloaded attach and release the
 * handlers and the selection adorner, and the collapsed group names are read from and saved to
 * settings as one set.
 */
#nullable enable
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    /// <summary>
    /// Serves as the ISelectionInfo for its own SelectionAdorner, translating between visual
    /// containers in the tile panel and uint record ids for lasso, range and keyboard selection.
    /// </summary>
    internal class BrowserGroupPanel : Decorator, Braveren.AppFramework.WPF.ISelectionInfo<FrameworkElement, uint>
    {
        #region Dependency Properties

        /// <summary>
        /// Source list whose elements are all unboxed as uint by GetRecordIdFromItem, so elements
        /// of any other type throw. The tile panel keeps its own copy in ItemsPanel.Items, and the
        /// incremental helpers expect the two lists to match index for index.
        /// </summary>
        public System.Collections.IList? Items
        {
            get { return (System.Collections.IList?)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        /// <summary>
        /// Any change remeasures, rearranges and rerenders this panel, and the callback moves the
        /// CollectionChanged subscription from the old list to the new one.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ItemsProperty =
            System.Windows.DependencyProperty.Register(
                nameof(Items),
                typeof(System.Collections.IList),
                typeof(BrowserGroupPanel),
                new System.Windows.FrameworkPropertyMetadata(null,
                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                    FrameworkPropertyMetadataOptions.AffectsArrange |
                    FrameworkPropertyMetadataOptions.AffectsRender,
                    new PropertyChangedCallback(OnItemsPropertyChanged)));

        /// <summary>
        /// Groups are rebuilt at once only after the panel is loaded; before that,
        /// PreLoadInitialize does the first InitGroups when Loaded fires.
        /// </summary>
        public static void OnItemsPropertyChanged(DependencyObject? d, DependencyPropertyChangedEventArgs e)
        {
            BrowserGroupPanel? panel = d as BrowserGroupPanel;

            if (panel != null)
            {
                // The old list is unsubscribed so its later changes are not applied against the
                // new list's indices.
                panel.ReleaseItemsChangedHandler(e.OldValue as System.Collections.Specialized.INotifyCollectionChanged);
                panel.AddItemsChangedHandler(e.NewValue as System.Collections.Specialized.INotifyCollectionChanged);

                if (panel.IsLoaded)
                {
                    panel.InitGroups();
                }
            }
        }

        /// <summary>
        /// The template's root must be a VirtualizingTilePanel; it is instantiated lazily the first
        /// time the ItemsPanel property is read.
        /// </summary>
        public System.Windows.DataTemplate ItemsPanelTemplate
        {
            get { return (System.Windows.DataTemplate)GetValue(ItemsPanelTemplateProperty); }
            set { SetValue(ItemsPanelTemplateProperty, value); }
        }

        public static readonly System.Windows.DependencyProperty ItemsPanelTemplateProperty =
            System.Windows.DependencyProperty.Register(
                nameof(ItemsPanelTemplate),
                typeof(System.Windows.DataTemplate), 
                typeof(BrowserGroupPanel),
                new PropertyMetadata(OnItemsPanelTemplateChanged));

        /// <summary>
        /// Only the current panel is torn down here; the new template is loaded on the next read of
        /// ItemsPanel, and the flag set by ClearItemsPanel makes the next render or collection
        /// change refill it from Items.
        /// </summary>
        private static void OnItemsPanelTemplateChanged(System.Windows.DependencyObject? d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            BrowserGroupPanel bgp = (d as BrowserGroupPanel)!;

            if (bgp.ItemsPanel != null)
            {
                bgp.ClearItemsPanel();
                bgp.RemoveItemsPanel();
            }
        }

        /// <summary>
        /// The template's root must be a VirtualizingPanelBase that holds GroupHeaderModel items;
        /// unlike the items panel, it is replaced at once when the template changes.
        /// </summary>
        public System.Windows.DataTemplate GroupsPanelTemplate
        {
            get { return (System.Windows.DataTemplate)GetValue(GroupsPanelTemplateProperty); }
            set { SetValue(GroupsPanelTemplateProperty, value); }
        }

        public static readonly System.Windows.DependencyProperty GroupsPanelTemplateProperty =
            System.Windows.DependencyProperty.Register(
                nameof(GroupsPanelTemplate),
                typeof(System.Windows.DataTemplate), 
                typeof(BrowserGroupPanel),
                new PropertyMetadata(OnGroupsPanelTemplateChanged));

        /// <summary>
        /// The old header models are shut down and the old panel is removed before the new template
        /// is loaded, and the layout refresh afterwards gives the new panel header positions to
        /// show.
        /// </summary>
        private static void OnGroupsPanelTemplateChanged(System.Windows.DependencyObject? d, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            BrowserGroupPanel bgp = (d as BrowserGroupPanel)!;

            if (bgp._groupsPanel != null)
            {
                bgp.ClearGroupsPanel();
                bgp.RemoveGroupsPanel();
            }
            bgp.SetGroupsPanel();
            bgp.RefreshGroupLayout();
        }

        /// <summary>
        /// OnRender paints this brush over the full render size, but only after PreLoadInitialize
        /// has run.
        /// </summary>
        public System.Windows.Media.Brush Background
        {
            get { return (System.Windows.Media.Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        public static readonly System.Windows.DependencyProperty BackgroundProperty =
            System.Windows.DependencyProperty.Register(
                nameof(Background),
                typeof(System.Windows.Media.Brush),
                typeof(BrowserGroupPanel)); 

        /// <summary>
        /// Defaults to true and is copied into the selection adorner when the adorner is created
        /// and on every later change.
        /// </summary>
        public bool SelectOnMouseUp
        {
            get { return (bool)GetValue(SelectOnMouseUpProperty); }
            set { SetValue(SelectOnMouseUpProperty, value); }
        }

        public static readonly System.Windows.DependencyProperty SelectOnMouseUpProperty =
            System.Windows.DependencyProperty.Register(
                nameof(SelectOnMouseUp),
                typeof(bool),
                typeof(BrowserGroupPanel),
                new PropertyMetadata(true, new PropertyChangedCallback(OnSelectOnMouseUpChanged))); 

        private static void OnSelectOnMouseUpChanged(DependencyObject? d, DependencyPropertyChangedEventArgs e)
        {
            BrowserGroupPanel? bgp = d as BrowserGroupPanel;

            // Propogate value to selection adorner so it does not lose the setting made in xaml.
            if (bgp != null && bgp._selectionAdorner != null)
            {
                bgp._selectionAdorner.SelectOnMouseUp = bgp.SelectOnMouseUp;
            }
        }

        /// <summary>
        /// Header space given to each ItemGroup when it is created. It is exposed as
        /// GroupHeaderHeight, and a new value applies only to groups created afterwards.
        /// </summary>
        private double _groupHeaderSpacing = 50;

        #endregion

        #region Members
        /// <summary>
        /// Both services are fetched once through PublicInterface.Get in the static constructor and
        /// shared by every instance; a null settings service turns off reading and writing the
        /// collapsed-group set.
        /// </summary>
        private static readonly Braveren.AppFramework.ISettings _settings;
        /// <summary>
        /// Asked whether a record id still exists, so that MergeSplitGroups and
        /// RemoveItemsFromPanel do not give groups to ids whose records are gone.
        /// </summary>
        private static readonly Braveren.TaltaNia.AssetDb.IAssetDbQuery _assetDbQuery;
        /// <summary>
        /// Created in PreLoadInitialize with this panel as both the adorned element and the
        /// selection info, and detached and cleared in OnUnloaded.
        /// </summary>
        private Braveren.AppFramework.WPF.SelectionAdorner<System.Windows.FrameworkElement, uint>? _selectionAdorner;
        /// <summary>
        /// Filled from the DataContext model on the first read of the SelectionModel property and
        /// kept afterwards; GetSelectedItemCount and Navigate read this field directly, so that
        /// property must have been read first.
        /// </summary>
        private Braveren.AppFramework.WPF.SelectionModel<uint>? _selectionModel;
        private System.Windows.Controls.ScrollViewer? _scrollOwner;
        private Braveren.AppFramework.WPF.VirtualizingTilePanel? _itemsPanel;
        /// <summary>
        /// The header panel is hosted in the adorner layer, not as a child, so it is drawn above
        /// the tiles and its size has to be set by hand in UpdateGroupsLayerSize.
        /// </summary>
        private Braveren.AppFramework.WPF.VirtualizingPanelBase? _groupsPanel;
        /// <summary>
        /// False means the header models no longer match the groups. RefreshGroupHeaders reads
        /// false as "build every header model again" and true as "only move the existing ones".
        /// </summary>
        private bool _isGroupHeadersValid;
        private Braveren.AppFramework.WPF.FrameworkElementAdorner? _groupsPanelAdorner;
        private AdornerLayer? _groupsAdornerLayer;
        /// <summary>
        /// These commands are handed to every GroupHeaderModel, so a header can toggle its own
        /// group (the parameter is the group index) or expand or collapse all groups.
        /// </summary>
        private Braveren.AppFramework.WPF.ModelCommand _expandAllGroupsCommand;
        private Braveren.AppFramework.WPF.ModelCommand _collapseAllGroupsCommand;
        private Braveren.AppFramework.WPF.ModelCommand _toggleExpandGroupCommand;
        /// <summary>
        /// Names of the collapsed groups. Because the whole set is saved under the key
        /// CollapsedGroups, a name stays collapsed across reloads and for any grouping that
        /// produces the same name.
        /// </summary>
        private System.Collections.Generic.HashSet<string> _collapsedGroupNames = new System.Collections.Generic.HashSet<string>();
        /// <summary>
        /// Makes PreLoadInitialize run once per load even though Loaded, InitGroups and outside
        /// callers all call it; OnUnloaded clears it, and OnRender draws nothing while it is false.
        /// </summary>
        private bool _preLoadInitialized;
        /// <summary>
        /// Set when the panel's items and groups have been emptied. The next collection change,
        /// render or GetGroupInfo then rebuilds everything from Items instead of applying an
        /// incremental update to an empty panel.
        /// </summary>
        private bool _mustInitGroupsBeforeItemsUpdate;

        /// <summary>
        /// Only the first description decides the grouping; any further entries do not change how
        /// items are grouped.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<System.ComponentModel.GroupDescription>? _groupDescriptions;
        #endregion // Members

        #region Constructors
        static BrowserGroupPanel()
        {
            // Both lookups run once for the type, before the first instance is created.
            _settings = Braveren.AppFramework.PublicInterface.Get<Braveren.AppFramework.ISettings>();
            _assetDbQuery = Braveren.AppFramework.PublicInterface.Get<Braveren.TaltaNia.AssetDb.IAssetDbQuery>();
        }

        public BrowserGroupPanel()
        {
            this.Loaded += new RoutedEventHandler(OnLoaded);
            this.Unloaded += new RoutedEventHandler(OnUnloaded);
            // The commands exist from construction on, so header models built at any later point
            // can use them.
            _expandAllGroupsCommand = new Braveren.AppFramework.WPF.ModelCommand(ExecuteExpandAllGroups);
            _collapseAllGroupsCommand = new Braveren.AppFramework.WPF.ModelCommand(ExecuteCollapseAllGroups); 
            _toggleExpandGroupCommand = new Braveren.AppFramework.WPF.ModelCommand(ExecuteToggleExpandGroup);
        }
        #endregion // Constructor

        #region Properties
        /// <summary>
        /// Only ToggleExpandGroup sets this, and nothing in this class clears it, so whoever reads
        /// it also resets it.
        /// </summary>
        internal bool IsExpandStateChanged { get; set; }

        private Braveren.AppFramework.WPF.SelectionModel<uint>? SelectionModel
        {
            get
            {
                if (_selectionModel == null)
                {
                    // The DataContext is cast directly and then dereferenced, so this property can
                    // only be read once a media library model has been assigned.
                    Braveren.NGStudio.Api.IMediaLibraryModel model = (Braveren.NGStudio.Api.IMediaLibraryModel)this.DataContext;
                    _selectionModel = model.SelectionModel;
                }
                return _selectionModel;
            }
        }

        /// <summary>
        /// Hands the scroll viewer to the header panel so the headers scroll with the tiles. The
        /// old handlers are always uninstalled first, so assigning it again does not stack them. If
        /// no header panel exists yet, SetGroupsPanel installs the handler when it creates one.
        /// </summary>
        public System.Windows.Controls.ScrollViewer? ScrollOwner
        {
            private get { return _scrollOwner; }
            set
            {
                _scrollOwner = value;
                if (_groupsPanel != null)
                {
                    _groupsPanel.UninstallScrollHandlers();
                    if (_scrollOwner != null)
                    {
                        _groupsPanel.InstallScrollHandler(_scrollOwner);
                    }
                }
            }
        }
        #endregion // Properties

        #region Items property methods
        /// <summary>
        /// The handler is removed before it is added, so it stays attached once even though both
        /// OnItemsPropertyChanged and PreLoadInitialize subscribe the same list.
        /// </summary>
        private void AddItemsChangedHandler(System.Collections.Specialized.INotifyCollectionChanged? notify)
        {
            if (notify != null)
            {
                ReleaseItemsChangedHandler(notify);
                notify.CollectionChanged += OnItemsCollectionChanged;
            }
        }

        private void ReleaseItemsChangedHandler(System.Collections.Specialized.INotifyCollectionChanged? notify)
        {
            if (notify != null)
            {
                notify.CollectionChanged -= OnItemsCollectionChanged;
            }
        }
    
        /// <summary>
        /// A pending rebuild comes before the event. CreateGroupsFromItems copies the whole current
        /// Items list, which already contains the change, so applying the event afterwards would
        /// insert or remove the same items a second time.
        /// </summary>
        public void OnItemsCollectionChanged(
            object? sender,
            System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (EnsureGroupsInitialized())
            {
                // The groups were just rebuilt from the items.
                return;
            }

            // Only Reset, Add, Remove and Replace change the panel here; any other action only
            // marks the headers stale.
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    InitGroups();
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    AddItemsToPanel(e.NewItems, e.NewStartingIndex);
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    RemoveItemsFromPanel(e.OldStartingIndex, e.OldItems);
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                    RemoveItemsFromPanel(e.OldStartingIndex, e.OldItems);
                    AddItemToPanel(e.NewItems[0], e.NewStartingIndex);
                    break;
            }
            // Header names, item counts and selected counts may now be out of date, so the headers
            // are marked for rebuild at the next render.
            InvalidateGroupHeaders();
        }
        #endregion // Items property methods

        #region ItemsPanel and GroupsPanel Properties

        /// <summary>
        /// The panel is taken out of the visual tree and its layout event is unhooked, so a panel
        /// built from a new template starts without old subscriptions.
        /// </summary>
        private void RemoveItemsPanel()
        {
            if (_itemsPanel != null)
            {
                this.Child = null;
                _itemsPanel.GroupLayoutChanged -= new Action(OnGroupLayoutChanged);
                _itemsPanel = null;
            }
        }

        /// <summary>
        /// Reading this creates the items panel if a template is set, because the ItemsPanel getter
        /// loads it lazily; with no template it returns 0.
        /// </summary>
        public double ColumnWidth
        {
            get
            {
                Braveren.AppFramework.WPF.VirtualizingTilePanel? panel = this.ItemsPanel;
                return panel == null ? 0 : panel.ColumnWidth;
            }
        }

        public double RowHeight
        {
            get
            {
                Braveren.AppFramework.WPF.VirtualizingTilePanel? panel = this.ItemsPanel;
                return panel == null ? 0 : panel.RowHeight;
            }
        }

        /// <summary>
        /// Changes only the spacing handed to groups created later; existing groups keep their
        /// HeaderSpacing.
        /// </summary>
        public double GroupHeaderHeight
        {
            get { return _groupHeaderSpacing; }
            set
            {
                _groupHeaderSpacing = value;
            }
        }

        #endregion // ItemsPanel and GroupsPanel Properties

        #region GroupInfo
        /// <summary>
        /// Forwards to the tile panel, which must already exist.
        /// </summary>
        public Braveren.AppFramework.WPF.VirtualizingTilePanel.ItemGroup GetItemGroupInfo(object item)
        {
            return ItemsPanel!.GetGroupContainingItem(item);
        }

        /// <summary>
        /// Turns the panel-relative rectangle into this control's coordinates. An empty rectangle
        /// from the panel is returned as Rect.Empty without being shifted.
        /// </summary>
        public Rect GetItemRect(object item)
        {
            Rect rect = ItemsPanel!.GetItemRect(item);

            if (!rect.IsEmpty)
            {
                // Translating the origin gives the panel's offset inside this control; for
                // example, an offset of (0,12) moves a rect at (40,100) to (40,112).
                Point translation = ItemsPanel.TranslatePoint(new Point(0, 0), this);
                rect.X += translation.X;
                rect.Y += translation.Y;
                return rect;
            }

            return Rect.Empty;
        }

        public UIElement? GetControlForItem(object item)
        {
            // A negative index means the item is not in the panel's list.
            int index = ItemsPanel!.GetItemIndex(item);
            if (index < 0)
            {
                return null;
            }

            return ItemsPanel.GetContainerForItemIndex(index);
        }
        #endregion

        #region Helpers
        private uint GetRecordIdFromItem(object item)
        {
            // Unboxing requires the boxed value to be exactly a uint, so a boxed int or any other
            // type throws InvalidCastException.
            return (uint)(item);
        }

        /// <summary>
        /// Names a group by running the description on the group's first panel item; for example, a
        /// group that starts at item 14 is named from ItemsPanel.Items[14]. Returns empty text when
        /// there is no description.
        /// </summary>
        private string GetGroupName(GroupDescription? groupDesc, int groupIndex)
        {
            if (groupDesc == null)
            {
                return "";
            }

            var itemGroup = ItemsPanel!.ItemGroups![groupIndex];
            object firstItem = ItemsPanel.Items![itemGroup.StartItemIndex];
            return groupDesc.GroupNameFromItem(GetRecordIdFromItem(firstItem), 0, CultureInfo.CurrentCulture).ToString()!;
        }

        /// <summary>
        /// A range that starts at 0 and is as long as Items means the list was empty and was filled
        /// in one event, so a single bisection rebuild takes the place of inserting the items one
        /// by one.
        /// </summary>
        private void AddItemsToPanel(System.Collections.IList items, int newItemStartIndex)
        {
            // If this new addition has all the items then do an optimized addition and create the groups.
            if (newItemStartIndex == 0 && items.Count == Items!.Count)
            {
                CreateGroupsFromItems();
                return;
            }

            // Items are placed in ascending order, and each insertion shifts later group starts by
            // one before the next item is placed.
            int index = newItemStartIndex;
            foreach (object item in items)
            {
                AddItemToPanel(item, index++);
            }
        }

        /// <summary>
        /// Places one item into the panel and fixes the groups around it. Neighbour names are read
        /// from the source Items, which already holds the new item, so Items[i-1] and Items[i+1]
        /// are its final neighbours. Example: names A A B, inserting B at index 2 gives A A B B;
        /// the shift moves group B from 2 to 3, the previous name A differs, the next name B
        /// matches, so group B is moved back to start at 2.
        /// </summary>
        private void AddItemToPanel(object item, int newItemIndex)
        {
            GroupDescription? groupDesc = null;
            string newGroupKey = "";

            if (_groupDescriptions != null && _groupDescriptions.Count > 0)
            {
                // The shift happens first, so every group starting at or after the insertion
                // index, including one starting exactly there, moves down by one, and the
                // comparisons below work on post-insert positions.
                UpdateGroupItemOffsets(newItemIndex, newItemIndex + 1);

                groupDesc = _groupDescriptions[0];
                newGroupKey = groupDesc.GroupNameFromItem(item, 0, CultureInfo.CurrentCulture).ToString()!;

                string groupKey = "";
                if (newItemIndex > 0)
                {
#pragma warning disable 8602
                    groupKey = groupDesc.GroupNameFromItem(Items[newItemIndex - 1], 0, CultureInfo.CurrentCulture).ToString();
#pragma warning restore 8602
                }

                // When the name equals the previous item's name, the item simply extends that
                // group and no group entry changes.
                if (newItemIndex == 0 || (newGroupKey != groupKey))
                {
                    // The new item is not last, so the item that now follows it decides whether it
                    // starts its own group or joins the next one.
                    if (newItemIndex < Items!.Count - 1)
                    {
#pragma warning disable 8602
                        string nextGroupKey = groupDesc.GroupNameFromItem(Items[newItemIndex + 1], 0, CultureInfo.CurrentCulture).ToString()!;
#pragma warning restore 8602
                        if (newGroupKey != nextGroupKey)
                        {
                            AddNewGroup(newGroupKey, newItemIndex);
                        }
                        else
                        {
                            // The following group now starts at the new item.
                            ChangeGroupStart(newItemIndex + 1, newItemIndex);
                        }
                    }
                    else
                    {
                        // A last item whose name differs from the item before it always gets a
                        // group of its own.
                        AddNewGroup(newGroupKey, newItemIndex);
                    }
                }

                RefreshGroupLayout();
            }

            // This runs whether or not grouping is active; without a description the item is only
            // inserted.
            ItemsPanel!.Items!.Insert(newItemIndex, item);
        }

        /// <summary>
        /// Moves the group that starts at currentStartItemIndex to newStartItemIndex, or deletes it
        /// when another group already starts at the new index, so that no two groups share a start.
        /// Only the first group that matches is changed.
        /// </summary>
        private void ChangeGroupStart(int currentStartItemIndex, int newStartItemIndex)
        {
            bool isGroupStart = IsGroupStart(newStartItemIndex);

            System.Collections.Generic.IList<Braveren.AppFramework.WPF.VirtualizingTilePanel.ItemGroup>? groups = ItemsPanel!.ItemGroups;

            for (int index = 0; index < groups!.Count; index++)
            {
                Braveren.AppFramework.WPF.VirtualizingTilePanel.ItemGroup group = groups[index];
                if (group.StartItemIndex == currentStartItemIndex)
                {
                    if (isGroupStart)
                    {
                        groups.RemoveAt(index);
                    }
                    else
                    {
                        group.StartItemIndex = newStartItemIndex;
                    }
                    InvalidateGroupHeaders();
                    break;
                }
            }
        }

        /// <summary>
        /// Adds (newIndex - currentIndex) to every group start at or after currentIndex. An insert
        /// at 5 passes (5,6) and shifts by +1; removing three items at 5..7 passes (8,5), so a
        /// start at 10 becomes 7.
        /// </summary>
        private void UpdateGroupItemOffsets(int currentIndex, int newIndex)
        {
            var groups = ItemsPanel!.ItemGroups;

            for (int index = 0; index < groups!.Count; index++)
            {
                Braveren.AppFramework.WPF.VirtualizingTilePanel.ItemGroup group = groups[index];
                if (group.StartItemIndex >= currentIndex)
                {
                    group.StartItemIndex += newIndex - currentIndex;
                    InvalidateGroupHeaders();
                }
            }
        }

        /// <summary>
        /// Bounds are inclusive; removing items 4..6, for example, deletes groups that start at 4,
        /// 5 or 6. The loop walks backwards so RemoveAt does not skip the entry after a removed
        /// one.
        /// </summary>
        private void DeleteGroupsInRange(int startIndex, int endIndex)
        {
            var groups = ItemsPanel!.ItemGroups;

            // Delete the item separators.
            for (int index = groups!.Count - 1; index >= 0; index--)
            {
                Braveren.AppFramework.WPF.VirtualizingTilePanel.ItemGroup group = groups[index];
                if ((startIndex <= group.StartItemIndex) && (group.StartItemIndex <= endIndex))
                {
                    groups.RemoveAt(index);
                    InvalidateGroupHeaders();
                }
            }
        }

        /// <summary>
        /// Linear scan over the group list; the group count is expected to be small next to the
        /// item count.
        /// </summary>
        private bool IsGroupStart(int itemIndex)
        {
            foreach (Braveren.AppFramework.WPF.VirtualizingTilePanel.ItemGroup group in ItemsPanel!.ItemGroups!)
            {
                if (group.StartItemIndex == itemIndex)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Group bookkeeping runs before the panel items are removed, so the lookups below read the
        /// panel at its pre-removal positions. Example: groups A at 0, B at 3, C at 5; removing
        /// items 2..3 deletes group B, C moves from 5 to 3, then the item after the range (B at 4)
        /// differs from the item before it (A at 1) and nothing starts at 2, so a new B group
        /// starts at 2.
        /// </summary>
        private void RemoveItemsFromPanel(int itemIndex, System.Collections.IList removedItems)
        {
            Braveren.AppFramework.WPF.VirtualizingTilePanel? vtPanel = this.ItemsPanel;
            if (vtPanel == null)
            {
                return;
            }
            System.Collections.Generic.IList<object> panelItems = vtPanel.Items!;

            // An empty panel copy has nothing to remove and no groups to adjust.
            if (panelItems.Count == 0)
            {
                return;
            }

            GroupDescription? groupDesc = null;
            bool isGrouping = _groupDescriptions != null && _groupDescriptions.Count > 0;

            if (isGrouping)
            {
                groupDesc = _groupDescriptions![0];
                DeleteGroupsInRange(itemIndex, itemIndex + removedItems.Count - 1);
                UpdateGroupItemOffsets(itemIndex + removedItems.Count, itemIndex);

                // A new group boundary at itemIndex is only possible when some item follows the
                // removed range.
                if (itemIndex + removedItems.Count < panelItems.Count)
                {
                    string groupKey = "";
                    if (itemIndex > 0)
                    {
                        uint previousRecordId = this.GetRecordIdFromItem(panelItems[itemIndex - 1]);
                        groupKey = groupDesc.GroupNameFromItem(previousRecordId, 0, CultureInfo.CurrentCulture).ToString()!;
                    }

                    uint nextRecordId = this.GetRecordIdFromItem(panelItems[itemIndex + removedItems.Count]);
                    // If the following record no longer exists, no group is made for it here;
                    // MergeSplitGroups skips such ids in the same way.
                    if (_assetDbQuery.RecordExists(nextRecordId))
                    {
                        string nextGroupKey = groupDesc.GroupNameFromItem(nextRecordId, 0, CultureInfo.CurrentCulture).ToString()!;
                        // The IsGroupStart check stops a duplicate when the shifted next group
                        // already starts at itemIndex, as it does when the whole of group B is
                        // removed from A, B, C.
                        if ((groupKey != nextGroupKey) && !IsGroupStart(itemIndex))
                        {
                            AddNewGroup(nextGroupKey, itemIndex);
                        }
                    }
                }
            }

            // The removal happens after the lookups because those indexed panelItems at positions
            // that are only valid before it.
            ItemsPanel!.Items!.RemoveRange(itemIndex, removedItems.Count);

            if (isGrouping)
            {
                RefreshGroupLayout();
            }
        }

        #endregion // Helpers

        #region GroupDescriptions

        /// <summary>
        /// The getter creates the collection on first use and hooks the change handler, and the
        /// setter moves the handler to the new collection. Assigning null throws when the handler
        /// is added, so a collection is always required.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<GroupDescription> GroupDescriptions
        {
            get
            {
                if (_groupDescriptions == null)
                {
                    _groupDescriptions = new System.Collections.ObjectModel.ObservableCollection<GroupDescription>();
                    _groupDescriptions.CollectionChanged += OnGroupDescriptionsChanged;
                }
                return _groupDescriptions;
            }
            set
            {
                if (_groupDescriptions != null)
                {
                    _groupDescriptions.CollectionChanged -= OnGroupDescriptionsChanged;
                }
                _groupDescriptions = value;
                _groupDescriptions.CollectionChanged += OnGroupDescriptionsChanged;
            }
        }

        /// <summary>
        /// Changing the descriptions only empties the panel; the regrouping itself happens when
        /// EnsureGroupsInitialized runs at the next render, collection change or GetGroupInfo.
        /// </summary>
        public void OnGroupDescriptionsChanged(
            object? sender,
            System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            ClearItemsPanel();
        }
        #endregion

        #region Refresh
        public void Refresh()
        {
            // Regroups the panel's existing items without copying Items again.
            MergeSplitGroups();
        }

        #endregion


        /// <summary>
        /// Rebuilds the item groups from the panel items based on current grouping.
        /// </summary>
        public void MergeSplitGroups()
        {
            // Recomputes only the group starts by scanning the current panel items in order,
            // skipping ids whose records are gone, then applies collapse states freshly read from
            // settings. The panel items themselves are not touched.
            var groupDescription = _groupDescriptions == null || _groupDescriptions.Count == 0 ? null : _groupDescriptions[0];

            // Clear the current item groups
            Braveren.AppFramework.WPF.VirtualizingTilePanel vtPanel = this.ItemsPanel!;

            // ItemGroups can be null before any grouping has happened, so a collection is created
            // to give the new groups somewhere to go.
            if (vtPanel.ItemGroups != null)
            {
                vtPanel.ItemGroups.Clear();
            }
            else
            {
                vtPanel.ItemGroups = new Braveren.AppFramework.BraverenObservableCollection<Braveren.AppFramework.WPF.VirtualizingTilePanel.ItemGroup>();
            }

            int itemIndex = 0;
            string lastGroupKey = "";
            System.Collections.Generic.IList<Braveren.AppFramework.WPF.VirtualizingTilePanel.ItemGroup> newGroups = new System.Collections.Generic.List<Braveren.AppFramework.WPF.VirtualizingTilePanel.ItemGroup>();
            // The panel's Items must be a BraverenObservableCollection<object>; otherwise the cast
            // yields null and the loop below throws.
            System.Collections.Generic.IList<object>? panelItems = vtPanel.Items as Braveren.AppFramework.BraverenObservableCollection<object>;
            foreach (object item in panelItems!)
            {
                uint id = GetRecordIdFromItem(item);
                if (_assetDbQuery.RecordExists(id))
                {
                    string groupKey = groupDescription != null
                        ? groupDescription.GroupNameFromItem(id, 0, CultureInfo.CurrentCulture)!.ToString()!
                        : "";

                    // Each name is compared only with the last kept name, so a name that comes
                    // back later starts another group; for example, A, A, B, A gives starts 0, 2
                    // and 3. With no description every key is empty, which equals the initial
                    // lastGroupKey, so no group is created at all.
                    if (groupKey != lastGroupKey)
                    {
                        var group = new Braveren.AppFramework.WPF.VirtualizingTilePanel.ItemGroup();
                        group.StartItemIndex = itemIndex;
                        group.HeaderSpacing = _groupHeaderSpacing;
                        group.Description = groupKey;
                        newGroups.Add(group);
                        lastGroupKey = groupKey;
                    }
                }
                // The index also advances for skipped ids, so group starts stay equal to panel
                // positions.
                itemIndex++;
            }

            // The groups are added together after the scan, once all of them are known.
            vtPanel.ItemGroups.AddRange(newGroups);

            // The set is read again from settings before it is applied, and
            // SetPanelGroupsCollapsedStates keeps a lone group open.
            ReadCollapsedGroupsFromSettings();
            SetPanelGroupsCollapsedStates();
            InvalidateGroupHeaders();
            vtPanel.RefreshGroupLayout();
        }

        #region OnLoaded OnUnloaded
        void OnLoaded(object sender, RoutedEventArgs e)
        {
            PreLoadInitialize();
        }

        /// <summary>
        /// Initializes the panel when it is loaded or when initialization is requested before loading.
        /// </summary>
        /// <param name="bSkipInitGroups"></param>
        public void PreLoadInitialize(bool bSkipInitGroups = false)
        {
            // The flag is set before InitGroups runs because InitGroups calls back into this
            // method; the early return ends that re-entry.
            if (_preLoadInitialized)
            {
                return;
            }
            _preLoadInitialized = true;

            // Collapsed names are loaded before the groups are built, so AddNewGroup can give each
            // new group its remembered state.
            ReadCollapsedGroupsFromSettings();
            InitGroups();

            // Subscribing again here is harmless because AddItemsChangedHandler removes an
            // existing subscription first.
            AddItemsChangedHandler(this.Items as System.Collections.Specialized.INotifyCollectionChanged);

            if (this.SelectionModel != null)
            {
                Braveren.AppFramework.WPF.SelectionModel<uint> selectionModel = this.SelectionModel!;

                if (_selectionAdorner == null)
                {
                    // The adorner handles lasso and keyboard selection and calls back into this
                    // panel through ISelectionInfo; here selection is made on mouse up rather than
                    // on preview mouse down.
                    _selectionAdorner = new Braveren.AppFramework.WPF.SelectionAdorner<FrameworkElement, uint>(this, this, selectionModel);
                    // FindResource throws when the key cannot be found along the resource lookup
                    // path, so both lasso brushes must be defined where this panel can reach them.
                    _selectionAdorner.LassoBorderBrush = this.FindResource("SkinLassoBorderBrush") as Brush;
                    _selectionAdorner.LassoBorderThickness = 1.5;
                    _selectionAdorner.LassoFillBrush = this.FindResource("SkinLassoFillBrush") as Brush;
                    _selectionAdorner.SelectOnPreviewMouseDown = false;
                    _selectionAdorner.SelectOnMouseUp = this.SelectOnMouseUp;
                }

                // OnUnloaded removes these with new delegate instances, which works because
                // delegates compare equal by target and method.
                selectionModel.SelectionChanged += new EventHandler(OnSelectionChanged);
                selectionModel.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnSelectionModelPropertyChanged);

                // If there is no current item then set one to the first group item.
                if (!selectionModel.HasCurrentItem)
                {
                    if (ItemsPanel != null
                        && ItemsPanel.Items != null
                        && ItemsPanel.Items.Count > 0)
                    {
                        // The first panel item becomes the current item; after grouping it is the
                        // first item of the first group.
                        selectionModel.SetCurrentItemActivate(GetRecordIdFromItem(ItemsPanel.Items[0]));
                    }
                }

                // Puts back the description handler that OnUnloaded removed; removing it first
                // keeps it attached once when the getter or setter has already hooked it.
                if (_groupDescriptions != null)
                {
                    _groupDescriptions.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(OnGroupDescriptionsChanged);
                    _groupDescriptions.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(OnGroupDescriptionsChanged);
                }
            }

            RefreshGroupLayout();
        }

        /// <summary>
        /// Reverses PreLoadInitialize: the handlers, the selection adorner and the header adorner
        /// are released, the collapse set is saved, and the flag is cleared so the next Loaded runs
        /// the setup again. The items panel and its contents stay in place.
        /// </summary>
        void OnUnloaded(object sender, RoutedEventArgs e)
        {
            ReleaseItemsChangedHandler(this.Items as System.Collections.Specialized.INotifyCollectionChanged);

            if (_groupDescriptions != null)
            {
                _groupDescriptions.CollectionChanged -= new System.Collections.Specialized.NotifyCollectionChangedEventHandler(OnGroupDescriptionsChanged);
            }

            if (_selectionAdorner != null)
            {
                _selectionAdorner.Detach();
                _selectionAdorner = null;
            }
            
            if (this.SelectionModel != null)
            {
                Braveren.AppFramework.WPF.SelectionModel<uint> selectionModel = this.SelectionModel!;
                // The selection model is taken from the cached field, so these handlers come off
                // the same model they were added to.
                selectionModel.SelectionChanged -= new EventHandler(OnSelectionChanged);
                selectionModel.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(OnSelectionModelPropertyChanged);
            }

            // The set is saved while DataContext still holds the model that supplies the settings
            // category.
            WriteCollapsedGroupsToSettings();
            RemoveGroupsPanel();

            _preLoadInitialized = false;
        }
        #endregion OnLoaded OnUnloaded

        #region SelectionAdorner

        /// <summary>
        /// Event handler for OnSelectionChanged.
        /// </summary>
        void OnSelectionChanged(object? sender, EventArgs e)
        {
            // Selected counts in the headers are now stale, so the headers are marked for rebuild
            // and a render is queued to carry it out.
            InvalidateGroupHeaders();
            this.InvalidateVisual();
        }


        /// <summary>
        /// When the active item changes, its index is found by a linear scan of Items and the group
        /// containing it is expanded, so the active item is not left in a collapsed group. The
        /// property name is matched as a plain string.
        /// </summary>
        void OnSelectionModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActiveItem")
            {
#pragma warning disable 8602
                int itemIndex = 0;
                // Find the index of the current item.
                foreach (uint item in Items)
                {
                    if (item == this.SelectionModel.ActiveItem)
                    {
                        break;
                    }
                    itemIndex++;
                }

                // An id that is not in Items leaves itemIndex equal to Items.Count, and nothing is
                // expanded.
                if (itemIndex >= Items.Count)
                {
                    return;
                }

                // The tile panel maps the item index to the group containing it; a null group
                // leaves everything unchanged.
                Braveren.AppFramework.WPF.VirtualizingTilePanel.ItemGroup group = ItemsPanel.GetGroupContainingItemIndex(itemIndex);
#pragma warning restore 8602
                if (group != null)
                {
                    ExpandGroup(group);
                }
            }
        }

        #endregion // SelectionAdorner

        /// <summary>
        /// An object that implements ISelectionInfo must return all the elements in the rectangle area'
        /// defined by the drag-state of the mouse/pointing device. The adorner will use this to
        /// do the lasso selection.
        /// </summary>
        /// <param name="rect">The lasso visual representation is rendered in the parent object's coordinates.</param>
        /// <returns>All the visual item identifiers that intersect the lasso visual.</returns>
        public System.Collections.Generic.IEnumerable<uint> GetItemsInRect(Rect rect)
        {
            // Only the top-left corner is translated and the width and height are kept, which
            // assumes no scaling between this control and the tile panel.
            System.Collections.Generic.List<uint> result = new System.Collections.Generic.List<uint>();
            Braveren.AppFramework.WPF.VirtualizingTilePanel itemsPanel = ItemsPanel!;

            Point pt = this.TranslatePoint(rect.TopLeft, itemsPanel);
            Rect rectTx = new Rect(pt.X, pt.Y, rect.Width, rect.Height);

            // The tile panel returns the items whose tiles meet the translated rectangle, and each
            // one is unboxed into a record id.
            System.Collections.Generic.IEnumerable<object> items = itemsPanel.GetItemsInRect(rectTx);

            foreach (object item in items)
            {
                result.Add(GetRecordIdFromItem(item));
            }

            return result;
        }

        public System.Collections.Generic.IEnumerable<uint>? GetSelectableItems(FrameworkElement? testItem,
            HitTestParameters adornedParam, HitTestParameters param)
        {
            // Maps the hit container to its one record id; a container the panel does not
            // recognise gives a negative index and a null result.
            int itemIndex = ItemsPanel!.GetItemIndexForContainer(testItem!);
            if (itemIndex < 0)
            {
                return null;
            }

            return new uint[] { GetRecordIdFromItem(ItemsPanel.Items![itemIndex]) };
        }

        /// <summary>
        /// Returns all the visual item identifiers between the begin item and the end item.
        /// If the selection mode is multi-select with modifiers (e.g. shift extended list)
        /// then the consumer will need to return all the items in the interval regardless
        /// if they are currently selected of not.
        /// </summary>
        /// <param name="beginElement"></param>
        /// <param name="beginItem"></param>
        /// <param name="endElement"></param>
        /// <param name="endItem"></param>
        /// <returns>A list of all visual item identifiers between the begin item and the end item
        /// inclusively.</returns>
        public System.Collections.Generic.IEnumerable<uint> GetItemsInRange(FrameworkElement? beginElement, uint beginItem,
            FrameworkElement? endElement, uint endItem)
        {
            // Scans Items once, collecting from the first endpoint seen and stopping when both
            // have been found, so the order of the endpoints does not matter: Items 10, 11, 12, 13
            // with begin 13 and end 11 give 11, 12, 13. If only one endpoint is present,
            // collecting runs to the end of the list, and equal endpoints give one item.
            int index = 0;
            bool beginFound = false;
            bool endFound = false;
            System.Collections.Generic.List<uint> result = new System.Collections.Generic.List<uint>();

#pragma warning disable 8602
            while (index < Items.Count && (!beginFound || !endFound))
            {
                uint item = (uint)Items[index];

                if (!beginFound && item == beginItem)
                {
                    beginFound = true;
                }

                if (!endFound && item == endItem)
                {
                    endFound = true;
                }

                if (beginFound || endFound)
                {
                    result.Add(item);
                }

                ++index;
            }
#pragma warning restore 8602

            return result;
        }

        /// <summary>
        /// All the visual item identifiers in the visual.
        /// </summary>
        /// <returns>All the visual item identifiers.</returns>
        public System.Collections.Generic.IEnumerable<uint>? GetAllItems()
        {
            return null;
        }

        /// <summary>
        /// The navigation behavior when the navigation key has been pressed.
        /// </summary>
        /// <param name="srcControl">The element that originated the navigation request.</param>
        /// <param name="srcItem">The visual item identifier of the control that originated the navigation request.</param>
        /// <param name="navPoint">The navigation direction specified to the adorner.</param>
        /// <param name="navParam">Optional navigation parameters.</param>
        /// <param name="targetControl">The element that will be the next selected item.</param>
        /// <param name="targetItem">The visual item identifier of the next selected item.</param>
        public void Navigate(System.Windows.FrameworkElement? srcControl,
                            uint srcItem,
                            Braveren.AppFramework.WPF.SelectionAdornerNavigationPoint navPoint,
                            object? navParam,
                            out System.Windows.FrameworkElement? targetControl,
                            out uint targetItem)
        {
            srcItem = _selectionModel!.ActiveItem; // this was what the original SelectionAdorner does instead of using the srcItem.
            Braveren.AppFramework.WPF.VirtualizingTilePanel panel = ItemsPanel!;
            // Navigation arithmetic happens in the panel's padded index space: the item index is
            // converted with GetPaddedIndex, and the result is converted back with
            // GetItemForPaddedItemIndex.
            int paddedIndex = 0;

            // First and Last do not depend on the current position, so the lookup is skipped for
            // them.
            if (navPoint != Braveren.AppFramework.WPF.SelectionAdornerNavigationPoint.First
                && navPoint != Braveren.AppFramework.WPF.SelectionAdornerNavigationPoint.Last)
            {
                object? search = srcItem;
                // The active id is boxed and searched for among the panel's items to find its
                // current position.
                paddedIndex = panel.GetPaddedIndex(panel.GetItemIndex(search));
            }

            switch (navPoint)
            {
                case Braveren.AppFramework.WPF.SelectionAdornerNavigationPoint.Previous:
                    {
                        // Only the lower bound is checked here; any other result below zero later
                        // leaves the selection on the active item.
                        if (paddedIndex > 0)
                        {
                            --paddedIndex;
                        }
                    }
                    break;

                case Braveren.AppFramework.WPF.SelectionAdornerNavigationPoint.Next:
                    {
                        // There is no upper bound check; a position past the end is left for
                        // GetItemForPaddedItemIndex to resolve.
                        ++paddedIndex;
                    }
                    break;

                case Braveren.AppFramework.WPF.SelectionAdornerNavigationPoint.Up:
                    {
                        // If the selection has jumped to another group than the other group
                        // may have shorter rows...
                        int numberOfColumns = panel.CalculateChildrenPerRow(panel.RenderSize.Width);
                        // The step is the number of columns that fit in the panel's current width;
                        // with 5 columns, padded index 12 becomes 7.
                        paddedIndex -= numberOfColumns;
                    }
                    break;

                case Braveren.AppFramework.WPF.SelectionAdornerNavigationPoint.Down:
                    {
                        int numberOfColumns = panel.CalculateChildrenPerRow(panel.RenderSize.Width);
                        paddedIndex += numberOfColumns;
                    }
                    break;

                case Braveren.AppFramework.WPF.SelectionAdornerNavigationPoint.PageUp:
                    {
                        int numberOfColumns = panel.CalculateChildrenPerRow(panel.RenderSize.Width);
                        int numberOfRows = panel.RowsOnPage;

                        // A page is columns times RowsOnPage; with 5 columns and 4 rows, padded
                        // index 30 becomes 10, while 15 becomes -5 and so keeps the active item.
                        paddedIndex -= (numberOfColumns * numberOfRows);
                    }
                    break;

                case Braveren.AppFramework.WPF.SelectionAdornerNavigationPoint.PageDown:
                    {
                        int numberOfColumns = panel.CalculateChildrenPerRow(panel.RenderSize.Width);
                        int numberOfRows = panel.RowsOnPage;

                        paddedIndex += (numberOfColumns * numberOfRows);
                    }
                    break;

                case Braveren.AppFramework.WPF.SelectionAdornerNavigationPoint.First:
                    paddedIndex = 0;
                    break;

                case Braveren.AppFramework.WPF.SelectionAdornerNavigationPoint.Last:
                    // The last padded slot is the padded count minus one.
                    paddedIndex = panel.GetPaddedItemsCount() - 1;
                    break;

                case Braveren.AppFramework.WPF.SelectionAdornerNavigationPoint.MoveItemTo:
                    // Items can swap since an item is now in a new location...change the pointer to the same object but
                    // a new position.

                    Braveren.AppFramework.WPF.VisualItemPair<FrameworkElement, uint> vip = (navParam as Braveren.AppFramework.WPF.VisualItemPair<FrameworkElement, uint>)!;

                    // The dragged item's padded position is compared with the active position to
                    // see which side it lies on.
                    int currentMoveIndex = panel.GetPaddedIndex(panel.GetItemIndex(vip.DataItem));

                    // Detect if they are dragging up or down
                    if (currentMoveIndex < paddedIndex)
                    {
                        // The active position moves one slot toward the moved item; with the
                        // active item at 6 and the moved item at 3 it becomes 5.
                        --paddedIndex;
                    }
                    else if (currentMoveIndex > paddedIndex)
                    {
                        ++paddedIndex;
                    }
                    break;
            }

            object? visualItem = null;
            // A negative position is never looked up, so visualItem stays null and the active item
            // is returned.
            if (paddedIndex >= 0)
            {
                visualItem = panel.GetItemForPaddedItemIndex(paddedIndex);
            }

            targetControl = null;
            // targetControl is always left null; only targetItem carries the result, and it falls
            // back to the active item when no item exists at the computed slot.
            targetItem = (visualItem != null) ? GetRecordIdFromItem(visualItem) : srcItem;
        }

        /// <summary>
        /// Rebuilds the panel items and groups from the items.
        /// </summary>
        public void InitGroups()
        {
            // Makes sure the one-time setup has run, then empties the panel and rebuilds it from
            // Items. When this is reached from inside PreLoadInitialize, the guard there turns
            // this first call into a no-op.
            PreLoadInitialize(true);
            ClearItemsPanel();
            CreateGroupsFromItems();
        }

        /// <summary>
        /// Full rebuild: the panel's items and groups are emptied, Items is copied into the panel
        /// as one range, and a group is added at each index where FindGroupSeparatorItems finds a
        /// change of name.
        /// </summary>
        private void CreateGroupsFromItems()
        {
            // The flag is cleared first, so this rebuild counts as done even when it returns early
            // below.
            _mustInitGroupsBeforeItemsUpdate = false;

            if (ItemsPanel == null)
            {
                return;
            }

            if (ItemsPanel.Items!.Count > 0)
            {
                ItemsPanel.Items.Clear();
            }

            // Cleaning the existing item group
            if (ItemsPanel.ItemGroups != null && ItemsPanel.ItemGroups.Count > 0)
            {
                ItemsPanel.ItemGroups.Clear();
                InvalidateGroupHeaders();
            }

            // With no source items, the emptied panel is still relaid out so that it shows the
            // cleared lists.
            if (Items == null || Items.Count == 0)
            {
                RefreshGroupLayout();
                return;
            }

            // The items are gathered into a temporary list so the panel receives them as one
            // range.
            System.Collections.Generic.IList<object> panelItems = new System.Collections.Generic.List<object>();

            foreach (object item in Items)
            {
                panelItems.Add(item);
            }

            ItemsPanel.Items.AddRange(panelItems);

            GroupDescription? groupDesc = _groupDescriptions == null || _groupDescriptions.Count == 0
                ? null
                : _groupDescriptions[0];

            if (groupDesc != null)
            {
                // Boundaries come back sorted, and AddNewGroup inserts in start order, so the
                // group list ends up sorted by start.
                System.Collections.Generic.IList<int> separatorItems = FindGroupSeparatorItems(groupDesc);
                
                for (int index = 0; index < separatorItems.Count; index++)
                {
                    // Names come from the source Items, which at this point match the panel copy
                    // index for index.
                    AddNewGroup(groupDesc!.GroupNameFromItem(Items[separatorItems[index]], 0, CultureInfo.CurrentCulture).ToString()!, separatorItems[index]);
                }
            }

            RefreshGroupLayout();
        }

        /// <summary>
        /// A missing items panel, as when there is no template, is tolerated so that callers need
        /// no guard of their own.
        /// </summary>
        private void RefreshGroupLayout()
        {
            if (ItemsPanel == null)
            {
                return;
            }

            ItemsPanel.RefreshGroupLayout();
        }

        /// <summary>
        /// Handles the layout event of the tile panel. Headers that are still valid only have their
        /// positions updated; stale headers wait for OnRender to rebuild them, and InvalidateVisual
        /// makes sure that render happens.
        /// </summary>
        void OnGroupLayoutChanged()
        {
            // If the layout has been updated (but not because an GroupHeader event has fired
            // off) then refresh the layout.
            
            if (_isGroupHeadersValid)    
            {
                RefreshGroupHeaders();
            }

            this.InvalidateVisual();
        }

        /// <summary>
        /// Two modes, chosen by _isGroupHeadersValid. When stale, a fresh GroupHeaderModel with
        /// name, item count and selected count is built for each layout entry, and the header
        /// panel's Items are replaced. When valid, the existing models are reused by index and only
        /// moved to their new layout positions.
        /// </summary>
        private void RefreshGroupHeaders()
        {
            // Without both panels the headers stay marked stale, so a later render tries again.
            if (ItemsPanel == null || GroupsPanel == null)
            {
                InvalidateGroupHeaders();
                return;
            }

            System.Collections.Generic.IList<Braveren.AppFramework.WPF.VirtualizingTilePanel.GroupLayoutInfo>? layout = ItemsPanel.GroupLayout;

            if (layout != null)
            {
                bool newState = !_isGroupHeadersValid;

#pragma warning disable 8602
                Braveren.NGStudio.Api.IMediaLibraryModel model = this.DataContext as Braveren.NGStudio.Api.IMediaLibraryModel;
#pragma warning restore 8602

                Braveren.AppFramework.BraverenObservableCollection<object> items = new Braveren.AppFramework.BraverenObservableCollection<object>();

                for (int index = 0; index < layout.Count; index++)
                {
                    Braveren.AppFramework.WPF.VirtualizingTilePanel.GroupLayoutInfo layoutInfo = layout[index];

                    // Layout entries whose first index lies beyond the panel's items get no
                    // header.
                    if (ItemsPanel.Items!.Count > layoutInfo.Index)
                    {
                        // Reuse mode expects GroupsPanel.Items to hold the models from the last
                        // rebuild, one per layout entry and in the same order.
                        GroupHeaderModel headerModel = newState
                            ? new GroupHeaderModel(model, index, layoutInfo, _toggleExpandGroupCommand, _expandAllGroupsCommand, _collapseAllGroupsCommand)
#pragma warning disable 8605
                            : (GroupsPanel.Items![index] as GroupHeaderModel);
#pragma warning restore 8605

                        if (newState)
                        {
                            // The name and counts are computed only for new models; reused models
                            // keep their text until the next rebuild, which selection and item
                            // changes bring about by marking the headers stale.
                            headerModel.Refresh(GetGroupName(index), GetGroupItemCount(index), GetSelectedItemCount(index));
                        }

                        headerModel.RefreshLayout(layoutInfo);

                        if (newState)
                        {
                            items.Add(headerModel);
                        }
                    }
                }

                if (newState)
                {
                    // Assigning a new collection replaces all the header models at once.
                    GroupsPanel.Items = items;
                }
                else
                {
#pragma warning disable 8605
                    (GroupsPanel as VirtualizingGroupHeadersPanel).InvalidateLayout(); // invalidlayout will always be called when newstate is false.
#pragma warning restore 8605
                }
            }

            // The headers are marked valid in both modes, so the next layout change only moves
            // them.
            _isGroupHeadersValid = true;
        }

        /// <summary>
        /// Stack entry for the bisection in FindGroupSeparatorItems: an inclusive index range plus
        /// the group names at both ends, carried along so that each name is computed once per split
        /// point.
        /// </summary>
        private struct Interval
        {
            public int FirstIndex;
            public int LastIndex;
            public string? FirstName;
            public string? LastName;
        }

        /// <summary>
        /// Finds group boundaries by bisection instead of naming every item. A range whose end
        /// names match is treated as one group, so each name must occupy one contiguous run of
        /// Items. Example: names A A A B B; 0..4 splits at 2 into 0..2 (same, done) and 2..4; 2..4
        /// splits into 2..3 and 3..4 (same, done); 2..3 is two wide, so 3 is a boundary. The result
        /// is 0, 3.
        /// </summary>
        private System.Collections.Generic.IList<int> FindGroupSeparatorItems(System.ComponentModel.GroupDescription desc)
        {
            System.Collections.IList items = Items!;

            System.Collections.Generic.List<int> separatorItems = new System.Collections.Generic.List<int>();

            System.Collections.Generic.Stack<Interval> intervals = new System.Collections.Generic.Stack<Interval>();

            // Initializing the stack
            Interval interval; 
            interval.FirstIndex = 0;
            interval.LastIndex = items.Count - 1;
            // The first and last items are read, so Items must not be empty; CreateGroupsFromItems
            // returns before calling this when it is.
            interval.FirstName = desc.GroupNameFromItem(items[0], 0, CultureInfo.CurrentCulture).ToString();
            interval.LastName = desc.GroupNameFromItem(items[items.Count - 1], 0, CultureInfo.CurrentCulture).ToString();

            intervals.Push(interval);

            // the first item is part of a group
            separatorItems.Add(0);

            while (intervals.Count > 0)
            {
                Interval current = intervals.Pop();

                // A range with matching end names is dropped without being examined further.
                if (current.FirstName != current.LastName)
                {
                    // split current interval;
                    int midIndex = (current.LastIndex + current.FirstIndex + 1) / 2;
                    // midIndex rounds up, so for a two-item range such as 6..7 it equals the last
                    // index, and because the end names differ, item 7 starts a new group.
                    if (midIndex == current.LastIndex)
                    {
                        // boundary of break.
                        // cannot split the interval anymore since the midIndex is part of the
                        // parent interval.
                        // Also not adding back to the interval stack since both last and first
                        // indicies are the same
                        separatorItems.Add(midIndex);
                    }
                    else
                    {
                        // Construct intervals
                        Interval interval1;
                        // Both halves include midIndex, so every pair of neighbours stays inside
                        // exactly one range; the left half keeps the parent's first name and ends
                        // with the name just computed.
                        interval1.FirstIndex = current.FirstIndex;
                        interval1.FirstName = current.FirstName;
                        interval1.LastIndex = midIndex;
                        interval1.LastName = desc.GroupNameFromItem(items[midIndex], 0, CultureInfo.CurrentCulture).ToString();
                        intervals.Push(interval1);

                        // Pushed last, so the right half is handled before the left; the
                        // boundaries therefore come out in no fixed order and are sorted at the
                        // end.
                        Interval interval2;
                        interval2.FirstIndex = midIndex;
                        interval2.FirstName = interval1.LastName;
                        interval2.LastIndex = current.LastIndex;
                        interval2.LastName = current.LastName;
                        intervals.Push(interval2);
                    }
                }
            }

            // order the indexes
            separatorItems.Sort();

            return separatorItems;
        }

        /// <summary>
        /// Creates a group that starts at itemIndex with the current header spacing and the
        /// collapsed state remembered for its name, and inserts it before the first existing group
        /// whose start is at least itemIndex, so the list stays sorted by start.
        /// </summary>
        private void AddNewGroup(string groupName, int itemIndex)
        {
            Braveren.AppFramework.WPF.VirtualizingTilePanel.ItemGroup group = new Braveren.AppFramework.WPF.VirtualizingTilePanel.ItemGroup();
            group.StartItemIndex = itemIndex;
            group.HeaderSpacing = _groupHeaderSpacing;
            group.Description = groupName;

            if (!string.IsNullOrEmpty(groupName))
            {
                // A named group takes its state from the remembered set; a group with an empty
                // name is always open.
                group.IsCollapsed = IsGroupSettingCollapsed(groupName);
            }
            else
            {
                // collapse not support for "None" group
                group.IsCollapsed = false;
            }

            Braveren.AppFramework.BraverenObservableCollection<Braveren.AppFramework.WPF.VirtualizingTilePanel.ItemGroup> groups = ItemsPanel!.ItemGroups;
            if (groups == null)
            {
                // classes who derive from this need to create this list, even if it is empty.
                groups = new Braveren.AppFramework.BraverenObservableCollection<Braveren.AppFramework.WPF.VirtualizingTilePanel.ItemGroup>();
            }

            int index = 0;
            for (; index < groups.Count; index++)
            {
                // The new group goes before an existing group with the same start; for starts 0,
                // 4, 9, inserting 4 places it at position 1.
                if (groups[index].StartItemIndex >= group.StartItemIndex)
                {
                    break;
                }
            }

            groups.Insert(index, group);

            // The header list no longer matches the groups, so the headers are marked for rebuild.
            InvalidateGroupHeaders();      
        }

        #region Support
        /// <summary>
        /// Loads the template on first read and stays null while ItemsPanelTemplate is null, which
        /// is why the callers either check the result or assume it is set.
        /// </summary>
        private Braveren.AppFramework.WPF.VirtualizingTilePanel? ItemsPanel
        {
            get
            {
                if (_itemsPanel == null)
                {
                    SetItemsPanel();
                }

                return _itemsPanel;
            }
        }

        #region ItemsPanelTemplate
        /// <summary>
        /// Instantiate and assign the item panel template to the panel.
        /// </summary>
        private void SetItemsPanel()
        {
            // Without a template there is no items panel, and every lookup through ItemsPanel sees
            // null.
            if (ItemsPanelTemplate == null)
            {
                return;
            }

            Braveren.NGStudio.Api.IMediaLibraryModel? model = this.DataContext as Braveren.NGStudio.Api.IMediaLibraryModel;

            if (_itemsPanel == null)
            {
                // load the template.
                _itemsPanel = ItemsPanelTemplate.LoadContent() as Braveren.AppFramework.WPF.VirtualizingTilePanel;
#pragma warning disable 8602
                // LoadContent creates a new instance of the template's root; that root must be a
                // VirtualizingTilePanel, or the cast yields null and this subscription throws.
                _itemsPanel.GroupLayoutChanged += new Action(OnGroupLayoutChanged);
                // Setting Child makes the tile panel this decorator's only visual child, so
                // measure and arrange pass straight through to it.
                this.Child = _itemsPanel;

                // The panel is given the media library model that the current DataContext holds.
                _itemsPanel.DataContext = model;
#pragma warning restore 8602
            }
            else
            {
                ClearItemsPanel();
            }
        }
        #endregion // ItemsPanelTemplate

        #region GroupsPanelTemplate
        private Braveren.AppFramework.WPF.VirtualizingPanelBase? GroupsPanel
        {
            get
            {
                if (_groupsPanel == null)
                {
                    // Reading GroupsPanel also tries to attach the header panel to the adorner
                    // layer.
                    SetGroupsPanel();
                }

                return _groupsPanel;
            }
        }

        /// <summary>
        /// The header panel sits in the adorner layer, outside this control's layout, so its size
        /// has to follow this control's size by hand.
        /// </summary>
        protected override void OnRenderSizeChanged(System.Windows.SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            if ((_groupsPanel != null) && (_groupsAdornerLayer != null))
            {
                UpdateGroupsLayerSize();
            }
        }

        private void UpdateGroupsLayerSize()
        {
            // The adorner layer and the header panel are both set to this control's actual size,
            // so the headers cover the same area as the tiles.
            _groupsAdornerLayer!.Width = this.ActualWidth;
            _groupsAdornerLayer.Height = this.ActualHeight;

            if (_groupsPanel != null)
            {
                _groupsPanel.Width = this.ActualWidth;
                _groupsPanel.Height = this.ActualHeight;
            }
        }

        /// <summary>
        /// Loads the header panel once, then wraps it in a FrameworkElementAdorner on the nearest
        /// adorner layer. If no layer is found, the panel exists but is not shown, and OnRender
        /// calls this again while _groupsAdornerLayer is null.
        /// </summary>
        private void SetGroupsPanel()
        {
            if (GroupsPanelTemplate == null)
            {
                return;
            }

            Braveren.NGStudio.Api.IMediaLibraryModel? model = this.DataContext as Braveren.NGStudio.Api.IMediaLibraryModel;

            if (_groupsPanel == null)
            {
                // Load to visual tree panel.
                _groupsPanel = GroupsPanelTemplate.LoadContent() as Braveren.AppFramework.WPF.VirtualizingPanelBase;

#pragma warning disable 8602
                // The header panel gets the same model as the items panel, so the header models
                // and the tiles work against one DataContext.
                _groupsPanel.DataContext = model;
#pragma warning restore 8602
            }

            // Instantiate and assign the panel to the adorner.
            AdornerLayer? layer = AdornerLayer.GetAdornerLayer(this);

            // GetAdornerLayer returns the nearest adorner layer above this element, or null when
            // there is none, for example before the control is part of a window.
            if (layer != null)
            {
                if (_groupsPanelAdorner != null)
                {
                    // Any previous adorner is removed from the layer it was added to and released
                    // before a new one wraps the same panel.
                    _groupsAdornerLayer!.Remove(_groupsPanelAdorner);
                    _groupsPanelAdorner.Release();
                }

                // The adorners effectively map to an adorner layer. We could add the panel
                // as an adorner to the width of the window. Since we need the control to 
                // align with the adorned element (e.g. the list view inside or something like
                // a scroll view) we need to create our own layers.
                _groupsAdornerLayer = layer;

                _groupsPanelAdorner = new Braveren.AppFramework.WPF.FrameworkElementAdorner(_groupsPanel!, this);
                _groupsAdornerLayer.Add(_groupsPanelAdorner);

                // The scroll handlers are moved onto the header panel here, because an earlier
                // ScrollOwner assignment may have found no header panel to give them to.
                if (ScrollOwner != null)
                {
                    _groupsPanel!.UninstallScrollHandlers();
                    _groupsPanel.InstallScrollHandler(ScrollOwner);
                }

                // The new adorner is sized at once instead of waiting for the next render size
                // change.
                UpdateGroupsLayerSize();
            }
        }

        /// <summary>
        /// Detaches the header adorner and drops the header panel; the next SetGroupsPanel loads a
        /// fresh panel from the template.
        /// </summary>
        private void RemoveGroupsPanel()
        {
            if (_groupsPanelAdorner != null && _groupsAdornerLayer != null)
            {
                _groupsAdornerLayer.Remove(_groupsPanelAdorner);
                _groupsPanelAdorner.Release();
                _groupsPanelAdorner = null;
                _groupsAdornerLayer = null;
            }

            if (_groupsPanel != null)
            {
                _groupsPanel.DataContext = null;
                _groupsPanel = null;
            }
        }

        #endregion // GroupsPanelTemplate

        #region Clearing
        /// <summary>
        /// Empties the panel without rebuilding it; the flag makes the next EnsureGroupsInitialized
        /// refill it from Items. Reading ItemsPanel here may create the panel first, and its
        /// ItemGroups must already exist.
        /// </summary>
        private void ClearItemsPanel()
        {
            Braveren.AppFramework.WPF.VirtualizingTilePanel? itemsPanel = ItemsPanel;
            if (itemsPanel == null)
            {
                return;
            }

            itemsPanel.Items!.Clear();
            itemsPanel.ItemGroups!.Clear();

            _mustInitGroupsBeforeItemsUpdate = true;
            this.InvalidateGroupHeaders();
        }
        
        /// <summary>
        /// Calls Shutdown on every header model before emptying the list. The header panel's Items
        /// must be a BraverenObservableCollection&lt;object&gt; of IModel instances; otherwise the
        /// cast or the loop throws.
        /// </summary>
        private void ClearGroupsPanel()
        {
            Braveren.AppFramework.WPF.VirtualizingPanelBase? groupsPanel = GroupsPanel;
            if (groupsPanel == null)
            {
                return;
            }

#pragma warning disable 8602
            foreach (Braveren.AppFramework.WPF.IModel model in groupsPanel.Items as Braveren.AppFramework.BraverenObservableCollection<object>)
#pragma warning restore 8602
            {
                model.Shutdown();
            }

            groupsPanel.Items!.Clear();

            this.InvalidateGroupHeaders();
        }
        #endregion // Clearing

        #endregion // Support

        #region GroupHeaders

        /// <summary>
        /// Only sets a marker; the actual rebuild waits for OnRender or RefreshGroupHeaders, so
        /// several changes in a row cost a single rebuild.
        /// </summary>
        private void InvalidateGroupHeaders()
        {
            _isGroupHeadersValid = false;
        }

        /// <summary>
        /// Maps a vertical offset to the group under it and names that group from its first item;
        /// returns empty text when there are no items or no group at that offset.
        /// </summary>
        internal string GetGroupNameAtHeight(double height)
        {
            Braveren.AppFramework.WPF.VirtualizingTilePanel? tilePanel = this.ItemsPanel;

            if (tilePanel == null || tilePanel.Items!.Count == 0)
            {
                return "";
            }

            int groupIndex = tilePanel.GetGroupAtOffset(height);
            if (groupIndex < 0)
            {
                return "";
            }

            // The group index from GetGroupAtOffset is used to index ItemGroups, whose
            // StartItemIndex points at the first item.
            object firstItem = tilePanel.Items[tilePanel.ItemGroups![groupIndex].StartItemIndex];
            return GetGroupNameFromBrowserItem(firstItem);
        }

        private string GetGroupNameFromBrowserItem(object? bi)
        {
            string groupName = "";

            // Without a description every group name is empty.
            if (_groupDescriptions != null && _groupDescriptions.Count > 0)
            {
                groupName = _groupDescriptions[0].GroupNameFromItem(GetRecordIdFromItem(bi!), 0, CultureInfo.CurrentCulture).ToString()!;
            }

            return groupName;
        }

        public BrowserGroupInfo? GetGroupInfo(int groupIndex)
        {
            // An empty panel returns null before the rebuild check, so a cleared panel reports no
            // groups until something else rebuilds it.
            if (ItemsPanel!.Items!.Count == 0)
            {
                return null;
            }

            // A pending rebuild is done first, so the returned counts and name reflect the current
            // Items.
            EnsureGroupsInitialized();

            // Indices outside GroupLayout return null instead of throwing.
            if (groupIndex < 0 || ItemsPanel.GroupLayout.Count <= groupIndex)
            {
                return null;
            }

            Braveren.AppFramework.WPF.VirtualizingTilePanel.GroupLayoutInfo layoutInfo = ItemsPanel.GroupLayout[groupIndex];

            // All four values come from GroupLayout entries, not from ItemGroups.
            Size size = GetGroupHeaderSize(groupIndex);
            int itemCount = GetGroupItemCount(groupIndex);
            int selectedCount = GetSelectedItemCount(groupIndex);
            string groupName = GetGroupName(groupIndex);

#pragma warning disable 8600, 8602
            // GroupKey comes from the model, not from the description used for grouping here.
            Braveren.NGStudio.Api.IMediaLibraryModel model = this.DataContext as Braveren.NGStudio.Api.IMediaLibraryModel;

            BrowserGroupInfo info = new BrowserGroupInfo()
            {
                GroupIndex = groupIndex,
                GroupKey = model.GroupKey,
                GroupName = groupName,
                IsCollapsed = layoutInfo.IsCollapsed,
                Index = layoutInfo.Index,
                ItemCount = itemCount,
                SelectedCount = selectedCount,
                HeaderSize = size
            };
#pragma warning restore 8600, 8602

            return info;
        }

        /// <summary>
        /// Each group's header band spans the full width, from the group's VerticalOffset down by
        /// HeaderSpace, and the first band containing the point wins. With offsets 0 and 300 and a
        /// header space of 50, y=320 gives 1 and y=100 gives -1.
        /// </summary>
        private int GetGroupHeaderIndexAtPosition(Point p)
        {
            int foundGroupIndex;
            Rect headerRc;

            var layout = ItemsPanel!.GroupLayout;

            if (layout != null)
            {
                int groupIndex = 0;
                foreach (Braveren.AppFramework.WPF.VirtualizingTilePanel.GroupLayoutInfo layoutInfo in layout)
                {
                    headerRc = new Rect(0, layoutInfo.VerticalOffset, this.ActualWidth, layoutInfo.HeaderSpace);

                    if (headerRc.Contains(p))
                    {
                        foundGroupIndex = groupIndex;
                        return foundGroupIndex;
                    }
                    groupIndex++;
                }
            }

            return -1;
        }

        public void ToggleExpandGroup(int groupIndex)
        {
            var panel = ItemsPanel!;
            // The header command's group index is used directly as an index into ItemGroups.
            Braveren.AppFramework.WPF.VirtualizingTilePanel.ItemGroup group = panel.ItemGroups![groupIndex];
            ToggleExpandGroup(group);
        }

        void ToggleExpandGroup(Braveren.AppFramework.WPF.VirtualizingTilePanel.ItemGroup group)
        {
            // Flips one group, relayouts, and saves at once; a group without a Description only
            // changes on screen and is not remembered.
            bool groupCollapsed = !group.IsCollapsed;

            group.IsCollapsed = groupCollapsed;
            this.IsExpandStateChanged = true; // flag to user there was a change

            // Of course the panel handles the updates of the children
            RefreshGroupLayout();

            if (group.Description != null)
            {
                SetGroupSettingCollapsed((group.Description as string)!, group.IsCollapsed);
                WriteCollapsedGroupsToSettings();
            }
        }

        void ExecuteToggleExpandGroup(object? groupIndex)
        {
            // The command parameter must be a boxed int; anything else throws when it is unboxed.
            ToggleExpandGroup((int)groupIndex!);
        }

        /// <summary>
        /// Programmatically expand a group for a selected item
        /// </summary>
        /// <param name="group"></param>
        public void ExpandGroup(Braveren.AppFramework.WPF.VirtualizingTilePanel.ItemGroup group)
        {
            // Does nothing for a group that is already open, so it never collapses anything.
            if (group.IsCollapsed)
            {
                ToggleExpandGroup(group);
            }
        }

        /// <summary>
        /// Expanding clears the whole remembered set, including names of groups not shown now;
        /// collapsing adds every current group's name. SetPanelGroupsCollapsedStates then applies
        /// the set, keeping a lone group open, and the set is saved. The requested state is
        /// returned.
        /// </summary>
        public bool SetAllGroupsExpandState(bool expand)
        {
            if (expand)
            {
                ClearCollapsedGroups();
            }
            else
            {
                bool groupCollapsed = !expand;

                for (int groupIndex = 0; groupIndex < ItemsPanel!.ItemGroups!.Count; groupIndex++)
                {
                    Braveren.AppFramework.WPF.VirtualizingTilePanel.ItemGroup group = ItemsPanel.ItemGroups[groupIndex];

                    // IsCollapsed is set here and set again from the set by
                    // SetPanelGroupsCollapsedStates below.
                    group.IsCollapsed = groupCollapsed;
                    if (group.Description != null)
                    {
                        SetGroupSettingCollapsed((group.Description as string)!, groupCollapsed);
                    }
                }
            }

            SetPanelGroupsCollapsedStates();
            RefreshGroupLayout();
            WriteCollapsedGroupsToSettings();
            return expand;
        }

        void ExecuteExpandAllGroups(object? param)
        {
            SetAllGroupsExpandState(true);
        }

        void ExecuteCollapseAllGroups(object? param)
        {
            SetAllGroupsExpandState(false);
        }

        #endregion // GroupHeaders

        #region Render
        /// <summary>
        /// Renders the background, then makes sure the groups and the group headers are up to date.
        /// </summary>
        /// <param name="drawingContext"></param>
        protected override void OnRender(DrawingContext? drawingContext)
        {
            base.OnRender(drawingContext);

            // Nothing is drawn before PreLoadInitialize has run, not even the background.
            if (!_preLoadInitialized)
            {
                return;
            }

            // Drawing a rectangle over the full render size also makes empty areas hit-testable
            // whenever Background is set.
            drawingContext!.DrawRectangle(this.Background, null, new Rect(this.RenderSize));

            if (ItemsPanel == null)
            {
                return;
            }

            // If groups are not initialized then load them now.
            EnsureGroupsInitialized();

            // Header panel setup is retried on each render until an adorner layer has been found.
            if (_groupsPanel == null || _groupsAdornerLayer == null)
            {
                SetGroupsPanel();
            }

            if (!_isGroupHeadersValid)
            {
                // Stale headers are rebuilt during render, which is when the layout they need is
                // available.
                RefreshGroupHeaders();
            }
        }

        /// <summary>
        /// Returns true when it did a full rebuild, which tells OnItemsCollectionChanged to drop
        /// the event that triggered it.
        /// </summary>
        private bool EnsureGroupsInitialized()
        {
            if (_mustInitGroupsBeforeItemsUpdate)
            {
                CreateGroupsFromItems();
                return true;
            }

            return false;
        }

        /// <summary>
        /// The count is the distance to the next layout entry's start, or to the end of the panel
        /// items for the last group; starts 0, 4 and 9 with 12 items give 4, 5 and 3.
        /// </summary>
        private int GetGroupItemCount(int groupIndex)
        {
            System.Collections.Generic.IList<Braveren.AppFramework.WPF.VirtualizingTilePanel.GroupLayoutInfo> layout = ItemsPanel!.GroupLayout;
            Braveren.AppFramework.WPF.VirtualizingTilePanel.GroupLayoutInfo layoutInfo = layout[groupIndex];

            int count;
            if (groupIndex < layout.Count - 1)
            {
                count = layout[groupIndex + 1].Index - layoutInfo.Index;
            }
            else
            {
                count = ItemsPanel.Items!.Count - layoutInfo.Index;
            }

            return count;
        }

        /// <summary>
        /// Each index of the group is checked against the model's AssetRecordView rather than the
        /// panel items, so both lists must hold the same ids in the same order; the cached
        /// _selectionModel must already be set.
        /// </summary>
        private int GetSelectedItemCount(int groupIndex)
        {
            System.Collections.Generic.IList<Braveren.AppFramework.WPF.VirtualizingTilePanel.GroupLayoutInfo> layout = ItemsPanel!.GroupLayout;
            Braveren.AppFramework.WPF.VirtualizingTilePanel.GroupLayoutInfo layoutInfo = layout[groupIndex];
            int itemCount = GetGroupItemCount(groupIndex);
            int selectedCount = 0;

            Braveren.NGStudio.Api.IMediaLibraryModel? model = this.DataContext as Braveren.NGStudio.Api.IMediaLibraryModel;

            for (int itemIndex = layoutInfo.Index; itemIndex < layoutInfo.Index + itemCount; itemIndex++)
            {
                if (_selectionModel!.IsSelected(model!.AssetRecordView[itemIndex]))
                {
                    selectedCount++;
                }
            }

            return selectedCount;
        }

        private Size GetGroupHeaderSize(int groupIndex)
        {
            // The header width follows this control's render width, and its height is that group's
            // HeaderSpace from the layout.
            return new System.Windows.Size((double)(this.RenderSize.Width), ItemsPanel!.GroupLayout![(groupIndex)].HeaderSpace);
        }

        private string GetGroupName(int groupIndex)
        {
            // The layout-based counterpart of the two-argument overload: the first item is found
            // through GroupLayout's Index instead of ItemGroups.
            object firstItem = ItemsPanel!.Items![ItemsPanel.GroupLayout![groupIndex].Index];

            return GetGroupNameFromBrowserItem(firstItem);
        }
        #endregion // Render

        #region Group collapse storage 

        /// <summary>
        /// With more than one group, each group whose Description is a string takes its state from
        /// the remembered set; other groups keep their current state.
        /// </summary>
        private void SetPanelGroupsCollapsedStates()
        {
            if (ItemsPanel!.ItemGroups!.Count == 1)
            {
                // prevent closing the group when there is only one group
                ItemsPanel.ItemGroups[0].IsCollapsed = false;
                return;
            }

            string? groupName;

            foreach (Braveren.AppFramework.WPF.VirtualizingTilePanel.ItemGroup group in ItemsPanel.ItemGroups!)
            {
                groupName = group.Description as string;
                if (groupName != null)
                {
                    group.IsCollapsed = IsGroupSettingCollapsed(groupName);
                }
            }
        }

        public void ReadCollapsedGroupsFromSettings()
        {
            // Starting from an empty set means that no settings service, a model that does not use
            // stored settings, or any exception while reading, including a DataContext that is not
            // a model, leaves nothing collapsed.
            _collapsedGroupNames = new System.Collections.Generic.HashSet<string>();

            if (_settings == null)
            {
                return;
            }

            try
            {
#pragma warning disable 8600, 8602
                Braveren.NGStudio.Api.IMediaLibraryModel model = this.DataContext as Braveren.NGStudio.Api.IMediaLibraryModel;

                if (model.UseStoredSettings)
#pragma warning restore 8600, 8602
                {
                    // Reads the set as a binary object from the model's settings category under
                    // CollapsedGroups, with an empty set as the default.
                    _collapsedGroupNames = _settings.ReadObjectBin<System.Collections.Generic.HashSet<string>>(model.SettingsCategory, "CollapsedGroups", new System.Collections.Generic.HashSet<string>());
                }
            }
            catch (System.Exception)
            {
            }
        }

        public void WriteCollapsedGroupsToSettings()
        {
            if (_settings == null)
            {
                return;
            }

#pragma warning disable 8600, 8602
            // DataContext must be an IMediaLibraryModel here; the whole set is saved under the
            // same category and key that the reader uses.
            Braveren.NGStudio.Api.IMediaLibraryModel model = this.DataContext as Braveren.NGStudio.Api.IMediaLibraryModel;

            if (model.UseStoredSettings)
#pragma warning restore 8600, 8602
            {
                _settings.WriteObjectBin(model.SettingsCategory, "CollapsedGroups", _collapsedGroupNames);
            }
        }

        public void ClearCollapsedGroups()
        {
            // Clears the set in memory only; the change reaches settings at the next write.
            _collapsedGroupNames = new System.Collections.Generic.HashSet<string>();
        }

        private bool IsGroupSettingCollapsed(string groupName)
        {
            // HashSet<string> uses ordinal comparison by default, so names that differ only in
            // case are tracked separately.
            return _collapsedGroupNames!.Contains(groupName);
        }

        private void SetGroupSettingCollapsed(string groupName, bool isCollapsed)
        {
            if (isCollapsed)
            {
                // Adding a name already present or removing one that is absent changes nothing, so
                // repeated toggles stay consistent.
                _collapsedGroupNames!.Add(groupName);
            }
            else
            {
                _collapsedGroupNames!.Remove(groupName);
            }
        }
        #endregion Group collapse storage
    }
}
