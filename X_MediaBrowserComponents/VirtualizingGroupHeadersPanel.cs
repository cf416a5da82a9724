using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    /// <summary>
    /// A specialized panel for the thumbnail view that only renders a limited amount of group header items.
    /// </summary>
    /// <remarks>
    /// This panel tries to use the same layout logic as an ungrouped item panel to match exactly the thumbnails and
    /// associated group headers.
    /// </remarks>
    class VirtualizingGroupHeadersPanel : VirtualizingPanelBase
    {
        /// <summary>
        /// Helper class to store info associated with each group (ie: group header).
        /// </summary>
        class LayoutInfo
        {
            /// <summary>
            /// Stores a snapshot of a header's offset and spacing as of the last UpdateLayoutInfo
            /// call. It is not refreshed when the header model changes later.
            /// </summary>
            public LayoutInfo(double verticalOffset, double height)
            {
                VerticalOffset = verticalOffset;
                Height = height;
            }

            /// <summary>
            /// Cumulated vertical offset of the group from the top of the panel.
            /// </summary>
            public double VerticalOffset;
            /// <summary>
            /// Height of the group.
            /// </summary>
            public double Height;
        }

        /// <summary>
        /// List of layout information for group headers in this panel.
        /// </summary>
        List<LayoutInfo> _layoutInfo;


        /// <summary>
        /// Index of the group header the one shown floating at the top of the panel.
        /// </summary>
        int _floatingGroupIndex = 0;


        /// <summary>
        /// Default constructor.
        /// </summary>
        public VirtualizingGroupHeadersPanel()
        {
            // Kept in step with Items by UpdateLayoutInfo, one entry per item at the same index.
            // MeasureOverride and the index lookups rely on that match.
            _layoutInfo = new List<LayoutInfo>();
        }

        #region VirtualizingPanel overrides

        /// <summary>
        /// Notification the panel items have been (re)set.
        /// </summary>
        protected override void OnItemsChanged()
        {
            base.OnItemsChanged();
            // A reset can change every group offset, so the whole table is rebuilt and the
            // floating index is recomputed from it.
            UpdateLayoutInfo();
        }

        /// <summary>
        /// Notification in case of item collection change.
        /// </summary>
        /// <remarks>
        /// We need to monitor item changed in order to properly update the floating group index.
        /// </remarks>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void OnItemsCollectionChanged(object sender, Braveren.AppFramework.NotifyBraverenCollectionChangedEventArgs e)
        {
            base.OnItemsCollectionChanged(sender, e);
            UpdateLayoutInfo();
        }


        /// <summary>
        /// Request the panel to refresh its layout information; Useful after batch changes to the collection for instance.
        /// </summary>
        public void InvalidateLayout()
        {
            UpdateLayoutInfo();
        }

        #endregion

        #region VirtualizingPanelBase overrides

        /// <summary>
        /// This panel type does not need any maintenance container.
        /// </summary>
        /// <returns></returns>
        protected override int GetMaintenanceContainersCount()
        {
            return 0;
        }

        /// <summary>
        /// Apply new group header data to existing group header controls.
        /// </summary>
        /// <remarks>
        /// Because of the fixed number of containers from the base panel, we need (most of the time) to also
        /// update the UI if it's "recycling" them.
        /// </remarks>
        /// <param name="oldItem"></param>
        /// <param name="newItem"></param>
        /// <param name="overridenItem"></param>
        /// <returns></returns>
        protected override bool UpdateChildDataContextOverride(object oldItem, object newItem, out object overridenItem)
        {
            // As named here, oldHeader holds the incoming item and newHeader holds the item
            // already on the container.
            var oldHeader = newItem as IGroupHeaderModel;
            var newHeader = oldItem as IGroupHeaderModel;

            // For existing containers, we want to re-issue a whole update.
            if (newHeader != null)
            {
                if (oldHeader != null)
                {
                    // The container keeps its current header object and takes the incoming data,
                    // so anything bound to that object stays attached.
                    newHeader.CopyFrom(oldHeader);
                    overridenItem = newHeader;
                }
                else
                {
                    // We are getting rid of a container. 
                    // Mark it as such to allow its asynchronous work to stop.
                    newHeader.Shutdown();
                    // A null overridden item leaves the container without data after its header
                    // has been shut down.
                    overridenItem = null;
                }

                return true;
            }

            // We still want to create a clone when no container was available in recycling mode.
            // Since we're short-circuiting the base class behavior, we need to duplicate the essential logic
            // to make it auto-recyclable.
            if (oldHeader != null)
            {
                // The clone gives the container its own header object. A later CopyFrom into it
                // then never writes onto the instance held in Items.
                overridenItem = oldHeader.Clone();
                return true;
            }


            // Returning false hands the item back to the base class handling.
            overridenItem = null;
            return false;
        }


        /// <summary>
        /// Override to measure all tiles (since they're stacked one after the other) and return the correct total width.
        /// </summary>
        /// <param name="availableSize"></param>
        /// <returns></returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            // If we do not have child controls, we can just set our width and height to zero.
            if (Items.Count == 0)
            {
                // This also guards the _layoutInfo[Count - 1] access below, which would throw on
                // an empty table.
                return new Size(0, 0);
            }

            foreach (FrameworkElement child in InternalChildren)
            {
                if (child.Visibility != Visibility.Visible)
                    continue;

                child.Measure(availableSize);
            }

            {
                // We return the max width and height.
                double measuredHeight = _layoutInfo[_layoutInfo.Count - 1].VerticalOffset + _layoutInfo[_layoutInfo.Count - 1].Height;

                // The measured height is where the last group ends. For example, a last group at
                // offset 900 with height 40 gives 940. An explicit Height wins; otherwise the
                // result is clamped between MinHeight and MaxHeight.
                var finalSize = new Size(availableSize.Width,
                        !Double.IsNaN(Height)
                            ? Height
                            : Math.Max(MinHeight, Math.Min(MaxHeight, measuredHeight)));

                return finalSize;
            }
        }


        /// <summary>
        /// Update the layout information.
        /// </summary>
        void UpdateLayoutInfo()
        {
            _layoutInfo.Clear();

            // Items must be a BraverenObservableCollection whose entries are IGroupHeaderModel. Any
            // other collection or entry type throws here.
            foreach (var header in Items as BraverenObservableCollection<object>)
            {
                _layoutInfo.Add(new LayoutInfo(((IGroupHeaderModel)header).GetVerticalOffset(), ((IGroupHeaderModel)header).GetHeaderSpacing()));   
            }

            // The floating index is looked up in the offsets, so it must be recomputed after they
            // are rebuilt.
            UpdateFloatingGroupIndex();
        }

        /// <summary>
        /// Update the index of the floating group.
        /// </summary>
        void UpdateFloatingGroupIndex()
        {
            // An empty viewport falls back to the first group.
            _floatingGroupIndex = ViewportRect.IsEmpty
                                ? 0
                                : _floatingGroupIndex = (GetGroupIndexFromOffset(ViewportRect.Top));
        }

        /// <summary>
        /// Update the index of the floating group from the new viewport.
        /// </summary>
        /// <param name="viewportRect"></param>
        protected override void OnViewportChanged(Rect viewportRect)
        {
            UpdateFloatingGroupIndex();
        }

        /// <summary>
        /// Compute the offset of the floating group header.
        /// </summary>
        /// <remarks>
        /// When the floating group is at the end of the actual group, we want to "push it up", and make it disappear
        /// with the last element of the current group.
        /// </remarks>
        /// <returns></returns>
        double GetFloatingGroupHeaderOffset()
        {
            // Requires _floatingGroupIndex to be a valid index into both Items and _layoutInfo.
            IGroupHeaderModel header = Items[_floatingGroupIndex] as IGroupHeaderModel;

            if (header.IsCollapsed)
            {
                // A collapsed group's header does not float; it stays at its own offset.
                return _layoutInfo[_floatingGroupIndex].VerticalOffset;
            }

            // Default value of the "pushing" effect.
            double offsetCorrection = 0.0;

            // Check if this is not the last group in the panel.
            if (Items.Count > _floatingGroupIndex + 1)
            {
                // If true, add an offset correction for the floating group header so that it slowly leaves the viewport top.
                LayoutInfo nextGroupInfo = _layoutInfo[_floatingGroupIndex + 1];

                // The correction is how far the next group's header band overlaps the viewport
                // top. Example: with top 500, next group at 520 and height 40, the correction is
                // 40 - 20 = 20 and the header sits at 480. Once the next group is at least its
                // height below the top, the correction is 0.
                offsetCorrection = Math.Max(0.0, nextGroupInfo.Height - (nextGroupInfo.VerticalOffset - ViewportRect.Top));
            }

            return ViewportRect.Top - offsetCorrection;
        }

        /// <summary>
        /// Returns the relative rectangle of a child item.
        /// </summary>
        /// <param name="container"></param>
        /// <param name="itemIndex"></param>
        /// <returns></returns>
        protected override Rect OnGetInternalItemRect(UIElement container, int itemIndex)
        {
            // Only the floating header is moved; every other header sits at its stored offset.
            double headerOffset = itemIndex == _floatingGroupIndex ? GetFloatingGroupHeaderOffset() : _layoutInfo[itemIndex].VerticalOffset;
            return new Rect(0, headerOffset, ActualWidth, _layoutInfo[itemIndex].Height);
        }

        /// <summary>
        /// Calculation of the index range for items whose necessity for instantiation is restricted by the current viewport.
        /// </summary>
        /// <remarks>
        /// We expect each descendant of this class to define a more specialized version of this method adapted to it's needs.
        /// </remarks>
        /// <param name="panelRect">Rectangle that contains the "intended" size occupied by this panel.</param>
        /// <param name="viewportRect">Rectangle that contains the actual visual area of intersection of the panel.</param>
        /// <param name="firstVisibleItemIndex">Return value; Lower index of the range of items that should be created.</param>
        /// <param name="lastVisibleItemIndex">Return value; Upper index of the range of items that should be created.</param>
        /// <param name="itemsToSkip">Return value; List of items that should not be taken into account when updating the
        /// child items.</param>
        /// <returns>True to denote the range has been calculated, False to use the default range calculation.
        /// If the method returns false, the return value of the other out parameters will be ignored.</returns>
        protected override bool CalculateVisibleItemsRange(Rect panelRect, Rect viewportRect, out int firstVisibleItemIndex, out int lastVisibleItemIndex, out IList<int> itemsToSkip)
        {
            itemsToSkip = null;

            // No items to add
            if (viewportRect.IsEmpty)
            {
                // The -1 values are ignored because false is returned.
                firstVisibleItemIndex = -1;
                lastVisibleItemIndex = -1;

                return false;
            }

            // Get the range of indices to use, which are dependent on the current viewport.
            // The offset was computed using MeasureOverride,
            // and represents the ractangle in which we *want* to be.
            firstVisibleItemIndex = GetGroupIndexFromOffset(viewportRect.Top);
            // The bottom edge maps to the group that contains it, so a partly visible last group
            // is still realized.
            lastVisibleItemIndex = GetGroupIndexFromOffset(viewportRect.Bottom);

            return true;
        }

        /// <summary>
        /// Retrieve a group index (and thus its header) from a (vertical) offset.
        /// Uses a dichotomy research.
        /// </summary>
        /// <param name="offset">Offset in the panel.</param>
        /// <returns>Header index in the panel.</returns>
        int GetGroupIndexFromOffset(double offset)
        {
            int lowerIndex = 0;
            int upperIndex = _layoutInfo.Count - 1;

            // This guard must stay before any indexing. upperIndex is -1 at this point when the
            // table is empty.
            if (_layoutInfo.Count == 0)
            {
                return 0;
            }

            // Offsets above the first group clamp to it.
            if (offset <= _layoutInfo[lowerIndex].VerticalOffset)
            {
                return lowerIndex;
            }

            // Offsets at or past the last group's start clamp to it. This also guarantees
            // middleIndex + 1 stays in range below.
            if (_layoutInfo[upperIndex].VerticalOffset <= offset)
            {
                return upperIndex;
            }

            // The counter only bounds the number of iterations; the search narrows through
            // lowerIndex and upperIndex.
            for (int i = _layoutInfo.Count; i >= 0; i--)
            {
                // Calculate the middle index.
                int middleIndex = ((lowerIndex + upperIndex) / 2);

                // If the key is smalle than the middle key, then the lower index becomes the middle index.
                if (offset < _layoutInfo[middleIndex].VerticalOffset)
                {
                    upperIndex = middleIndex;
                }
                // If the key is greater than or equal to the middle key, then the upper index becomes 
                //  the middle index.
                else if (offset > _layoutInfo[middleIndex].VerticalOffset && offset >= _layoutInfo[middleIndex + 1].VerticalOffset)
                {
                    lowerIndex = middleIndex;
                }
                // The key is actually the middle key!
                else
                {
                    // The offset lies between the start of this group and the next. Example: with
                    // offsets 0, 100, 200, 300, an offset of 150 gives middle 1 and returns 1.
                    return middleIndex;
                }
            }

            // We did not find the key!
            return 0;
        }

        #endregion
    }
}
