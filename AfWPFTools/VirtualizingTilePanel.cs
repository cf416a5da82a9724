using System;
using System.Collections.Generic;
using System.Windows;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Virtualizing panel that lays its items out as tiles of ChildSize, row by row, as many per
    /// row as fit the width (all in one row when the width is unbounded). Items can be split into
    /// groups (ItemGroups): each group starts on a new row below a header space of its own, and a
    /// collapsed group shows its header only. Items before the first group form a group without
    /// header. Only the tiles in the viewport get containers.
    /// </summary>
    /// <remarks>
    /// A "padded" index counts the cells of the grid rather than the items: the empty cells that
    /// end the last row of a group are counted too, so moving by a row's width of padded indexes
    /// moves one row up or down, also across groups. Collapsed groups have no cells.
    /// </remarks>
    public class VirtualizingTilePanel : VirtualizingPanelBase
    {
        /// <summary>
        /// A group of items: the items from StartItemIndex up to the start of the next group.
        /// </summary>
        public class ItemGroup
        {
            public int StartItemIndex { get; set; }
            /// <summary>
            /// Height of the space for the group's header above its first row.
            /// </summary>
            public double HeaderSpacing { get; set; }
            public object Description { get; set; }
            public bool IsCollapsed { get; set; }
        }

        /// <summary>
        /// Where a group was laid out: taken when the layout was computed, it does not change
        /// afterwards.
        /// </summary>
        public class GroupLayoutInfo
        {
            internal GroupLayoutInfo(int index, double verticalOffset, double headerSpace, bool isCollapsed)
            {
                Index = index;
                VerticalOffset = verticalOffset;
                HeaderSpace = headerSpace;
                IsCollapsed = isCollapsed;
            }

            /// <summary>
            /// Index of the group's first item.
            /// </summary>
            public int Index { get; private set; }
            /// <summary>
            /// Top of the group's header, from the top of the panel.
            /// </summary>
            public double VerticalOffset { get; private set; }
            public double HeaderSpace { get; private set; }
            public bool IsCollapsed { get; private set; }
        }

        /// <summary>
        /// A run of items laid out together: a group, or the items before the first group.
        /// </summary>
        private class Segment
        {
            public int GroupIndex;
            public int Start;
            public int Count;
            public bool IsCollapsed;
            public double ItemsTop;
            public int Rows;
            public int PaddedStart;
        }

        public static readonly DependencyProperty ChildSizeProperty =
            DependencyProperty.Register("ChildSize", typeof(Size), typeof(VirtualizingTilePanel),
                new FrameworkPropertyMetadata(new Size(0, 0), FrameworkPropertyMetadataOptions.AffectsMeasure));

        private readonly List<Segment> _segments = new List<Segment>();
        private IList<GroupLayoutInfo> _groupLayout = new List<GroupLayoutInfo>();
        private int _childrenPerRow = 1;
        private int _paddedItemsCount;
        private double _extentHeight;

        public VirtualizingTilePanel()
        {
            ItemGroups = new BraverenObservableCollection<ItemGroup>();
        }

        /// <summary>
        /// Size of one tile; it is also the column width and the row height.
        /// </summary>
        public Size ChildSize
        {
            get { return (Size)GetValue(ChildSizeProperty); }
            set { SetValue(ChildSizeProperty, value); }
        }

        public double ColumnWidth
        {
            get { return ChildSize.Width; }
        }

        public double RowHeight
        {
            get { return ChildSize.Height; }
        }

        /// <summary>
        /// Tiles per row of the current layout.
        /// </summary>
        public int ChildrenPerRow
        {
            get { return _childrenPerRow; }
        }

        /// <summary>
        /// Whole rows that fit the viewport (the panel when there is none), at least one.
        /// </summary>
        public int RowsOnPage
        {
            get
            {
                double height = ViewportRect.IsEmpty ? ActualHeight : ViewportRect.Height;
                return RowHeight > 0 ? Math.Max(1, (int)(height / RowHeight)) : 1;
            }
        }

        /// <summary>
        /// The groups, ordered by StartItemIndex. After changing them call RefreshGroupLayout.
        /// </summary>
        public BraverenObservableCollection<ItemGroup> ItemGroups { get; set; }

        /// <summary>
        /// One entry per entry of ItemGroups, at the same index.
        /// </summary>
        public IList<GroupLayoutInfo> GroupLayout
        {
            get { return _groupLayout; }
        }

        /// <summary>
        /// Raised when GroupLayout has been computed anew and differs, or on RefreshGroupLayout.
        /// </summary>
        public event Action GroupLayoutChanged;

        /// <summary>
        /// Lays the groups out again after ItemGroups or a group changed.
        /// </summary>
        public void RefreshGroupLayout()
        {
            UpdateLayoutInfo(true);
            InvalidateMeasure();
            RefreshVisual(false);
        }

        /// <summary>
        /// Tiles that fit in a row of the given width, at least one; an unbounded width takes
        /// every item in one row.
        /// </summary>
        public int CalculateChildrenPerRow(double width)
        {
            int itemCount = Items != null ? Items.Count : 0;
            if (double.IsInfinity(width) || double.IsNaN(width))
                return Math.Max(1, itemCount);
            if (ColumnWidth <= 0)
                return 1;
            return Math.Max(1, (int)Math.Floor(width / ColumnWidth));
        }

        /// <summary>
        /// Width of a tile with which itemsPerRow tiles fill the panel's width.
        /// </summary>
        public double GetChildWidthToFit(int itemsPerRow)
        {
            if (itemsPerRow <= 0)
                return 0.0;
            return Math.Floor(ActualWidth / itemsPerRow);
        }

        public int GetItemIndex(object item)
        {
            return Items != null ? Items.IndexOf(item) : -1;
        }

        /// <summary>
        /// The item's tile in panel coordinates; Rect.Empty when it is not an item or its group
        /// is collapsed.
        /// </summary>
        public Rect GetItemRect(object item)
        {
            return GetItemRect(GetItemIndex(item));
        }

        /// <summary>
        /// The area the item takes in the panel: its cell of the grid, as GetItemRect.
        /// </summary>
        public Rect GetItemRealm(object item)
        {
            return GetItemRect(GetItemIndex(item));
        }

        /// <summary>
        /// The items whose tiles intersect rect (panel coordinates), in item order.
        /// </summary>
        public IEnumerable<object> GetItemsInRect(Rect rect)
        {
            List<object> items = new List<object>();
            foreach (int index in GetItemIndexesInRect(rect))
            {
                items.Add(Items[index]);
            }
            return items;
        }

        /// <summary>
        /// The shown item whose tile is nearest to point; null when no item is shown.
        /// </summary>
        public object GetItemClosestToPoint(Point point)
        {
            Segment closest = null;
            foreach (Segment segment in _segments)
            {
                if (segment.IsCollapsed || segment.Count == 0)
                    continue;
                closest = segment;
                // The first group that ends below the point; a point in a header goes to the
                // group below it.
                if (point.Y < segment.ItemsTop + segment.Rows * RowHeight)
                    break;
            }
            if (closest == null)
                return null;

            int row = RowHeight > 0 ? (int)Math.Floor((point.Y - closest.ItemsTop) / RowHeight) : 0;
            int column = ColumnWidth > 0 ? (int)Math.Floor(point.X / ColumnWidth) : 0;
            row = Math.Max(0, Math.Min(row, closest.Rows - 1));
            column = Math.Max(0, Math.Min(column, _childrenPerRow - 1));
            int local = Math.Min(row * _childrenPerRow + column, closest.Count - 1);
            return Items[closest.Start + local];
        }

        /// <summary>
        /// The group that the item belongs to; null when it is in none.
        /// </summary>
        public ItemGroup GetGroupContainingItem(object item)
        {
            return GetGroupContainingItemIndex(GetItemIndex(item));
        }

        public ItemGroup GetGroupContainingItemIndex(int itemIndex)
        {
            Segment segment = FindSegment(itemIndex);
            if (segment == null || segment.GroupIndex < 0)
                return null;
            return ItemGroups[segment.GroupIndex];
        }

        /// <summary>
        /// Index (into ItemGroups) of the group laid out at the vertical offset; -1 when there is
        /// none.
        /// </summary>
        public int GetGroupAtOffset(double offset)
        {
            if (offset < 0 || offset >= _extentHeight)
                return -1;
            int groupIndex = -1;
            for (int index = 0; index < _groupLayout.Count && _groupLayout[index].VerticalOffset <= offset; index++)
            {
                groupIndex = index;
            }
            return groupIndex;
        }

        /// <summary>
        /// The item's cell index in the grid; items of a collapsed group give the cell where the
        /// group would start. -1 for an index that is not an item.
        /// </summary>
        public int GetPaddedIndex(int itemIndex)
        {
            Segment segment = FindSegment(itemIndex);
            if (segment == null)
                return -1;
            if (segment.IsCollapsed)
                return segment.PaddedStart;
            return segment.PaddedStart + itemIndex - segment.Start;
        }

        /// <summary>
        /// Cells of the grid, the empty ones at the end of each group's last row included.
        /// </summary>
        public int GetPaddedItemsCount()
        {
            return _paddedItemsCount;
        }

        /// <summary>
        /// The item in the cell; an empty cell gives the last item of its group. Null outside
        /// the grid.
        /// </summary>
        public object GetItemForPaddedItemIndex(int paddedIndex)
        {
            if (paddedIndex < 0 || paddedIndex >= _paddedItemsCount)
                return null;
            foreach (Segment segment in _segments)
            {
                if (segment.IsCollapsed || segment.Count == 0)
                    continue;
                int local = paddedIndex - segment.PaddedStart;
                if (local < segment.Rows * _childrenPerRow)
                    return Items[segment.Start + Math.Min(local, segment.Count - 1)];
            }
            return null;
        }

        #region VirtualizingPanelBase overrides

        protected override void OnItemsCollectionChanged(object sender, NotifyBraverenCollectionChangedEventArgs e)
        {
            base.OnItemsCollectionChanged(sender, e);
            // The number of rows follows the number of items.
            InvalidateMeasure();
        }

        protected override int GetMaintenanceContainersCount()
        {
            return _childrenPerRow * (RowsOnPage + 1);
        }

        protected override Rect OnGetInternalItemRect(UIElement container, int itemIndex)
        {
            Rect rect = GetItemRect(itemIndex);
            // An item that is no longer shown keeps its container until the next refresh, with
            // no size.
            return rect.IsEmpty ? new Rect() : rect;
        }

        protected override bool CalculateVisibleItemsRange(Rect panelRect, Rect viewportRect, out int firstVisibleItemIndex, out int lastVisibleItemIndex, out IList<int> itemsNotToSkip)
        {
            // Without a scroll viewer the whole panel is visible.
            Rect visibleRect = viewportRect.IsEmpty ? panelRect : viewportRect;
            if (visibleRect.IsEmpty)
            {
                firstVisibleItemIndex = -1;
                lastVisibleItemIndex = -1;
                itemsNotToSkip = null;
                return false;
            }

            List<int> visibleItems = GetItemIndexesInRect(visibleRect);
            itemsNotToSkip = visibleItems;
            firstVisibleItemIndex = visibleItems.Count > 0 ? visibleItems[0] : -1;
            lastVisibleItemIndex = visibleItems.Count > 0 ? visibleItems[visibleItems.Count - 1] : -1;
            return true;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            _childrenPerRow = CalculateChildrenPerRow(availableSize.Width);
            UpdateLayoutInfo(false);

            foreach (UIElement child in InternalChildren)
            {
                child.Measure(ChildSize);
            }

            int itemCount = Items != null ? Items.Count : 0;
            double width = double.IsInfinity(availableSize.Width)
                ? Math.Min(itemCount, _childrenPerRow) * ColumnWidth
                : availableSize.Width;
            return new Size(width, _extentHeight);
        }

        #endregion

        private Segment FindSegment(int itemIndex)
        {
            foreach (Segment segment in _segments)
            {
                if (itemIndex >= segment.Start && itemIndex < segment.Start + segment.Count)
                    return segment;
            }
            return null;
        }

        private Rect GetItemRect(int itemIndex)
        {
            Segment segment = FindSegment(itemIndex);
            if (segment == null || segment.IsCollapsed)
                return Rect.Empty;
            int local = itemIndex - segment.Start;
            return new Rect((local % _childrenPerRow) * ColumnWidth,
                            segment.ItemsTop + (local / _childrenPerRow) * RowHeight,
                            ColumnWidth, RowHeight);
        }

        /// <summary>
        /// Indexes of the shown items whose tiles intersect rect, ascending.
        /// </summary>
        private List<int> GetItemIndexesInRect(Rect rect)
        {
            List<int> indexes = new List<int>();
            if (rect.IsEmpty || RowHeight <= 0 || ColumnWidth <= 0)
                return indexes;

            int firstColumn = Math.Max(0, (int)Math.Floor(rect.Left / ColumnWidth));
            int lastColumn = Math.Min(_childrenPerRow - 1, (int)Math.Ceiling(rect.Right / ColumnWidth) - 1);
            foreach (Segment segment in _segments)
            {
                if (segment.IsCollapsed || segment.Rows == 0)
                    continue;
                int firstRow = Math.Max(0, (int)Math.Floor((rect.Top - segment.ItemsTop) / RowHeight));
                int lastRow = Math.Min(segment.Rows - 1, (int)Math.Ceiling((rect.Bottom - segment.ItemsTop) / RowHeight) - 1);
                for (int row = firstRow; row <= lastRow; row++)
                {
                    for (int column = firstColumn; column <= lastColumn; column++)
                    {
                        int local = row * _childrenPerRow + column;
                        if (local < segment.Count)
                            indexes.Add(segment.Start + local);
                    }
                }
            }
            return indexes;
        }

        /// <summary>
        /// Lays the items out in rows of ChildrenPerRow, group below group, and raises
        /// GroupLayoutChanged when forced or when the group layout differs from the last one.
        /// </summary>
        private void UpdateLayoutInfo(bool forceNotification)
        {
            int itemCount = Items != null ? Items.Count : 0;
            IList<ItemGroup> groups = ItemGroups ?? new BraverenObservableCollection<ItemGroup>();
            List<GroupLayoutInfo> groupLayout = new List<GroupLayoutInfo>();
            _segments.Clear();
            _paddedItemsCount = 0;
            _extentHeight = 0;

            int firstGroupStart = groups.Count > 0 ? Math.Max(0, Math.Min(groups[0].StartItemIndex, itemCount)) : itemCount;
            if (firstGroupStart > 0)
            {
                AddSegment(-1, 0, firstGroupStart, false);
            }
            for (int groupIndex = 0; groupIndex < groups.Count; groupIndex++)
            {
                ItemGroup group = groups[groupIndex];
                int start = Math.Max(0, Math.Min(group.StartItemIndex, itemCount));
                int end = groupIndex + 1 < groups.Count ? Math.Max(start, Math.Min(groups[groupIndex + 1].StartItemIndex, itemCount)) : itemCount;
                groupLayout.Add(new GroupLayoutInfo(group.StartItemIndex, _extentHeight, group.HeaderSpacing, group.IsCollapsed));
                _extentHeight += group.HeaderSpacing;
                AddSegment(groupIndex, start, end - start, group.IsCollapsed);
            }

            bool changed = forceNotification || !IsSameLayout(_groupLayout, groupLayout);
            _groupLayout = groupLayout;
            if (changed && GroupLayoutChanged != null)
            {
                GroupLayoutChanged();
            }
        }

        private void AddSegment(int groupIndex, int start, int count, bool isCollapsed)
        {
            Segment segment = new Segment();
            segment.GroupIndex = groupIndex;
            segment.Start = start;
            segment.Count = count;
            segment.IsCollapsed = isCollapsed;
            segment.ItemsTop = _extentHeight;
            segment.Rows = isCollapsed ? 0 : (count + _childrenPerRow - 1) / _childrenPerRow;
            segment.PaddedStart = _paddedItemsCount;
            _segments.Add(segment);

            _paddedItemsCount += segment.Rows * _childrenPerRow;
            _extentHeight += segment.Rows * RowHeight;
        }

        private static bool IsSameLayout(IList<GroupLayoutInfo> oldLayout, IList<GroupLayoutInfo> newLayout)
        {
            if (oldLayout.Count != newLayout.Count)
                return false;
            for (int index = 0; index < newLayout.Count; index++)
            {
                GroupLayoutInfo oldInfo = oldLayout[index];
                GroupLayoutInfo newInfo = newLayout[index];
                if (oldInfo.Index != newInfo.Index || oldInfo.VerticalOffset != newInfo.VerticalOffset ||
                    oldInfo.HeaderSpace != newInfo.HeaderSpace || oldInfo.IsCollapsed != newInfo.IsCollapsed)
                    return false;
            }
            return true;
        }
    }
}
