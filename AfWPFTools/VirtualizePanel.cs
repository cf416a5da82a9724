/*
 * A panel that lays out fixed-size children (ChildWidth by ChildHeight) in wrapping rows, at least
 * MinSpace apart. Leftover width is spread between the columns so each full row spans the panel.
 * Measure sizes the extent from the owning ItemsControl's item count, and Arrange places each
 * child by its index. On first Loaded it finds the nearest ScrollViewer ancestor and listens to
 * ScrollChanged. Each scroll recomputes every child's rectangle and collapses those outside the
 * viewport. Children are never removed; only their visibility changes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Braveren.AppFramework.WPF
{
    public class VirtualizePanel : Panel
    {
        /// <summary>
        /// Set on the first Loaded; RefreshVisualCore does nothing before then.
        /// </summary>
        private bool _isLoaded;
        private Rect _viewportRect;
        private Rect _panelRect;
        /// <summary>
        /// Nearest ScrollViewer ancestor found at load; it stays null if there is none, and then no
        /// culling happens.
        /// </summary>
        private ScrollViewer _scroll;
        private List<bool> _containerToItemMap = new List<bool>();

        public VirtualizePanel()
        {
            this.Loaded += OnLoaded;
        }

        #region DependencyProperty
        /// <summary>
        /// Registered as attached, but the change callback only acts when the target is a
        /// VirtualizePanel itself.
        /// </summary>
        public static readonly DependencyProperty ChildWidthProperty = DependencyProperty.RegisterAttached(
            "ChildWidth", typeof(double), typeof(VirtualizePanel), new PropertyMetadata(
                100.0d, new PropertyChangedCallback(OnPropertyChanged)));

        public static readonly DependencyProperty ChildHeightProperty = DependencyProperty.RegisterAttached(
            "ChildHeight", typeof(double), typeof(VirtualizePanel), new PropertyMetadata(
                100.0d, new PropertyChangedCallback(OnPropertyChanged)));

        public static readonly DependencyProperty MinSpaceProperty = DependencyProperty.RegisterAttached(
            "MinSpace", typeof(double), typeof(VirtualizePanel), new PropertyMetadata(
                0.0d, new PropertyChangedCallback(OnPropertyChanged)));

        public double ChildWidth
        {
            get { return (double)GetValue(ChildWidthProperty); }
            set { SetValue(ChildWidthProperty, value); }
        }

        public double ChildHeight
        {
            get { return (double)GetValue(ChildHeightProperty); }
            set { SetValue(ChildHeightProperty, value); }
        }
        public double MinSpace
        {
            get { return (double)GetValue(MinSpaceProperty); }
            set { SetValue(MinSpaceProperty, value); }
        }

        /// <summary>
        /// Invalidating both measure and arrange makes any size or spacing change re-lay out every
        /// child.
        /// </summary>
        public static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            VirtualizePanel panel = d as VirtualizePanel;

            if (panel == null)
            {
                return;
            }

            panel.InvalidateMeasure();
            panel.InvalidateArrange();
        }
        #endregion

        #region Help fuctions
        /// <summary>
        /// Width is perRow*(W+S)-S and height is rows*(H+S)-S. Example: available width 350, W = H
        /// = 100, S = 10 gives 3 per row, width 320. Seven items make ceil(7/3) = 3 rows, height
        /// 320. With no items the height is 0, and any negative result is clamped to 0.
        /// </summary>
        private Size CalculateExtent(Size availableSize, int itemCount)
        {
            int childrenPerRow = CalculateChildrenPerRow(availableSize.Width);
            double width = 0;
            double height = 0;

            if (itemCount == 0)
            {
                width = childrenPerRow * (ChildWidth + MinSpace) - MinSpace;
                height = 0;
            }
            else
            {

                width = childrenPerRow * (ChildWidth + MinSpace) - MinSpace;
                height = (ChildHeight + MinSpace) * Math.Ceiling((double)(itemCount) / childrenPerRow) - MinSpace;

            }
            if (width < 0)
            {
                width = 0;
            }
            if (height < 0)
            {
                height = 0;
            }
            return new Size(width, height);
        }

        /// <summary>
        /// Infinite width, as inside a horizontal scroller, puts every item in one row, falling
        /// back to the child count; this can be 0. A finite width gives floor((width+S)/(W+S))
        /// columns, never fewer than 1.
        /// </summary>
        private int CalculateChildrenPerRow(double availableWidth)
        {
            int childrenPerRow;
            if (Double.IsPositiveInfinity(availableWidth))
            {
                childrenPerRow = GetItemCount();
                if (childrenPerRow == 0)
                {
                    childrenPerRow = base.Children.Count;
                }
            }
            else
            {
                childrenPerRow = Math.Max(1, (int)Math.Floor((availableWidth + MinSpace) / (ChildWidth + MinSpace)));
            }
            return childrenPerRow;
        }

        /// <summary>
        /// Counts items rather than generated children when the panel hosts an ItemsControl;
        /// otherwise it counts its own children.
        /// </summary>
        private int GetItemCount()
        {
            ItemsControl owner = ItemsControl.GetItemsOwner(this);
            if (owner == null)
            {
                return base.Children.Count;
            }
            if (owner.Items == null)
            {
                return 0;
            }
            return owner.Items.Count;
        }

        /// <summary>
        /// Row and column come from the child's index; columns are offset by the extra horizontal
        /// gap. Continuing the 350-wide example, column 2 starts at 2*(110+15) = 250 and ends at
        /// 350.
        /// </summary>
        private void ArrangeChild(int itemIndex, UIElement child, Size finalSize)
        {
            int childrenPerRow = CalculateChildrenPerRow(finalSize.Width);
            int row = itemIndex / childrenPerRow;
            int col = itemIndex % childrenPerRow;

            double horispace = GetHoriSpace(finalSize.Width);
            child.Arrange(new Rect(col * (ChildWidth + MinSpace + horispace), row * (ChildHeight + MinSpace), ChildWidth, ChildHeight));
        }

        /// <summary>
        /// Spreads the width left after the minimum layout across the gaps between columns.
        /// Example: (350 - 3*110 + 10)/2 = 15. A single column, or infinite width, adds no gap.
        /// </summary>
        private double GetHoriSpace(double width)
        {
            if(Double.IsPositiveInfinity(width))
            {
                return 0;
            }
            int childrenPerRow = CalculateChildrenPerRow(width);
            if (childrenPerRow == 0 || childrenPerRow == 1)
                return 0;
            else
            {
                return (width - childrenPerRow * (ChildWidth + MinSpace) + MinSpace) / (childrenPerRow - 1);
            }
        }

        /// <summary>
        /// Install scroll event to update UI
        /// </summary>
        private void InstallScrollHandlers()
        {
            // Walks up the visual tree and stops at the first ScrollViewer; later ancestors are
            // ignored.
            DependencyObject current = this;

            while (current != null)
            {
                current = VisualTreeHelper.GetParent(current);
                if (current != null)
                {
                    ScrollViewer scrollViewer = current as ScrollViewer;
                    if (scrollViewer != null)
                    {
                        InstallScrollHandler(scrollViewer);
                        _scroll = scrollViewer;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Takes the current viewport at once if the ScrollViewer already has a size; otherwise it
        /// waits for the first ScrollChanged.
        /// </summary>
        private void InstallScrollHandler(ScrollViewer scrollViewer)
        {
            scrollViewer.ScrollChanged += ScrollViewer_ViewChanged;
            _panelRect = new Rect(new Point(), RenderSize);

            if (scrollViewer.ViewportWidth > 0 && scrollViewer.ViewportHeight > 0)
            {
                SetViewport(new Rect(scrollViewer.HorizontalOffset, scrollViewer.VerticalOffset, scrollViewer.ViewportWidth, scrollViewer.ViewportHeight));
            }
        }

        private void SetViewport(Rect viewportRect)
        {
            _viewportRect = viewportRect;

            RefreshVisualCore();
        }

        /// <summary>
        /// Child rectangles are in panel coordinates while the viewport uses the ScrollViewer
        /// offsets, so the two line up only when the panel starts at the scroll content's origin.
        /// Children whose rectangle meets the viewport are made Visible and the rest Collapsed.
        /// </summary>
        private void RefreshVisualCore()
        {
            if (!_isLoaded)
            {
                return;
            }

            _panelRect = new Rect(new Point(), RenderSize);

            var children = this.Children;
            Rect childRect;
            int i, j;
            int childrenPerRow = CalculateChildrenPerRow(_panelRect.Width);
            double horispace;
            foreach (var child in children)
            {
                var element = child as UIElement;
                if (element != null)
                {
                    // Uses the position in Children, so it matches ArrangeChild's indexing for the
                    // same child.
                    int index = children.IndexOf(element);
                    i = index / childrenPerRow;
                    j = index % childrenPerRow;
                    horispace = GetHoriSpace(_panelRect.Width);
                    childRect = new Rect(j * (ChildWidth + MinSpace + horispace), i * (ChildHeight + MinSpace), ChildWidth, ChildHeight);
                    element.Visibility = IsIntersect(childRect, _viewportRect) ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Rect.Intersect returns Rect.Empty only when there is no overlap; rectangles that merely
        /// touch give a zero-size result and count as visible.
        /// </summary>
        private bool IsIntersect(Rect first, Rect second)
        {
            return Rect.Intersect(first, second) != Rect.Empty;
        }

        /// <summary>
        /// Raised for offset, extent and viewport-size changes alike, so the visibility pass reruns
        /// on each of them.
        /// </summary>
        private void ScrollViewer_ViewChanged(object sender, ScrollChangedEventArgs e)
        {
            var scrollViewer = sender as ScrollViewer;
            _panelRect = new Rect(new Point(), RenderSize);
            SetViewport(new Rect(scrollViewer.HorizontalOffset, scrollViewer.VerticalOffset, scrollViewer.ViewportWidth, scrollViewer.ViewportHeight));
        }
        #endregion

        /// <summary>
        /// Every child is measured at the fixed cell size whatever its content wants.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (UIElement item in base.Children)
            {
                item.Measure(new Size(ChildWidth, ChildHeight));
            }

            return CalculateExtent(availableSize, GetItemCount());
        }

        /// <summary>
        /// Takes all the space offered; the extent reported by measure drives scrolling.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            var children = base.Children;

            for (int i = 0; i < base.Children.Count; i++)
            {
                var element = children[i];
                ArrangeChild(i, element, finalSize);
            }

            return finalSize;
        }

        /// <summary>
        /// Loaded can fire again when the panel re-enters the tree. Later calls only refresh
        /// visibility from the stored ScrollViewer and do not subscribe again.
        /// </summary>
        protected virtual void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (_isLoaded)
            {
                if (_scroll == null)
                {
                    return;
                }
                _panelRect = new Rect(new Point(), RenderSize);
                SetViewport(new Rect(_scroll.HorizontalOffset, _scroll.VerticalOffset, _scroll.ViewportWidth, _scroll.ViewportHeight));

            }
            else
            {
                _isLoaded = true;
                InstallScrollHandlers();
            }
        }

        /// <summary>
        /// Lets callers rerun the visibility pass with the current scroll offsets; it does nothing
        /// until a ScrollViewer has been found.
        /// </summary>
        public void ResetViewport()
        {
            if(_scroll == null ) 
            {
                return;
            }
            _panelRect = new Rect(new Point(), RenderSize);
            SetViewport(new Rect(_scroll.HorizontalOffset, _scroll.VerticalOffset, _scroll.ViewportWidth, _scroll.ViewportHeight));
        }
    }
}
