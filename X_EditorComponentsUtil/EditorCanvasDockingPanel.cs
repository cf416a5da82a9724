/*
 * Lays out EditorCanvasItem children in a single vertical stack across the full width. Measuring
 * runs two passes. The first measures every visible child against the whole available size and
 * splits them into fixed items (ContentHeight above zero) and flexible ones. The second
 * re-measures only the flexible items against a share of whatever height the fixed items leave.
 * Arranging then stacks the visible children top to bottom at their final desired heights, and any
 * scroll change bubbling up from inside the panel invalidates measure so the split is recomputed.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;

namespace Braveren.NGStudio.EditorComponents.Util
{
    public class EditorCanvasDockingPanel : Panel
    {
        public EditorCanvasDockingPanel()
        {
            // ScrollChanged is a bubbling routed event, so this handler catches scrolling from any
            // ScrollViewer inside the children.
            AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(OnScrollChanged));
        }

        protected void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            InvalidateMeasure();
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            double totalFixedHeight = 0;
            double totalNonFixedHeight = 0;
            int nonFixedElements = 0;
            int nonFixedWithZeroHeight = 0;

            Size desiredSize = new Size(0, availableSize.Height);
            // The foreach casts each child, so every child must be an EditorCanvasItem or an
            // InvalidCastException is thrown; children that are not Visible are skipped in every
            // pass and get no space.
            foreach (EditorCanvasItem item in InternalChildren)
            {
                if (item.Visibility != Visibility.Visible)
                    continue;

                Size size = new Size(availableSize.Width, availableSize.Height);
                item.Measure(size);

                if (item.ContentHeight > 0)
                    totalFixedHeight += item.DesiredSize.Height;
                else
                {
                    nonFixedElements++;
                    // An item that asks for all available height counts as the whole panel height
                    // here, which enlarges the total its proportional share is computed against in
                    // the second pass.
                    totalNonFixedHeight += (item.UseAllAvailableHeight ? desiredSize.Height : item.DesiredSize.Height);
                    if (item.DesiredSize.Height == 0)
                        nonFixedWithZeroHeight++;
                }

                if (!Double.IsInfinity(item.DesiredSize.Width))
                    desiredSize.Width = Math.Max(desiredSize.Width, item.DesiredSize.Width);
            }

            // This is held at zero when the fixed items alone exceed the available height.
            double availableHeightForNonFixedElements = Math.Max(0, availableSize.Height - totalFixedHeight);
            foreach (EditorCanvasItem item in InternalChildren)
            {
                if (item.Visibility != Visibility.Visible)
                    continue;

                double forcedHeight = (item.UseAllAvailableHeight ? desiredSize.Height : item.DesiredSize.Height);

                if (item.ContentHeight <= 0)
                {
                    double maxHeightAllowedTouse = availableHeightForNonFixedElements;
                    // Shares are scaled down only when the flexible items together ask for more
                    // than the panel height. Example: height 300 with fixed items taking 100
                    // leaves 200; two all-height items each ask 300 of a 600 total and are capped
                    // at 200 × 0.5 = 100 each. A capped item does not reduce the remaining pool,
                    // so the next item is measured against the same 200.
                    if (totalNonFixedHeight > 0 && desiredSize.Height < totalNonFixedHeight)
                        maxHeightAllowedTouse = availableHeightForNonFixedElements * (forcedHeight / totalNonFixedHeight);

                    if (forcedHeight > maxHeightAllowedTouse)
                        forcedHeight = maxHeightAllowedTouse;
                    else
                        availableHeightForNonFixedElements -= forcedHeight;

                    if (item.UseAllAvailableHeight)
                    {
                        // The vertical margins are subtracted so the item plus its margins fits
                        // the forced height, clamped at zero when the margins are larger.
                        item.Height = Math.Max(0, forcedHeight - (item.Margin.Top + item.Margin.Bottom));
                    }
                    Size size = new Size(availableSize.Width, forcedHeight);
                    item.Measure(size);

                    if (!Double.IsInfinity(item.DesiredSize.Width))
                        desiredSize.Width = Math.Max(desiredSize.Width, item.DesiredSize.Width);
                }
            }

            return desiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double totalFixedHeight = 0;
            int nonFixedElements = 0;
            double totalNonFixedHeight = 0;
            foreach (EditorCanvasItem item in InternalChildren)
            {
                if (item.Visibility != Visibility.Visible)
                    continue;

                if (item.ContentHeight > 0)
                    totalFixedHeight += item.DesiredSize.Height;
                else
                {
                    nonFixedElements++;
                    totalNonFixedHeight += item.DesiredSize.Height;
                }
            }

            double offsetY = 0;
            foreach (EditorCanvasItem item in InternalChildren)
            {
                if (item.Visibility != Visibility.Visible)
                    continue;

                double itemHeight = item.DesiredSize.Height;

                // Heights come straight from DesiredSize and are not rescaled here, so children
                // whose heights add up to more than finalSize extend below it.
                Rect rect = new Rect(new Point(0, offsetY), new Size(finalSize.Width, itemHeight));
                item.Arrange(rect);

                offsetY += itemHeight;
            }

            return finalSize;
        }
    }
}
