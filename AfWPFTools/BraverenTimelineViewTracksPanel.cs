/*
 * Lays out a vertical list of timeline tracks, creating containers only for the items that fit in
 * the viewport. It scrolls vertically in whole items and horizontally in pixels. MeasureOverride
 * generates and measures containers from the item given by the vertical offset until their heights
 * overflow the available height, records the index it reached and updates the shared ScrollData.
 * It then queues an idle-time pass that discards containers far outside that range.
 * ArrangeOverride stacks every realized container so the first visible one starts at the top,
 * while horizontal scrolling is pushed into the ScrollViewer inside each realized track. UIScale
 * and EndTime are bound on Loaded to the enclosing BraverenTimelineView and together set the
 * horizontal extent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using Braveren.AppFramework.WPF;

namespace Braveren.AppFramework.WPF
{
    public class BraverenTimelineViewTracksPanel : VirtualizingPanel, IScrollInfo
    {
        /// <summary>
        /// Pixels per second of timeline; the horizontal extent is UIScale times EndTime in
        /// seconds. A change remeasures this panel and also, at idle time, the track panels inside
        /// its children.
        /// </summary>
        public static readonly DependencyProperty UIScaleProperty =
            DependencyProperty.Register("UIScale", typeof(double), typeof(BraverenTimelineViewTracksPanel),
                new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsMeasure, OnUIScaleChanged));

        /// <summary>
        /// Length of the timeline; with the default of one hour and a UIScale of 2.0 the horizontal
        /// extent is 3600 * 2.0 = 7200 pixels.
        /// </summary>
        public static readonly DependencyProperty EndTimeProperty =
            DependencyProperty.Register("EndTime", typeof(TimeSpan), typeof(BraverenTimelineViewTracksPanel),
                new FrameworkPropertyMetadata(new TimeSpan(1, 0, 0), FrameworkPropertyMetadataOptions.AffectsMeasure));

        public double UIScale
        {
            set { SetValue(UIScaleProperty, value); }
            get { return (double)GetValue(UIScaleProperty); }
        }

        public TimeSpan EndTime
        {
            set { SetValue(EndTimeProperty, value); }
            get { return (TimeSpan)GetValue(EndTimeProperty); }
        }


        // --- virtualization support -------------

        int _VisibleIndexEnd;
        /// <summary>
        /// Set while a CleanUpUnsusedItems call is queued, so repeated measures queue only one
        /// cleanup.
        /// </summary>
        bool _CleanupScheduled;
        /// <summary>
        /// Set while an OnUIScaleChangedDelayed call is queued, so a burst of UIScale changes
        /// invalidates the child track panels only once.
        /// </summary>
        bool _InvalidMeasureChildScheduled;
        /// <summary>
        /// Viewport, extent and offset reported through IScrollInfo; vertical values count items
        /// and horizontal values are pixels.
        /// </summary>
        ScrollData _ScrollData = new ScrollData();

        /// <summary>
        /// The vertical offset is an item index, not a pixel distance, so truncating it gives the
        /// first item to realize.
        /// </summary>
        public int VisibleIndexStart { get { return (int)_ScrollData.Offset.Y; } }
        /// <summary>
        /// Index at which the last measure stopped: the item whose height overflowed the viewport,
        /// or the item count when all remaining items fitted.
        /// </summary>
        public int VisibleIndexEnd { get { return _VisibleIndexEnd; } }


        // -- construction & static members

        public BraverenTimelineViewTracksPanel()
        {
            // Bindings to the timeline are made on Loaded because the enclosing
            // BraverenTimelineView can only be found once the panel is in the visual tree.
            this.Loaded += OnLoaded;
        }

        /// <summary>
        /// Tells the owning ScrollViewer to re-read the scroll values; without an owner there is
        /// nothing to notify.
        /// </summary>
        void OnScrollDataChanged()
        {
            if (ScrollOwner != null)
            {
                ScrollOwner.InvalidateScrollInfo();
            }
        }

        static void OnUIScaleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ((BraverenTimelineViewTracksPanel)sender).OnUIScaleChanged(e);
        }

        /// <summary>
        /// A typed delegate is needed to pass the method group to Dispatcher.BeginInvoke.
        /// </summary>
        delegate void OnUIScaleChangedDelayedEventHandler();

        void OnUIScaleChanged(DependencyPropertyChangedEventArgs e)
        {
            if (!_InvalidMeasureChildScheduled)
            {
                _InvalidMeasureChildScheduled = true;
                // Deferred to ApplicationIdle so the child invalidation runs after pending layout
                // and input work.
                Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (OnUIScaleChangedDelayedEventHandler)OnUIScaleChangedDelayed);
            }
        }

        void OnUIScaleChangedDelayed()
        {
            _InvalidMeasureChildScheduled = false;
            // Only containers realized at this moment are visited; containers created later are
            // measured by MeasureOverride in the normal way.
            foreach (UIElement item in InternalChildren)
            {
                BraverenTimelineViewTrackPanel child = VisualTree.FindAssignableChild<BraverenTimelineViewTrackPanel>(item);
                if (child != null)
                {
                    child.InvalidateMeasure();
                }
            }
        }

        // -- layout -------------
        protected override Size MeasureOverride(Size constraint)
        {
            // Get items count
            ItemsControl itemsOwner = ItemsControl.GetItemsOwner(this);
            // With no owner or no items nothing is generated and the scroll data keeps its
            // previous values.
            if (itemsOwner == null || !itemsOwner.HasItems)
            {
                return new Size(0, 0);
            }
            int itemsCount = itemsOwner.Items.Count;

            // get constraint of items
            UIElementCollection children = InternalChildren;
            IItemContainerGenerator generator = ItemContainerGenerator;
            // Children get the full width but unlimited height, so each reports its natural
            // height.
            Size childConstraint = new Size(constraint.Width, double.PositiveInfinity);

            // generate & measure the visible ones
            int visibleIndexStart = VisibleIndexStart;
            int visibleIndex = VisibleIndexStart;
            int childIndex;

            // for tacking generated width
            double totalWidth = this.UIScale * this.EndTime.TotalSeconds;
            double accumulatedHeight = 0;

            // the same as .nets method, but without the databinding and styling overhead
            // Updated to MESH -> 15.4 version for ( UIScale and Current Scroller Time )
            GeneratorPosition genStartPosition = generator.GeneratorPositionFromIndex(visibleIndexStart);
            // When the start item already has a container, Offset is 0 and Index is that
            // container's child index; otherwise the new container belongs just after the realized
            // container at Index.
            childIndex = genStartPosition.Offset == 0 ? genStartPosition.Index : genStartPosition.Index + 1;
            // allowStartAtRealizedItem is true, so an existing container at the start index is
            // returned rather than a new one being made.
            using (generator.StartAt(genStartPosition, GeneratorDirection.Forward, true))
            {
                for (; visibleIndex < itemsCount; visibleIndex++)
                {
                    bool newlyRealized;

                    // Get or create the child
                    UIElement child = generator.GenerateNext(out newlyRealized) as UIElement;

                    // Only new containers are inserted and prepared; reused ones already sit at
                    // childIndex in InternalChildren.
                    if (newlyRealized)
                    {
                        // Figure out if we need to insert the child at the end or somewhere in the middle
                        if (childIndex >= children.Count)
                        {
                            AddInternalChild(child);
                        }
                        else
                        {
                            InsertInternalChild(childIndex, child);
                        }
                        generator.PrepareItemContainer(child);
                    }

                    // Measure the child
                    child.Measure(childConstraint);
                    
                    Size desiredSize = child.DesiredSize;
                    // E.g. with a height of 100 and tracks 30 high starting at item 0, items 0 to
                    // 3 are measured, the sum reaches 120 at item 3 and the loop stops there,
                    // leaving that partly visible track realized.
                    accumulatedHeight += desiredSize.Height;

                    // Check if we're finished
                    if (accumulatedHeight > constraint.Height)
                        break;

                    childIndex++;
                }
            }

            // Continuing that example, _VisibleIndexEnd is 3 and the vertical viewport is 3 - 0 +
            // 1 = 4 items.
            _VisibleIndexEnd = visibleIndex;
            Vector scrollOffset = _ScrollData.Offset;
            // Viewport and extent are in items vertically and pixels horizontally; the current
            // offset is passed back unchanged.
            UpdateScrollData(new Size(constraint.Width, (_VisibleIndexEnd - visibleIndexStart + 1)), new Size(totalWidth, itemsCount), scrollOffset);

            if (!_CleanupScheduled)
            {
                _CleanupScheduled = true;
                // Removal of far-away containers waits until idle so it does not run inside the
                // measure pass.
                Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (CleanUpUnsedItemsDelegate)CleanUpUnsusedItems);
            }

            // The reported height is the sum of the measured children, which can exceed the
            // constraint by part of the last track.
            return new Size(constraint.Width, accumulatedHeight);
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            int visibleIndexStart = VisibleIndexStart;
            UIElementCollection children = InternalChildren;
            int count = children.Count;
            IItemContainerGenerator generator = ItemContainerGenerator;

            Rect rect = new Rect(arrangeSize);
            // Refreshes the viewport with the final width while keeping the extent and offset
            // computed during measure.
            UpdateScrollData(new Size(arrangeSize.Width, (_VisibleIndexEnd - visibleIndexStart + 1)), _ScrollData.Extent, _ScrollData.Offset);

            // Adjust the Y position of the first visible child to account for when part of the item is clipped above
            // This makes the scrolling appear smooth
            GeneratorPosition startPos = generator.GeneratorPositionFromIndex(visibleIndexStart);
            // Realized containers before the start item, such as the spare one kept by cleanup,
            // are shifted above the top edge so the start item lands at y = 0.
            for (int i = 0; i < startPos.Index; i++)
            {
                rect.Y -= children[i].DesiredSize.Height;
            }

            // Every realized child is stacked in child order at the full arranged width and its
            // measured height.
            for (int index = 0; index < count; index++)
            {
                UIElement child = children[index];
                Size childDesiredSize = child.DesiredSize;
                rect.Width = arrangeSize.Width;
                rect.Height = childDesiredSize.Height;
                child.Arrange(rect);
                rect.Y += childDesiredSize.Height;
            }
            return arrangeSize;
        }

        delegate void CleanUpUnsedItemsDelegate();

        /// <summary>
        /// Example with start 10 and end 15: containers for items 0 to 8 and from 17 onward are
        /// removed, while 9 to 16 are kept.
        /// </summary>
        void CleanUpUnsusedItems()
        {
            ItemsControl itemsOwner = ItemsControl.GetItemsOwner(this);
            int itemsCount = (itemsOwner == null) ? 0 : itemsOwner.Items.Count;
            UIElementCollection children = InternalChildren;
            IItemContainerGenerator generator = ItemContainerGenerator;

            int startIndex = VisibleIndexStart;
            int endIndex = VisibleIndexEnd;
            // Keeps one spare container above the visible start; removal runs down from start - 2
            // and skips items with no container.
            int lastClearIndex = startIndex - 1 - 1; // one items will sit above the clipped top one and one items will sit below the clipped bottom one
            int enumerator;
            for (enumerator = lastClearIndex; enumerator >= 0; enumerator--)
            {
                GeneratorPosition position = generator.GeneratorPositionFromIndex(enumerator);
                // An Offset other than 0 means the item has no container, so there is nothing to
                // remove.
                if (position.Offset != 0)
                {
                    continue;
                }
                generator.Remove(position, 1);
                // The generator and InternalChildren are kept in step by releasing the container
                // from the generator and removing it from the panel at the same child index.
                RemoveInternalChildRange(position.Index, 1);
            }
            // Keeps one spare container below the visible end; removal runs up from end + 2 and
            // skips gaps.
            lastClearIndex = endIndex + 1 + 1; // one items will sit above the clipped top one and one items will sit below the clipped bottom one
            for (enumerator = lastClearIndex; enumerator < itemsCount; enumerator++)
            {
                GeneratorPosition position = generator.GeneratorPositionFromIndex(enumerator);
                if (position.Offset != 0)
                {
                    continue;
                }
                generator.Remove(position, 1);
                RemoveInternalChildRange(position.Index, 1);
            }
            // Cleared only after the removals, which lets the next measure queue a new cleanup.
            _CleanupScheduled = false;
        }

        /// <summary>
        /// Stores and announces new scroll values only when at least one of viewport, extent or
        /// offset differs according to DoubleUtil.AreClose; otherwise the ScrollOwner is not asked
        /// to refresh.
        /// </summary>
        void UpdateScrollData(Size viewport, Size extent, Vector offset)
        {
            bool invalidateScrollInfo = true;
            if (invalidateScrollInfo &
                DoubleUtil.AreClose(viewport, _ScrollData.Viewport) &
                DoubleUtil.AreClose(extent, _ScrollData.Extent) &
                DoubleUtil.AreClose(offset, _ScrollData.Offset)
               )
                return;
            _ScrollData.Viewport = viewport;
            _ScrollData.Extent = extent;
            _ScrollData.Offset = offset;
            OnScrollDataChanged();
        }

        /// <summary>
        /// Binds UIScale and EndTime one way to the nearest BraverenTimelineView ancestor; when
        /// there is none the defaults of 1.0 and one hour remain.
        /// </summary>
        void OnLoaded(object sender, RoutedEventArgs e)
        {
            BraverenTimelineView timeline = VisualTree.FindAssignableParent<BraverenTimelineView>(this);
            if (timeline != null)
            {
                Binding uiScale = new Binding("UIScale");
                uiScale.Source = timeline;
                uiScale.Mode = BindingMode.OneWay;
                SetBinding(UIScaleProperty, uiScale);

                // timeline computes it endtime
                Binding endTime = new Binding("EndTime");
                endTime.Source = timeline;
                endTime.Mode = BindingMode.OneWay;
                SetBinding(EndTimeProperty, endTime);
            }
        }


        // ---------------


        #region Implement IScrollInfo

        public ScrollViewer ScrollOwner
        {
            get { return _ScrollData.ScrollOwner; }
            set
            {
                // Changing owner resets the stored layout values through ClearLayout and
                // remeasures so the new owner receives fresh values.
                if (value != _ScrollData.ScrollOwner)
                {
                    _ScrollData.ClearLayout();
                    _ScrollData.ScrollOwner = value;
                    this.InvalidateMeasure();
                }
            }
        }

        public double ViewportHeight
        {
            get
            {
                if (_ScrollData == null)
                {
                    return 0;
                }
                return _ScrollData.Viewport.Height;
            }
        }

        public double ViewportWidth
        {
            get
            {
                if (_ScrollData == null)
                {
                    return 0;
                }
                return _ScrollData.Viewport.Width;
            }
        }

        /// <summary>
        /// Determines whether scrolling is enabled on each axis.
        /// </summary>
        [System.ComponentModel.DefaultValue(false)]
        public bool CanHorizontallyScroll
        {
            get
            {
                if (_ScrollData == null)
                {
                    return false;
                }
                return _ScrollData.AllowHorizontal;
            }
            set
            {
                if (_ScrollData.AllowHorizontal != value)
                {
                    _ScrollData.AllowHorizontal = value;
                    this.InvalidateMeasure();
                }
            }
        }

        [System.ComponentModel.DefaultValue(false)]
        public bool CanVerticallyScroll
        {
            get
            {
                if (_ScrollData == null)
                {
                    return false;
                }
                return _ScrollData.AllowVertical;
            }
            set
            {
                if (_ScrollData.AllowVertical != value)
                {
                    _ScrollData.AllowVertical = value;
                    this.InvalidateMeasure();
                }
            }
        }

        public double ExtentHeight
        {
            get
            {
                if (_ScrollData == null)
                {
                    return 0;
                }
                return _ScrollData.Extent.Height;
            }
        }

        public double ExtentWidth
        {
            get
            {
                if (_ScrollData == null)
                {
                    return 0;
                }
                return _ScrollData.Extent.Width;
            }
        }

        public double HorizontalOffset
        {
            get
            {
                if (_ScrollData == null)
                {
                    return 0;
                }
                return _ScrollData.Offset.X;
            }
        }

        public double VerticalOffset
        {
            get
            {
                if (_ScrollData == null)
                {
                    return 0;
                }
                return _ScrollData.Offset.Y;
            }
        }

        /// <summary>
        /// Clamped to the range 0 to extent width minus viewport width, with 0 winning when the
        /// extent is narrower; e.g. an extent of 7200 and a viewport of 800 allow at most 6400.
        /// </summary>
        public void SetHorizontalOffset(double offset)
        {
            offset = Math.Max(0, Math.Min(offset, _ScrollData.Extent.Width - _ScrollData.Viewport.Width));
            if (!DoubleUtil.AreClose(offset, _ScrollData.Offset.X))
            {
                _ScrollData.Offset.X = offset;
                // This panel arranges children at x = 0, so horizontal scrolling is carried out by
                // each realized track's own ScrollViewer.
                foreach (UIElement item in InternalChildren)
                {
                    ScrollViewer child = VisualTree.FindAssignableChild<ScrollViewer>(item);
                    if (child != null)
                    {
                        child.ScrollToHorizontalOffset(offset);
                    }
                }
                OnScrollDataChanged();
            }
        }

        public void SetVerticalOffset(double offset)
        {
            // Clamped to the range 0 to item count minus visible items; e.g. 50 items with a
            // viewport of 4 allow at most 46.
            offset = Math.Max(0, Math.Min(offset, _ScrollData.Extent.Height - _ScrollData.Viewport.Height));
            if (!DoubleUtil.AreClose(offset, _ScrollData.Offset.Y))
            {
                // Rounded down to a whole item index because VisibleIndexStart and the measure
                // start from an integral item; e.g. 12.7 becomes 12.
                _ScrollData.Offset.Y = Math.Floor(offset);
                // A vertical change realizes a different range of items, so measure must run
                // again.
                InvalidateMeasure();
                OnScrollDataChanged();
            }
        }

        /// <summary>
        /// Returns Rect.Empty and leaves both offsets unchanged.
        /// </summary>
        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            return Rect.Empty;
        }

        /// <summary>
        /// Vertical line steps move one item; the horizontal ones below move 16 pixels.
        /// </summary>
        public void LineUp()                //Vertial
        {
            SetVerticalOffset(VerticalOffset - 1);
        }

        public void LineDown()              //Vertial
        {
            SetVerticalOffset(VerticalOffset + 1);
        }

        public void LineLeft()
        {
            SetHorizontalOffset(HorizontalOffset - 16);
        }

        public void LineRight()
        {
            SetHorizontalOffset(HorizontalOffset + 16);
        }

        /// <summary>
        /// A vertical page is the viewport height, which counts items, so it moves by the number of
        /// visible tracks.
        /// </summary>
        public void PageUp()
        {
            SetVerticalOffset(VerticalOffset - ViewportHeight);
        }

        public void PageDown()
        {
            SetVerticalOffset(VerticalOffset + ViewportHeight);
        }

        public void PageLeft()
        {
            SetHorizontalOffset(HorizontalOffset - ViewportWidth);
        }

        public void PageRight()
        {
            SetHorizontalOffset(HorizontalOffset + ViewportWidth);
        }

        /// <summary>
        /// E.g. with 3 wheel lines and a 4-item viewport the step is 1.2; from offset 10 the result
        /// 8.8 is floored to 8.
        /// </summary>
        public void MouseWheelUp()              //Vertical
        {
            SetVerticalOffset(VerticalOffset - SystemParameters.WheelScrollLines * ViewportHeight / 10);
        }

        /// <summary>
        /// The step is at least 1 because flooring would otherwise swallow small forward steps:
        /// with a 2-item viewport 3 * 2 / 10 = 0.6, and 10.6 would floor back to 10.
        /// </summary>
        public void MouseWheelDown()            // Vertical
        {
            SetVerticalOffset(VerticalOffset + Math.Max(1, SystemParameters.WheelScrollLines * ViewportHeight / 10));
        }

        /// <summary>
        /// Horizontal wheel steps are 16 pixels per wheel line, e.g. 48 pixels with 3 lines.
        /// </summary>
        public void MouseWheelLeft()
        {
            SetHorizontalOffset(HorizontalOffset - SystemParameters.WheelScrollLines * 16);
        }

        public void MouseWheelRight()
        {
            SetHorizontalOffset(HorizontalOffset + SystemParameters.WheelScrollLines * 16);
        }
        #endregion
    }
}
