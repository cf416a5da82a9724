using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    ////////////////////////////////////////////////////////////////////////////////
    /// <summary>
    ///  Browser (thumbnail or text) list view, base class.
    /// </summary>
    ////////////////////////////////////////////////////////////////////////////////
    partial class BrowserListBox : UserControl, IModelChangeTrackerTarget<BrowserListBox>, INotifyPropertyChanged
    {
        #region IModelChangeTrackerTarget

        public ModelChangeTracker<BrowserListBox> ChangeTracker
        {
            get { return _libModelTracker; }
        }

        #endregion

        #region DependencyProperty 'Items'

        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register(
            "Items", typeof(IEnumerable), typeof(BrowserListBox), new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

        public IEnumerable Items
        {
            get { return (IEnumerable)GetValue(ItemsProperty); }
            set { SetValue(ItemsProperty, value); }
        }

        #endregion

        #region DependencyProperty 'Orientation'

        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
            "Orientation", typeof(Orientation), typeof(BrowserListBox), new FrameworkPropertyMetadata(
                Orientation.Vertical,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange,
                new PropertyChangedCallback(OnOrientationPropertyChanged)));

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public static void OnOrientationPropertyChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            var blb = d as BrowserListBox;

            blb.InternalOrientation = (Orientation)e.NewValue;
        }

        #endregion

        #region DependencyProperty 'IsAutoSize'

        public static readonly DependencyProperty IsAutoSizingItemsProperty =
            DependencyProperty.Register("IsAutoSizingItems", typeof(bool),
                typeof(BrowserListBox), new FrameworkPropertyMetadata(false,
                    FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange,
                    new PropertyChangedCallback(OnIsAutoSizingItemsPropertyChanged)));

        public bool IsAutoSizingItems
        {
            get { return (bool)GetValue(IsAutoSizingItemsProperty); }
            set { SetValue(IsAutoSizingItemsProperty, value); }
        }

        private static void OnIsAutoSizingItemsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BrowserListBox blb = d as BrowserListBox;
            // Turning auto sizing on captures the current column count so later resizes keep it.
            if ((bool)e.NewValue)
            {
                blb.InitCurrentItemsPerRow();
            }
        }

        #endregion

        #region DependencyProperty 'SupportDragAndDrop'

        public static readonly DependencyProperty SupportDragAndDropProperty =
            DependencyProperty.Register("SupportDragAndDrop", typeof(bool),
                typeof(BrowserListBox), new PropertyMetadata(true));
        
        public bool SupportDragAndDrop
        {
            get { return (bool)GetValue(SupportDragAndDropProperty); }
            set { SetValue(SupportDragAndDropProperty, value); }
		}

        #endregion

        #region Properties

        public double AutoSizingMaxItemSize { get; set; }


        private BrowserGroupPanel GroupPanel
        {
            get { return _groupPanel; }
        }

        /// The start and end colors of the text background gradient.
        public Point TextGradientEndPoint
        {
            // The gradient runs down two text rows: a 20-high row ends it at (0, 40).
            get { return new Point(0.0, TextItemHeight * 2.0); }
        }

        public double TextItemHeight
        {
            get
            {
                // Needs an IMediaLibraryModel DataContext.
                var mediaLibraryModel = this.DataContext as IMediaLibraryModel;
                return BrowserItemTextControl.GetItemHeightForItemDisplaySize(mediaLibraryModel.TextItemDisplaySize);
            }
        }

        public bool IsZooming
        {
            set
            {
                if (ListScrollViewer != null)
                {
                    ListScrollViewer.IsZooming = value;
                }
            }
        }
        
        /// The ScrollBox is the pop-up text displayed when the user
        /// is scrolling manually by dragging the thumb in the scroll bar.
        private ScrollBox ScrollBox
        {
            get { return _scrollBox; }
        }

        private SoftScrollViewer ListScrollViewer
        {
            get
            {
                return _scrollViewer;
            }
        }

        protected override bool HandlesScrolling
        {
            get
            {
                return true;
            }
        }

        public bool IsScrolling
        {
            get { return _isScrolling;  }
            set
            {
                if (_isScrolling != value)
                {
                    _isScrolling = value;
                    IMediaLibraryModel model = this.DataContext as IMediaLibraryModel;
                    if (model != null)
                    {
                        // The model is written only when the state really changes, because of the
                        // comparison above.
                        model.DisableHoverRecord = _isScrolling;
                    }
                }
            }
        }

        private Orientation InternalOrientation
        {
            set
            {
                // Each orientation maps to its own style resource; any other value leaves Style
                // unchanged.
                if (value == Orientation.Vertical)
                    Style = FindResource("VerticalGroupedListStyle") as Style;
                else if (value == Orientation.Horizontal)
                    Style = FindResource("HorizontalStripListStyle") as Style;
            }
        }

        public int ItemsPerRow
        {
            get
            {
                // Zero means not cached. InitCurrentItemsPerRow also yields zero while no tile
                // panel exists, so the lookup repeats on every read until one does.
                if (_itemsPerRow == 0)
                {
                    // Compute current items per row value
                    InitCurrentItemsPerRow();
                }
                return _itemsPerRow;
            }
            set
            {
                IMediaLibraryModel model = this.DataContext as IMediaLibraryModel;
                // The size is floored to whole pixels, then capped by AutoSizingMaxItemSize when
                // that is positive. For example 143.7 becomes 143, or 120 with a cap of 120.
                double itemDisplaySize = Math.Floor(GetItemDisplaySizeToFit(value));
                if (AutoSizingMaxItemSize > 0.0)
                    itemDisplaySize = Math.Min(itemDisplaySize, AutoSizingMaxItemSize);

                // Outside the model's min/max range the size is clamped and the requested count is
                // not kept. The tile panel then reports how many clamped items really fit. A
                // request of 0 gets size 0 and so the minimum size, whenever that minimum is
                // positive.
                if (model.ItemDisplayMaxSize < itemDisplaySize)
                {
                    model.ItemDisplaySize = model.ItemDisplayMaxSize;
                    _itemsPerRow = 0; // Invalidate cached value so that ItemsPerRow calculates it!
                }
                else if (model.ItemDisplayMinSize > itemDisplaySize)
                {
                    model.ItemDisplaySize = model.ItemDisplayMinSize;
                    _itemsPerRow = 0; // Invalidate cached value so that ItemsPerRow calculates it!
                }
                else
                {
                    model.ItemDisplaySize = itemDisplaySize;
                    _itemsPerRow = value;
                }
            }
        }

        public IEnumerable<Rect> SelectedItemsRectangles
        {
            get
            {
                SelectionModel<uint> selection = Model.FindModelFrom(this.DataContext as IModel, typeof(SelectionModel<uint>)) as SelectionModel<uint>;
                if (selection != null && selection.SelectedItems.Count > 0)
                    foreach (uint item in selection.SelectedItems)
                    {
                        // Each rect is converted from group panel coordinates to this control's,
                        // as in GetItemRect.
                        Rect itemRect = GroupPanel.GetItemRect(item);
                        if (itemRect.IsEmpty)
                            continue;

                        Point p = GroupPanel.TranslatePoint(itemRect.TopLeft, this);
                        yield return new Rect(p.X, p.Y, itemRect.Width, itemRect.Height);
                    }
            }
        }

        public Style DropFeedbackStyle { get; set; }

        #endregion

        #region Private data fields

        private BrowserGroupPanel _groupPanel = null;
        private ScrollBox _scrollBox = null;
        private SoftScrollViewer _scrollViewer = null;
        private System.Windows.Controls.Primitives.Track _scrollViewerTrack = null;
        private bool _isScrolling = false;
        private int _bringIntoViewRequestTimestamp = int.MinValue;
        private bool _keepItemInView = false;
        private object _itemToKeepInView = null;
        private ModelChangeTracker<BrowserListBox> _libModelTracker;
        private int _itemsPerRow;
        private bool _needInitialGroupViewUpdate;
        private bool _lastLibraryActiveState;
        private DispatcherTimer _timer = null;
        private DropManager _dropManager;
        private ThumbnailPreloader _thumbnailPreloader = new ThumbnailPreloader();
        private bool _inSetScrollFromModel = false;

        private static ISettings _settings;

        #endregion

        #region Construction

        static BrowserListBox()
        {
            ModelChangeTracker<BrowserListBox>.Init();

            // The settings service is resolved once and shared by all instances.
            _settings = PublicInterface.Get<ISettings>();
        }

        public BrowserListBox()
        {
            InitializeComponent();

            // The following needed to be _after_ Model is instantiated.
            InternalOrientation = Orientation;
            _libModelTracker = new ModelChangeTracker<BrowserListBox>(this,
                new PropertyChangedEventHandler(OnLibraryModelPropertyChanged));

            // Init Model
            // The following two lines ensure the Resources are correctly initialized and the data provider
            // can search from within the resources dictionary to find the ElementName tag.
            BraverenObjectDataProvider braverenObjectDataProvider = this.Resources["this"] as BraverenObjectDataProvider;
            braverenObjectDataProvider.ObjectInstance = this;
            braverenObjectDataProvider.Refresh();

            // Group view setup waits for a DataContext and a group panel; see InitializeGroupView.
            _needInitialGroupViewUpdate = true;
        }

        #endregion

        #region Items per row

        private void InitCurrentItemsPerRow()
        {
            VirtualizingTilePanel tilePanel = VisualTree.FindAssignableChild<VirtualizingTilePanel>(this);
            _itemsPerRow = tilePanel != null ? tilePanel.ChildrenPerRow : 0;
        }

        /// <summary>
        /// A tile is wider than the item's display size. ChildSize.Width - ItemDisplaySize is that
        /// extra width, taken off the fitted tile width. Example: fitted width 160, current tile
        /// 150 for display size 130 gives 160 - 20 = 140. Returns 0 for zero items or when no tile
        /// panel exists.
        /// </summary>
        public double GetItemDisplaySizeToFit(int itemsPerRow)
        {
            if (itemsPerRow == 0)
                return 0.0;

            VirtualizingTilePanel tilePanel = VisualTree.FindAssignableChild<VirtualizingTilePanel>(this);
            if (tilePanel == null)
                return 0.0;

            double childWidth = tilePanel.GetChildWidthToFit(itemsPerRow);
            IMediaLibraryModel model = this.DataContext as IMediaLibraryModel;
            return childWidth - (tilePanel.ChildSize.Width - model.ItemDisplaySize);
        }

        #endregion

        #region Get and Bring 'Browser item' into view
        public void BringItemIntoView(object item)
        {
            BringItemIntoView(item, 0.0);
        }

        public void BringItemIntoView(object item, double allowedInvisibleHeightRatio)
        {
            _itemToKeepInView = item;

            if (this.GroupPanel != null)
            {
                // NOTE: GetItemRect() can return NULL if the item is not in one of the current groups. And for
                // some obscure reasons only known to the Microsoft guys who wrote those WPF crap classes,
                // calling such method can lead the group section item manager to an infinite loop if we
                // are playing with ScrollToVerticalOffset() properties, hence making our
                // process to crash (sometimes hanging the whole system).
                // Examples of such scenario are when the init thread and the UI thread are playing at the
                // same time with those properties/groups of the list view: the init thread reads our Param
                // settings property for the current first item and call ScrollToVerticalOffset() for saved
                // height ratio, while the UI thread is already mounting when opening the IA editor.
                if (ListScrollViewer.ScrollableHeight > 0.0 && !GroupPanel.GetItemRect(item).IsEmpty)
                {
                    // This runs at once only when the list can already scroll and the item has a
                    // rect. Otherwise it is retried at ContextIdle, after pending layout and
                    // rendering.
                    DoBringItemIntoView(item, allowedInvisibleHeightRatio, Environment.TickCount);
                }
                else
                {
                    // The stamp is taken now, when the request is made, not when the dispatcher
                    // runs it. A request made later therefore wins even if this deferred one is
                    // dispatched after it.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                        new Action<object, double, int>(DoBringItemIntoView), item, allowedInvisibleHeightRatio, Environment.TickCount);
                }
            }
        }

        // GetItemRect is a private method of our item group panel and not the same method defined in
        // IItemsPanel. While the BrowserItemGroupPanel version returns the item position in relative
        // coordinate to the top left corner of the content of the current group, this one returns item
        // position relative to the ItemsControl frame's coordinate.
        public Rect GetItemRect(uint recordId)
        {
            Rect itemRect = Rect.Empty;

            if (this.GroupPanel != null)
            {
                itemRect = this.GroupPanel.GetItemRect(recordId);

                if (!itemRect.IsEmpty)
                {
                    Point p = this.GroupPanel.TranslatePoint(itemRect.TopLeft, this);

                    itemRect = new Rect(p.X, p.Y, itemRect.Width, itemRect.Height);
                }
            }

            return itemRect;
        }

        // GetControlForItem is a private method of our item group panel and not the same method defined in
        // IItemsPanel. The BrowserItemGroupPanel version returns the actual UIElement of the item. However
        // it's still the same type of parent for the returned UIElement.
        public UIElement GetControlForItem(uint recordId)
        {
            if (this.GroupPanel != null)
            {
                return this.GroupPanel.GetControlForItem(recordId);
            }

            return null;
        }

        public Rect GetSelectedItemRect()
        {
            SelectionModel<uint> selection = Model.FindModelFrom(this.DataContext as IModel, typeof(SelectionModel<uint>)) as SelectionModel<uint>;

            if (selection != null && selection.SelectedItems.Count > 0)
                return GetItemRect(selection.SelectedItems[selection.SelectedItems.Count - 1]);
            else
                return Rect.Empty;
        }

        private uint GetLastSelectedItem()
        {
            SelectionModel<uint> selection = Model.FindModelFrom(this.DataContext as IModel, typeof(SelectionModel<uint>)) as SelectionModel<uint>;

            if (selection != null && selection.SelectedItems.Count > 0)
                return selection.SelectedItems[selection.SelectedItems.Count - 1];
            else
                return DbRecord.InvalidId;
        }

        private uint GetTopmostSelectedItem()
        {
            SelectionModel<uint> selection = Model.FindModelFrom(this.DataContext as IModel, typeof(SelectionModel<uint>)) as SelectionModel<uint>;

            if (selection != null && selection.SelectedItems.Count > 0)
            {
                // get all items in filter order, order the selection accordingly and return the first element
                foreach (uint item in this.Items)
                    if (selection.SelectedItems.Contains(item))
                        return item;
            }

            // Also returned when no selected item appears in Items.
            return DbRecord.InvalidId;
        }

        private bool IsItemInView(object item)
        {
            Rect itemRect = GroupPanel.GetItemRect(item);

            double opacityTop = this.ListScrollViewer.VerticalOffset;
            double opacityBottom = opacityTop + this.ListScrollViewer.ViewportHeight;
            double opacityLeft = this.ListScrollViewer.HorizontalOffset;
            double opacityRight = opacityLeft + this.ListScrollViewer.ViewportWidth;

            // Partial overlap, or edges that only touch, counts as in view.
            if ((opacityBottom < itemRect.Top) || (opacityTop > itemRect.Bottom))
                return false;

            if ((opacityRight < itemRect.Left) || (opacityLeft > itemRect.Right))
                return false;

            return true;
        }

        public void CenterItemHorizontally(object item)
        {
            if (GroupPanel != null)
            {
                Rect itemRect = GroupPanel.GetItemRect(item);

                if (!itemRect.IsEmpty)
                {
                    // Item left 500, width 100, viewer width 400 gives offset 500 + (100 - 400) /
                    // 2 = 350, putting the item centre in the viewer's middle.
                    ListScrollViewer.ScrollToHorizontalOffset(itemRect.Left + (itemRect.Width - ListScrollViewer.ActualWidth) / 2.0);
                    return;
                }
            }

            // Retried at Background priority until the item has a rect. Retrying stops once the
            // control is hidden.
            if (IsVisible)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                    new Action<object>(CenterItemHorizontally), item);
            }
        }

        /// <summary>
        /// Expands the group of the item if needed and scrolls the item into view.
        /// </summary>
        /// <see cref="BringItemIntoView(Object)"/>
        /// <param name="item"></param>
        /// <param name="allowedInvisibleHeightRatio"></param>
        private void DoBringItemIntoView(object item, double allowedInvisibleHeightRatio, int requestTimestamp)
        {
            // Timestamp is there to prevent outdated BringItemIntoView() requests
            // corrupting fresh BringItemIntoView() requests. The outdated BringItemIntoView()
            // requests should correspond to the "selected item of previous library"-to-bring-into-view,
            // and being beaten by the "more recent BringItemIntoView()" requests of the newly changed library.
            if (_bringIntoViewRequestTimestamp >= requestTimestamp)
                return;

            // The stamp is recorded before the group lookup below, so even a dropped request
            // blocks older ones still queued. The field starts at int.MinValue, so a first request
            // with any larger stamp passes.
            _bringIntoViewRequestTimestamp = requestTimestamp;

            bool requestCoreOperationInNextRendering = false;

            // Example: during group split/merge, the target item's group might be gone.
            VirtualizingTilePanel.ItemGroup itemGroup = GroupPanel.GetItemGroupInfo(item);
            // The request is dropped, but its stamp stays recorded.
            if (itemGroup == null)
                return;

            if (itemGroup.IsCollapsed)
            {
                GroupPanel.ExpandGroup(itemGroup);
                requestCoreOperationInNextRendering = true;
            }

            if (requestCoreOperationInNextRendering)
            {
                // Do scroll operation after two succesive rendering cycles of UI,
                // because in the first cycle the scrollable metrics get clobbered
                // as ExpandGroup() induces change in ExtentHeight accordingly.
                // Then, the change in ExtentHeight, makes the ScrollableHeight incorrect.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                    new Action<object, double>(DoBringItemIntoViewCore), item, allowedInvisibleHeightRatio);
            }
            else
            {
                DoBringItemIntoViewCore(item, allowedInvisibleHeightRatio);
            }
        }

        private void DoBringItemIntoViewCore(object item, double allowedInvisibleHeightRatio)
        {
            // The rect is read here, not passed in, because a call deferred after ExpandGroup must
            // see the item's position after the expanded layout.
            Rect itemRect = GroupPanel.GetItemRect(item);

            if (ListScrollViewer.ScrollableHeight > 0.0)
            {
                double opacityTop = this.ListScrollViewer.VerticalOffset;
                double opacityBottom = opacityTop + this.ListScrollViewer.ViewportHeight;

                // The item is placed a quarter of its height inside the viewport edge. Scrolling
                // down: top 200, height 400 (bottom 600), item bottom 650, height 120, margin 30
                // gives offset 200 + 650 - 600 + 30 = 280, leaving the item bottom 30 above the
                // viewport bottom.
                double followingMargin = itemRect.Height / 4.0;
                // This is how much of the item may sit outside the viewport before a scroll
                // happens. Ratio 0.5 on a 120-high item allows 60; ratio 0 needs the whole item
                // visible.
                double allowedInvisibleHeight = itemRect.Height * allowedInvisibleHeightRatio;

                if (Math.Abs(opacityBottom - opacityTop) < 1.0)
                {
                    // About to start to rehydrate the UI? During the period between
                    // TileList.LogicalChildren.Clear() and the rehydration, calling BringItemIntoView()
                    // at this point of time can cause the scroll origin to be off towards the bottom-left
                    // corner, as the ExtentHeight and ExtentWidth at this point of time by both
                    // TileList.DesiredSize and ScrollViewer is still up-to-date, making it something like below:
                    // ExtentHeight=240     ViewportHeight=0      CanVerticallyScroll=True
                    // ExtentWidth=307      ViewportWidth=0       CanHorizontallyScroll=True
                    // ScrollableHeight=240 ScrollableWidth=307   ScrollInfo.CanVerticallyScroll=True
                    // VerticalOffset=205   HorizontalOffset=0    ScrollInfo.CanHorizontallyScroll=True
                    // The next BringItemIntoView() might be triggered by OnDispatcherBusyChanged(),
                    // with better metrics (especially ExtentHeight is same as DesiredSize.Height):
                    // ExtentHeight=55      ViewportHeight=234    CanVerticallyScroll=True
                    // ExtentWidth=301      ViewportWidth=296     CanHorizontallyScroll=True
                    // ScrollableHeight=0   ScrollableWidth=0     ScrollInfo.CanVerticallyScroll=True
                    // VerticalOffset=0     HorizontalOffset=0    ScrollInfo.CanHorizontallyScroll=True
                    this.ListScrollViewer.ScrollToVerticalOffsetHard(0.0);
                }
                else if (itemRect.Top + allowedInvisibleHeight < opacityTop)
                {
                    this.ListScrollViewer.ScrollToVerticalOffsetHard(
                        itemRect.Top - followingMargin);
                }
                else if (itemRect.Bottom - allowedInvisibleHeight > opacityBottom)
                {
                    this.ListScrollViewer.ScrollToVerticalOffsetHard(
                        opacityTop + itemRect.Bottom - opacityBottom + followingMargin);
                }

                followingMargin = itemRect.Width / 4.0;
            }

            if (ListScrollViewer.ScrollableWidth > 0.0)
            {
                double opacityLeft = this.ListScrollViewer.HorizontalOffset;
                double opacityRight = opacityLeft + this.ListScrollViewer.ViewportWidth;

                double followingMargin = itemRect.Width / 4.0;
                // The horizontal allowance is fixed at 90% of the width and ignores
                // allowedInvisibleHeightRatio. A 100-wide item only causes a scroll once more than
                // 90 of it lies past the edge.
                double allowedInvisibleWidth = itemRect.Width * 0.9;

                // When the viewport is narrower than one item, no offset can show it whole, so the
                // strip goes back to its start.
                if ((opacityRight - opacityLeft) < itemRect.Width)
                {
                    this.ListScrollViewer.ScrollToHorizontalOffsetHard(0.0);
                }
                else if ((itemRect.Left + allowedInvisibleWidth < opacityLeft))
                {
                    this.ListScrollViewer.ScrollToHorizontalOffsetHard(itemRect.Left - followingMargin);
                }
                else if ((itemRect.Right - allowedInvisibleWidth > opacityRight))
                {
                    this.ListScrollViewer.ScrollToHorizontalOffsetHard(opacityLeft + itemRect.Right - opacityRight + followingMargin);
                }
            }
        }
        #endregion

        #region Event handling

        /// <summary>
        /// Our own OnLoaded function. NOTE: Not same as FrameworkElement.OnLoaded(). So careful it is not recursive!
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Dbg.Traceln("BrowserListBox.OnLoaded()");
            // Without the template's group panel nothing can be set up, so loading does nothing.
            if (GroupPanel == null)
                return;

            DropFeedbackStyle = (Style)FindResource("ItemDropFeedbackStyle");

            InitializeGroupView();
            // Reading ItemsPerRow fills the cache from the tile panel if it is still zero.
            _itemsPerRow = ItemsPerRow;

            UpdateTextGradient();

            // Start activation manually now
            IMediaLibraryModel libraryModel = this.DataContext as IMediaLibraryModel;

            // IsActive may have been set before load, when OnLibraryModelPropertyChanged ignored
            // it, so activation is applied here.
            if (libraryModel.IsActive)
            {
                OnIsLibraryActiveChanged(true);
            }
        }

        private void ScrollToSavedPosition()
        {
            // NOTE: This method must be called after layout render update of the group and item controls.
            // If not, ScrollToVerticalOffsetHard() cannot do much as GetTop() returns zero.
            Dbg.Traceln("ScrollToSavedPosition()");
            IMediaLibraryModel model = this.DataContext as IMediaLibraryModel;
            // The key must match the one written in OnIsLibraryActiveChanged. The settings
            // category gives each library its own saved item.
            uint firstVisibleItem = _settings.ReadSettingUInt(model.SettingsCategory, "FirstVisibleItem2", DbRecord.InvalidId);

            if (firstVisibleItem != DbRecord.InvalidId)
            {
                uint itemRecordId = firstVisibleItem;
                Rect itemRect = GroupPanel.GetItemRect(itemRecordId);
                if (!itemRect.IsEmpty)
                {
                    // Subtracting the header height leaves the item's group header visible above
                    // it.
                    double scrollOffset = itemRect.Top - GroupPanel.GroupHeaderHeight;

                    Dbg.Traceln("ScrollToSavedPosition(): scroll to " + scrollOffset);
                    _scrollViewer.ScrollToVerticalOffsetHard(scrollOffset);
                }
            }
        }

        /// <summary>
        /// Our own OnUnloaded function. NOTE: Not same as FrameworkElement.OnUnloaded(). So careful it is not recursive!
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            DropFeedbackStyle = null;

            Dbg.Traceln("BrowserListBox.OnUnloaded()");
        }

        /// <summary>
        /// Add slot to the context menu
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPanelContextMenuOpened(object sender, RoutedEventArgs e)
        {
            IMediaLibraryModel librarymodel = this.DataContext as IMediaLibraryModel;
            new ActionMenuBuilder(sender as ContextMenu, librarymodel);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _scrollViewer = this.Template.FindName("PART_scrollViewer", this) as SoftScrollViewer;
            _scrollBox = this.Template.FindName("PART_scrollBox", this) as ScrollBox;

            _groupPanel = this.Template.FindName("PART_groupPanel", this) as BrowserGroupPanel;
            // The group panel scrolls through the template's scroll viewer.
            _groupPanel.ScrollOwner = _scrollViewer;

            // File drops are accepted only in the vertical layout.
            if (Orientation == Orientation.Vertical)
            {
                InitFileDragDrop(_scrollViewer);
            }
        }


        /// <summary>
        /// We cannot re-initialze this in OnLoaded method because of a timing issue.
        /// OnApplyTemplate() (where _groupPanel gets assigned) and OnLoaded() (who is the earliest we reset the group views) will
        /// both have a chance to call InitializeGroupView() depending on the order initialized in the init thread.
        /// What we do then is we set re-initialization to happen in OnApplyTemplate only the first time.
        /// </summary>
        private void InitializeGroupView()
        {
            // The flag is cleared only once ResetGroupView succeeds. A call made before a
            // DataContext and group panel exist is therefore retried on the next call.
            if (_needInitialGroupViewUpdate)
            {
                if (ResetGroupView(true)) // true == initialize
                {
                    _needInitialGroupViewUpdate = false;
                }
            }
        }

        private bool ResetGroupView(bool initialize)
        {
            // A null DataContext returns false; a DataContext of another type throws on the cast.
            MediaLibraryModel model = (MediaLibraryModel)this.DataContext;
            if (model == null || GroupPanel == null)
                return false;

            // Group headers are as tall as one text row.
            GroupPanel.GroupHeaderHeight = TextItemHeight;

            // Horizontal strips and the None key are always shown ungrouped.
            if (model.GroupKey == BrowserSortKey.None || Orientation == Orientation.Horizontal)
            {
                GroupPanel.GroupDescriptions.Clear();
            }
            else if (GroupPanel.GroupDescriptions.Count == 0)
            {
                GroupPanel.GroupDescriptions.Add(new PropertyGroupDescription(null,
                    new DbRecordIdGroupDescriptionConverter(model, model.GroupKey)));
            }
            else
            {
                // A changed key or order replaces the description, built from the current
                // GroupKey.
                GroupPanel.GroupDescriptions[0] = new PropertyGroupDescription(null,
                    new DbRecordIdGroupDescriptionConverter(model, model.GroupKey));
                // A replaced description always needs a full InitGroups, even when called with
                // false.
                initialize = true;
            }

            if (initialize)
            {
                GroupPanel.InitGroups();
            }

            return true;
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            // Re-applying the cached count makes the same number of items fill the new width. This
            // is skipped while the count is still unknown.
            if (IsAutoSizingItems && _itemsPerRow != 0)
            {
                ItemsPerRow = _itemsPerRow;
            }
        }

        private void OnIsLibraryActiveChanged(bool isLibraryActive)
        {
            Dbg.Traceln(string.Format("BrowserListBox.OnIsLibraryActiveChanged({0})", isLibraryActive ? "active" : "inactive"));

            // Activation is reported both from OnLoaded and from the IsActive change, so repeated
            // reports of the same state are no-ops.
            if (_lastLibraryActiveState == isLibraryActive)
                return;

            _lastLibraryActiveState = isLibraryActive;

            if (isLibraryActive)
            {
                InstallKeepSelectionTimer();

                InitializeGroupView();

                IMediaLibraryModel libraryModel = this.DataContext as IMediaLibraryModel;

                if (libraryModel.HasActiveLibraryModelChanged)
                {
                    // Background priority lets group and item layout run first, which
                    // ScrollToSavedPosition needs.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background,
                        new Action(ScrollToSavedPosition));
                }
            }
            else
            {
                // MOVED HERE FOR TIMING REASON
                UninstallKeepSelectionTimer();

                _thumbnailPreloader.Shutdown();

                // Store the vertical scroll position
                if (Orientation == Orientation.Vertical && _scrollViewer != null)
                {
                    IMediaLibraryModel libraryModel = this.DataContext as IMediaLibraryModel;

                    // Topmost follows Items order, last follows SelectedItems order. The topmost
                    // is saved when either of them is visible, so reactivation scrolls back to the
                    // selection.
                    uint selectedItem = GetTopmostSelectedItem();
                    uint lastSelectedItem = GetLastSelectedItem();

                    if (selectedItem != DbRecord.InvalidId && lastSelectedItem != DbRecord.InvalidId &&
                        (IsItemInView(lastSelectedItem) || IsItemInView(selectedItem)))
                    {
                        _settings.WriteSettingUInt(libraryModel.SettingsCategory, "FirstVisibleItem2", selectedItem);
                    }
                    else
                    {
                        bool savePosition = false;

                        // With no visible selection, an already saved item is kept while it still
                        // spans the current offset (top <= offset <= bottom). Otherwise a new one
                        // is taken.
                        uint firstVisibleItemId = _settings.ReadSettingUInt(libraryModel.SettingsCategory, "FirstVisibleItem2", DbRecord.InvalidId);

                        if (firstVisibleItemId == DbRecord.InvalidId)
                            savePosition = true;
                        else
                        {
                            Rect itemRect = GroupPanel.GetItemRect(firstVisibleItemId);

                            if (itemRect.Top > _scrollViewer.VerticalOffset || itemRect.Bottom < _scrollViewer.VerticalOffset)
                                savePosition = true;
                        }

                        if (savePosition)
                        {
                            // A 50x50 probe at the left edge of the viewport top picks the first
                            // item there. If no item lies in it, the setting keeps its previous
                            // value.
                            IEnumerable<uint> items = GroupPanel.GetItemsInRect(new Rect(0, _scrollViewer.VerticalOffset, 50, 50));

                            IEnumerator<uint> enumerator = items.GetEnumerator();
                            if (enumerator.MoveNext())
                            {
                                _settings.WriteSettingUInt(libraryModel.SettingsCategory, "FirstVisibleItem2", enumerator.Current);
                            }
                        }
                    }
                }
            }
        }

        private void InstallKeepSelectionTimer()
        {
            _timer = new DispatcherTimer();
            // At 500 ms, a selection scrolled out of view stops being followed within half a
            // second.
            _timer.Interval = TimeSpan.FromMilliseconds(500);
            _timer.Tick += new EventHandler(OnCheckSelectionInViewTick);
            _timer.Start();
        }

        private void UninstallKeepSelectionTimer()
        {
            if (_timer != null)
            {
                _timer.Stop();

                // Stopping the timer also forgets the tracked item, so layout changes while
                // inactive do not scroll.
                StopKeepSelectionInView();

                _timer = null;
            }
        }

        private void OnCheckSelectionInViewTick(object sender, EventArgs e)
        {
            KeepSelectionInView();
        }

        private void KeepSelectionInView()
        {
            SelectionModel<uint> selection = Model.FindModelFrom(this.DataContext as IModel, typeof(SelectionModel<uint>)) as SelectionModel<uint>;

            if (selection != null && selection.SelectedItems.Count > 0)
            {
                _itemToKeepInView = selection.SelectedItems[selection.SelectedItems.Count - 1];
                // Every tick the last selected item is remembered. Later layout changes re-show it
                // only if it was visible at that tick, so scrolling it away stops this until it is
                // visible again.
                _keepItemInView = IsItemInView(_itemToKeepInView);
            }
        }

        private void StopKeepSelectionInView()
        {
            _keepItemInView = false;
            _itemToKeepInView = null;
        }

        /// <summary>
        ///  This method is called when the parent library changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLibraryModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes that arrive before load or before the template is applied are dropped.
            // OnLoaded replays activation for that reason.
            if (!this.IsLoaded || GroupPanel == null)
                return;

            if (e.PropertyName == "ItemDisplaySize")
            {
                if (!IsAutoSizingItems)
                {
                    // A size change made while auto sizing is off drops the cap, so it no longer
                    // limits a later auto-sized layout.
                    AutoSizingMaxItemSize = 0.0;
                }

                // Zoom mode stays on until the scroll viewer gets focus.
                IsZooming = true;

                // The tile count per row depends on the item size, so the cache is refreshed and
                // the text-height bindings are notified again.
                InitCurrentItemsPerRow();
                UpdateTextGradient();
            }
            else if (e.PropertyName == "AssetRecordView")
            {
                // Merge existing splits, as we have a new library view
                GroupPanel.MergeSplitGroups();

                // Deferred so the preloader restarts after this property change has been handled.
                this.Dispatcher.BeginInvoke(new Action(delegate() {
                    _thumbnailPreloader.Restart(this.DataContext as IMediaLibraryModel, true);                    
                }), new object[] { });
            }
            else if (e.PropertyName == "GroupKey" || e.PropertyName == "GroupOrder")
            {
                ResetGroupView(false); // false == re-initialize
            }
            else if (e.PropertyName == "IsActive")
            {
                IMediaLibraryModel libraryModel = this.DataContext as IMediaLibraryModel;
                OnIsLibraryActiveChanged(libraryModel.IsActive);
            }
            else if (e.PropertyName == "CurrentViewFilterPreset")
            {
                IMediaLibraryModel libraryModel = this.DataContext as IMediaLibraryModel;
                if (libraryModel.IsLibraryInitialized)
                {
                    // The flag stops OnScrollChanged from writing the offset back into the preset
                    // it is being restored from while the call runs. Keeping the selection in view
                    // is stopped first so it does not pull the view away from the restored offset.
                    _inSetScrollFromModel = true;
                    StopKeepSelectionInView();
                    _scrollViewer.ScrollToVerticalOffsetHard(libraryModel.CurrentViewFilterPreset.ScrollPosition);
                    _inSetScrollFromModel = false;
                }
            }
        }

        /// <summary>
        /// Notifies that the text item height dependent properties changed.
        /// </summary>
        private void UpdateTextGradient()
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("TextGradientEndPoint"));
                PropertyChanged(this, new PropertyChangedEventArgs("TextItemHeight"));
            }
        }

        internal void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            UpdateScrollBox(sender, e);

            // Note: Expand/collapse binary operation preset all the flat group item heights
            // so that ExtentHeight change with constant offset of the relevant item count.
            // What fills this height gap is an item render object that will be prepared in the next 
            // layout update, hence ScrollableHeight is messed up pretty succesively for a while.
            // Hence the following condition makes this BringItemIntoView() ignored
            // that can randomize the position of first visible record at every group-expand operation.
            if ((e.ExtentHeightChange != 0.0) ||
                (e.ExtentWidthChange != 0.0) ||
                (e.ViewportHeightChange != 0.0) ||
                (e.ViewportWidthChange != 0.0))
            {
                // A fresh stamp lets this request override any BringItemIntoView still queued.
                if (_keepItemInView && !GroupPanel.IsExpandStateChanged)
                {
                    DoBringItemIntoView(_itemToKeepInView, 0.0, Environment.TickCount);
                }

                // The flag is consumed by the first metrics change after an expand or collapse, so
                // only that change skips re-showing the item.
                GroupPanel.IsExpandStateChanged = false;
            }

            // Every scroll not made by restoring a preset is stored in the current view filter
            // preset, so switching back to a preset can restore it.
            if (!_inSetScrollFromModel)
            {
                IMediaLibraryModel model = this.DataContext as IMediaLibraryModel;
                (model.CurrentViewFilterPreset as ViewFilterPresetInfo).ScrollPosition = e.VerticalOffset;
            }
        }

        private void OnScrollViewerGotFocus(object sender, RoutedEventArgs e)
        {
            IsZooming = false;
        }

        private void OnScrollViewerLostFocus(object sender, RoutedEventArgs e)
        {
            // The UI may sometimes never disable IsZooming here, when the zoom is being resized 
            // and the dragging loses focus. This scenario however is sufficiently rare not to consider
            // this a problem.
        }

        void OnScrollViewerMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Wheel up lowers the count, giving bigger items; wheel down raises it. The setter
            // clamps the result to the model's size range.
            ItemsPerRow += e.Delta > 0 ? -1 : 1;
        }

        private void OnLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // bit of a hack: some of the focus naigation hooks require you to
            // restore the focus to a particular element before they will fire
            // again... this is a choice point for this notion... don't steal
            // focus away from some bad underlying element that has already grabbed
            // focus.
            var focusedObj = FocusManager.GetFocusedElement(this);
            if (focusedObj != null)
            {
                focusedObj.Focus();
            }
        }
        #endregion

        #region ScrollBox animation helpers

        private void UpdateScrollBox(object sender, ScrollChangedEventArgs e)
        {
            if (this.ScrollBox != null)
            {
                // The text follows the group at the viewport's vertical middle, and is updated
                // even while the box is not active.
                this.ScrollBox.Text = GroupPanel.GetGroupNameAtHeight(e.VerticalOffset + e.ViewportHeight / 2);

                if (this.ScrollBox.IsActive)
                {
                    ScrollViewer scrollViewer = sender as ScrollViewer;
                    double scrollBoxOffset = 0.0;

                    // The track is looked up once and cached. Until one is found the offset stays
                    // 0 and the box sits at the top.
                    if (_scrollViewerTrack == null)
                    {
                        _scrollViewerTrack = VisualTree.FindChild<System.Windows.Controls.Primitives.Track>(scrollViewer);
                    }

                    if (_scrollViewerTrack != null)
                    {
                        double maximumTrackValue = _scrollViewerTrack.Maximum - _scrollViewerTrack.Minimum;

                        if (maximumTrackValue > 0.0)
                        {
                            // Thumb length is the viewport share of range plus viewport, times the
                            // track height. Viewport 400, range 1600 and track 400 give a thumb of
                            // 80.
                            double thumbHeight = e.ViewportHeight / ((maximumTrackValue) + e.ViewportHeight) * _scrollViewerTrack.ActualHeight;
                            Point trackTopLeft = _scrollViewerTrack.TranslatePoint(new Point(0, 0), scrollViewer);
                            // This is the thumb centre in scroll viewer coordinates, less half the
                            // box height, so the box centres on the thumb. With the numbers above
                            // at value 800: 800 / 1600 * (400 - 80) + 40 = 200 below the track
                            // top.
                            scrollBoxOffset = _scrollViewerTrack.Value / maximumTrackValue * (_scrollViewerTrack.ActualHeight - thumbHeight) + thumbHeight / 2 + trackTopLeft.Y - this.ScrollBox.ActualHeight / 2;
                        }
                    }

                    // The box is kept inside the viewport height.
                    if (scrollBoxOffset < 0.0)
                    {
                        scrollBoxOffset = 0.0;
                    }
                    else if (scrollBoxOffset + this.ScrollBox.ActualHeight > e.ViewportHeight)
                    {
                        scrollBoxOffset = e.ViewportHeight - this.ScrollBox.ActualHeight;
                    }

                    this.ScrollBox.Margin = new Thickness(0.0, scrollBoxOffset, 30.0, 0.0);
                }
            }
        }
        #endregion

        #region Drag & drop support
        private void InitFileDragDrop(UIElement dropZone)
        {
            _dropManager = new DropManager(dropZone);
            _dropManager.CanDrop += OnCanDrop;
            _dropManager.Dropped += OnDropped;
        }

        // Can this list host the dropped items or not?
        private void OnCanDrop(object sender, DropEventArgs e)
        {
            bool result = false;
            if (e.DragEventArgs.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] fileNames = (string[])DataObjectHelper.GetData(e.DragEventArgs.Data, DataFormats.FileDrop);
                if (fileNames != null)
                {
                    foreach (var fileName in fileNames)
                    {
                        // Copy is offered as soon as one dropped path is an existing file.
                        // Directories fail File.Exists and are ignored.
                        if (File.Exists(fileName))
                        {
                            result = true;
                            break;
                        }
                    }
                }
            }

            e.DragEventArgs.Effects = result ? DragDropEffects.Copy : DragDropEffects.None;
        }

        private void OnDropped(object sender, DropEventArgs e)
        {
            string[] fileNames = (string[])DataObjectHelper.GetData(e.DragEventArgs.Data, DataFormats.FileDrop);
            if (fileNames == null)
            {
                return;
            }

            List<string> filePaths = new List<string>();
            foreach (var fileName in fileNames)
            {
                // Only paths that are existing files are imported; if none remain, nothing is
                // started.
                if (File.Exists(fileName))
                {
                    filePaths.Add(fileName);
                }
            }

            if (filePaths.Count == 0)
            {
                return;
            }

            IMediaImportAccess mediaImportAccess = PublicInterface.Get<IMediaImportAccess>();
            // With no import service registered, the drop is ignored.
            if (mediaImportAccess == null)
            {
                return;
            }
            MediaImportJobSummary jobSummary = new MediaImportJobSummary();
            jobSummary.TotalFileCount = filePaths.Count;
            jobSummary.KeepLatestImportCollection = true;
            jobSummary.AddToLatestImportCollection = true;
            // All files of one drop run inside a single BeginJob/EndJob pair, with TotalFileCount
            // set before the job starts.
            mediaImportAccess.BeginJob(jobSummary);
            foreach (var filePath in filePaths)
            {
                mediaImportAccess.PrepareFileImport(filePath, null);
                try
                {
                    mediaImportAccess.ImportFile(null);
                }
                catch (MediaImportException)
                {
                    // A file that cannot be imported is skipped.
                }
            }
            mediaImportAccess.EndJob();
        }
        #endregion

        #region INotifiyPropertyChanged Implementation

        /// <summary>
        /// Raised for TextGradientEndPoint and TextItemHeight, which are plain properties, not
        /// dependency properties.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    } // class BrowserListBox
} // namespace Braveren.NGStudio.EditorComponents.MediaBrowser
