using System;
using System.Linq;
using Braveren.TaltaNia;
using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.DVDEditorComponents
{
    /// <summary>
    /// Implements the horizonatal Windows (wheel) scrolling across menu items. Works on the actual
    /// dimensions of the child elements of the content panel.
    /// </summary>
    internal class MenuListHorizontalSoftScrollInfo : AppFramework.WPF.SoftScrollInfo
    {
        /// <summary>
        /// Constrain measureOverride to return panel with only complete elements. This prevents
        /// scrollGranula drifting from integer multiple of child width. (Measure is guarenteed to
        /// be valid before SetHorizontalOffset)
        /// </summary>
        /// <param name="constraint">Constraint size</param>
        /// <returns>Measured size</returns>
        protected override System.Windows.Size MeasureOverride(System.Windows.Size constraint)
        {
            Size result = base.MeasureOverride(constraint);

            double PanelWidth;
            double ChildWidth;
            if (this.GetPanelInfo(out PanelWidth, out ChildWidth))
            {
                // Trims the width to whole children. Example: 530 wide with 100-wide children
                // gives 500, so scroll steps stay aligned to items.
                result.Width = (Math.Floor(result.Width / ChildWidth)) * ChildWidth;
            }

            return result;
        }

        /// <summary>
        /// Uses the first child's width as the width of every child. It fails when there are no
        /// children or before layout, while widths are still 0.
        /// </summary>
        private bool GetPanelInfo(out double PanelWidth, out double ChildWidth)
        {
            Panel panel = ContentElement as Panel;
            if (panel != null && panel.Children.Count > 0 && panel.Children[0] is FrameworkElement)
            {
                double firstWidth = (panel.Children[0] as FrameworkElement).ActualWidth;
                if (firstWidth != 0 && panel.ActualWidth != 0)
                {
                    PanelWidth = panel.ActualWidth;
                    ChildWidth = firstWidth;
                    return true;
                }
            }
            PanelWidth = 0;
            ChildWidth = 0;
            return false;
        }

        /// <summary>
        /// Given a horizontal offset ensure it represents an integer number of children.
        /// </summary>
        /// <param name="offset">Offset to constrain</param>
        public override void SetHorizontalOffset(double offset)
        {
            double PanelWidth;
            double ChildWidth;
            // Before layout has run the request is dropped entirely.
            if (this.GetPanelInfo(out PanelWidth, out ChildWidth))
            {
                // Snaps to the nearest child boundary. Example: child 100, offset 260 gives 300.
                double newOffset = Math.Round(offset / ChildWidth) * ChildWidth;
                double MaxOffset = PanelWidth - this.ActualWidth;
                // Within half a child of the end, it jumps straight to the end so the last item is
                // fully shown even when the panel width is not a whole multiple.
                if (offset > MaxOffset - ChildWidth / 2)
                {
                    base.SetHorizontalOffset(MaxOffset);
                    return;
                }
                base.SetHorizontalOffset(Math.Min(newOffset, MaxOffset));
            }
        }

        /// <summary>
        /// Handles non animated scrolling left
        /// </summary>
        public override void LineLeft()
        {
            double PanelWidth;
            double ChildWidth;
            if (this.GetPanelInfo(out PanelWidth, out ChildWidth))
            {
                // Steps by exactly one child; SetHorizontalOffset then snaps and clamps the
                // result.
                double newOffset = this.HorizontalOffset - ChildWidth;
                this.SetHorizontalOffset(newOffset);
            }
        }

        /// <summary>
        /// Handles non animated scrolling right
        /// </summary>
        public override void LineRight()
        {
            double PanelWidth;
            double ChildWidth;
            if (this.GetPanelInfo(out PanelWidth, out ChildWidth))
            {
                double newOffset = this.HorizontalOffset + ChildWidth;
                this.SetHorizontalOffset(newOffset);
            }
        }
    }
}
