/*
 * Lays out tool elements over a thumbnail box. Corner tools sit in top and bottom bands whose
 * heights come from BorderThickness. InnerCenter tools are centered in the inner area, and
 * InnerLeft and InnerRight tools stack in numbered slots down the inner sides. Each child chooses
 * its role through the Placement attached property, and a side tool chooses its slot through
 * SlotPosition. MeasureOverride measures the bands first, then the center tools, whose largest
 * height sets the side slot height, and then the side tools. It stores the band heights in fields
 * that ArrangeOverride reads, so arranging depends on the values from the last measure pass.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Braveren.NGStudio.Api;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Util
{
    /// <summary>
    /// A custom panel for the tool layout in the browser thumbnail view mode.
    /// The panel supports the placement of a main tool in the center of the item and
    /// 4 auxiliary tools on both the corners and both sides along the thumbnail box.
    /// </summary>
    public class BrowserItemThumbnailToolPanel : Panel
    {
        #region Attached Properties

        /// <summary>
        /// Sets the BorderThickness property.  This dependency property
        /// indicates the thickness of the border area around the inner area.
        /// </summary>
        public Thickness BorderThickness
        {
            get { return (Thickness)GetValue(BorderThicknessProperty); }
            set { SetValue(BorderThicknessProperty, value); }
        }

        /// <summary>
        /// Sets the InnerAreaLeftSlotCount property.  This dependency property
        /// indicates how many slots available on the inner left side.
        /// </summary>
        public int InnerAreaLeftSlotCount
        {
            get { return (int)GetValue(InnerAreaLeftSlotCountProperty); }
            set { SetValue(InnerAreaLeftSlotCountProperty, value); }
        }

        /// <summary>
        /// Sets the InnerAreaRightSlotCount property.  This dependency property
        /// indicates how many slots available on the inner right side.
        /// </summary>
        public int InnerAreaRightSlotCount
        {
            get { return (int)GetValue(InnerAreaRightSlotCountProperty); }
            set { SetValue(InnerAreaRightSlotCountProperty, value); }
        }

        /// <summary>
        /// Sets the InnerAreaMargin property.  This dependency property
        /// indicates the margin of the inner area.
        /// </summary>
        public Thickness InnerAreaMargin
        {
            get { return (Thickness)GetValue(InnerAreaMarginProperty); }
            set { SetValue(InnerAreaMarginProperty, value); }
        }

        /// <summary>
        /// AffectsMeasure makes any change rerun MeasureOverride, which recomputes the band heights
        /// that ArrangeOverride later uses. A NaN Top or Bottom makes that band as tall as its
        /// tallest corner tool.
        /// </summary>
        public static readonly DependencyProperty BorderThicknessProperty =
            DependencyProperty.Register(nameof(BorderThickness), typeof(Thickness),
            typeof(BrowserItemThumbnailToolPanel),
                new FrameworkPropertyMetadata(new Thickness(0), FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// Measure and arrange both divide the side height by this count. With 90 units of inner
        /// height and a count of 3, each left slot is 30 units high.
        /// </summary>
        public static readonly DependencyProperty InnerAreaLeftSlotCountProperty =
            DependencyProperty.Register(nameof(InnerAreaLeftSlotCount), typeof(int),
            typeof(BrowserItemThumbnailToolPanel),
                new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty InnerAreaRightSlotCountProperty =
            DependencyProperty.Register(nameof(InnerAreaRightSlotCount), typeof(int),
            typeof(BrowserItemThumbnailToolPanel),
                new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// Only Top and Bottom reduce the side slot height, and Left and Right move side tools in
        /// from the borders. InnerCenter tools are neither moved nor sized by this margin, and it
        /// is not added to the desired size.
        /// </summary>
        public static readonly DependencyProperty InnerAreaMarginProperty =
            DependencyProperty.Register(nameof(InnerAreaMargin), typeof(Thickness),
            typeof(BrowserItemThumbnailToolPanel),
                new FrameworkPropertyMetadata(new Thickness(0), FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// Sets the Placement attached property.  This attached property
        /// indicates the placement of the tool component.
        /// </summary>
        public static void SetPlacement(DependencyObject element, BrowserItemToolPlacement placement)
        {
            element.SetValue(PlacementProperty, placement);
        }

        /// <summary>
        /// Gets the Placement attached property.
        /// </summary>
        public static BrowserItemToolPlacement GetPlacement(DependencyObject element)
        {
            return (BrowserItemToolPlacement)element.GetValue(PlacementProperty);
        }

        internal static void OnPlacementPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// The default is InnerCenter, so a child with no Placement set is measured and arranged as
        /// a centered tool.
        /// </summary>
        [Localizability(LocalizationCategory.NeverLocalize)]
        public static readonly DependencyProperty PlacementProperty =
            DependencyProperty.RegisterAttached("Placement", typeof(BrowserItemToolPlacement),
                typeof(BrowserItemThumbnailToolPanel),
                    new FrameworkPropertyMetadata(BrowserItemToolPlacement.InnerCenter, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// Sets the SlotPosition attached property.  This attached property
        /// indicates the slot position of a side tool.
        /// </summary>
        public static void SetSlotPosition(DependencyObject element, int slotPos)
        {
            element.SetValue(SlotPositionProperty, slotPos);
        }

        /// <summary>
        /// Gets the SlotPosition attached property.
        /// </summary>
        public static int GetSlotPosition(DependencyObject element)
        {
            return (int)element.GetValue(SlotPositionProperty);
        }

        /// <summary>
        /// This is a zero-based slot index, read only by ArrangeOverride for InnerLeft and
        /// InnerRight tools. With 30-unit slots, slot 1 starts 30 units below the inner top.
        /// </summary>
        public static readonly DependencyProperty SlotPositionProperty =
            DependencyProperty.RegisterAttached("SlotPosition", typeof(int), typeof(BrowserItemThumbnailToolPanel),
                new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>
        /// Sets the ToolWidth attached property.  This attached property
        /// determines the width size of the tool presenter.
        /// </summary>
        public static void SetToolWidth(DependencyObject element, GridLength width)
        {
            element.SetValue(ToolWidthProperty, width);
        }

        /// <summary>
        /// Gets the ToolWidth attached property.
        /// </summary>
        public static GridLength GetToolWidth(DependencyObject element)
        {
            return (GridLength)element.GetValue(ToolWidthProperty);
        }

        /// <summary>
        /// Sets the ToolHeight attached property.  This attached property
        /// determines the height size of the tool presenter.
        /// </summary>
        public static void SetToolHeight(DependencyObject element, GridLength height)
        {
            element.SetValue(ToolHeightProperty, height);
        }

        /// <summary>
        /// Gets the ToolHeight attached property.
        /// </summary>
        public static GridLength GetToolHeight(DependencyObject element)
        {
            return (GridLength)element.GetValue(ToolHeightProperty);
        }

        /// <summary>
        /// Read only for InnerCenter tools during measure. Auto offers the whole inner width, a
        /// pixel value offers exactly that value, and a star value offers that multiple of the
        /// inner width, so 0.5* of 200 offers 100.
        /// </summary>
        public static readonly DependencyProperty ToolWidthProperty =
            DependencyProperty.RegisterAttached("ToolWidth", typeof(GridLength), typeof(BrowserItemThumbnailToolPanel),
                new FrameworkPropertyMetadata(GridLength.Auto, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// Read only for InnerCenter tools. It is resolved against the inner height (available
        /// height minus the measured top and bottom bands) the same way ToolWidth is resolved
        /// against the width.
        /// </summary>
        public static readonly DependencyProperty ToolHeightProperty =
            DependencyProperty.RegisterAttached("ToolHeight", typeof(GridLength), typeof(BrowserItemThumbnailToolPanel),
                new FrameworkPropertyMetadata(GridLength.Auto, FrameworkPropertyMetadataOptions.AffectsMeasure));

        #endregion // Attached Properties

        #region Methods

        public BrowserItemThumbnailToolPanel()
        {
        }

        /// <summary>
        /// BrowserItemThumbnailToolPanel computes the Desired size by adding up the measured sizes of the 
        /// child elements.
        /// 
        /// </summary>
        /// <param name="availableSize">Constraints</param>
        /// <returns>Desired size of the panel</returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            _innerAreaWidth = 0;
            _innerAreaHeight = 0;

            // Calculate the measured border thickness of the control considering NaNs.
            // If a border thickness is NaN, measured thickness is zero.
            bool unlimitedTop = Double.IsNaN(BorderThickness.Top);
            bool unlimitedBottom = Double.IsNaN(BorderThickness.Bottom);

            // The band starts at zero here and grows below to the tallest corner tool in that
            // band.
            _measuredBorderThicknessTop = unlimitedTop 
                ? 0 : BorderThickness.Top;
            _measuredBorderThicknessBottom = unlimitedBottom 
                ? 0 : BorderThickness.Bottom;

            // The first pass covers only corner tools, so both band heights are known before the
            // inner area is sized from the height that remains.
            foreach (UIElement child in Children)
            {
                BrowserItemToolPlacement placement = (BrowserItemToolPlacement)child.GetValue(PlacementProperty);
                switch (placement)
                {
                    case BrowserItemToolPlacement.TopLeft:
                    case BrowserItemToolPlacement.TopRight:
                        // A set band height caps a corner tool at that height, while a NaN band
                        // offers unlimited height and then keeps the tallest desired height. For
                        // example, TopLeft at 24 and TopRight at 30 make the top band 30.
                        child.Measure(new Size(availableSize.Width, 
                            unlimitedTop ? Double.PositiveInfinity : BorderThickness.Top));
                        if (unlimitedTop)
                        {
                            if (_measuredBorderThicknessTop < child.DesiredSize.Height)
                            {
                                _measuredBorderThicknessTop = child.DesiredSize.Height;
                            }
                        }
                        break;
                    case BrowserItemToolPlacement.BottomLeft:
                    case BrowserItemToolPlacement.BottomRight:
                        child.Measure(new Size(availableSize.Width,
                            unlimitedBottom ? Double.PositiveInfinity : BorderThickness.Bottom));
                        if (unlimitedBottom)
                        {
                            if (_measuredBorderThicknessBottom < child.DesiredSize.Height)
                            {
                                _measuredBorderThicknessBottom = child.DesiredSize.Height;
                            }
                        }
                        break;
                }
            }

            // Left and Right thickness are used as set. Only Top and Bottom go through the NaN
            // band handling above.
            double verticalSum = _measuredBorderThicknessTop + _measuredBorderThicknessBottom;
            double horizontalSum = BorderThickness.Left + BorderThickness.Right;

            double innerChildMaxWidth = 0;
            double innerLeftSideMaxWidth = 0;
            double innerRightSideMaxWidth = 0;
            double innerChildMaxHeight = 0;
                double innerLeftSideSumHeight = 0;
                double innerRightSideSumHeight = 0;

            // The second pass sizes InnerCenter tools in the space inside the borders. Their
            // largest height becomes the reference height that the side slots divide.
            foreach (UIElement child in Children)
            {
                if ((BrowserItemToolPlacement)child.GetValue(PlacementProperty) == 
                    BrowserItemToolPlacement.InnerCenter)
                {
                    GridLength toolWidthValue = (GridLength)child.GetValue(ToolWidthProperty);
                    GridLength toolHeightValue = (GridLength)child.GetValue(ToolHeightProperty);

                    // For example, with 200 available and borders of 10 on each side, an Auto
                    // width offers 180 and an absolute width of 64 offers 64. Max keeps the offer
                    // at zero or more.
                    Size desiredSize = new Size(
                        GetModifiedLength(child, Math.Max(availableSize.Width - horizontalSum, 0.0), toolWidthValue),
                        GetModifiedLength(child, Math.Max(availableSize.Height - verticalSum, 0.0), toolHeightValue));

                    child.Measure(desiredSize);

                    // Set the width and height size.  Take min/max constraints into account.
                    if (toolWidthValue.IsAbsolute && 
                        !Double.IsInfinity(desiredSize.Width))
                    {
                        // For a pixel size, the requested length counts even when the child wants
                        // less, so a 64-wide tool with 40 units of content still reserves 64.
                        innerChildMaxWidth = Math.Max(innerChildMaxWidth, desiredSize.Width);
                    }
                    else
                    {
                        // For Auto, star or an infinite offer, the size falls back to what the
                        // child actually asked for.
                        innerChildMaxWidth = Math.Max(innerChildMaxWidth, child.DesiredSize.Width);
                    }

                    if (toolHeightValue.IsAbsolute &&
                        !Double.IsInfinity(desiredSize.Height))
                    {
                        innerChildMaxHeight = Math.Max(innerChildMaxHeight, desiredSize.Height);
                    }
                    else
                    {
                        innerChildMaxHeight = Math.Max(innerChildMaxHeight, child.DesiredSize.Height);
                    }
                }
            }

            // The center height, less the inner top and bottom margin, is split evenly into slots.
            // A 100-high center with 5 + 5 margin and 3 left slots gives 30 per slot, and Max
            // turns a negative result into 0.
            double leftSideSlotHeight = 
                Math.Max((innerChildMaxHeight - 
                    InnerAreaMargin.Top - InnerAreaMargin.Bottom) / InnerAreaLeftSlotCount, 0.0);

            double rightSideSlotHeight = 
                Math.Max((innerChildMaxHeight -
                    InnerAreaMargin.Top - InnerAreaMargin.Bottom) / InnerAreaRightSlotCount, 0.0);

            // The third pass measures side tools against one slot height, raised to at least the
            // child's MinHeight, and against the whole inner width.
            foreach (UIElement child in Children)
            {
                double minWidth = 0;
                double minHeight = 0;

                // Children that are not FrameworkElements have no Min sizes and keep the zero
                // floor.
                if (child is FrameworkElement)
                {
                    minWidth = ((FrameworkElement)child).MinWidth;
                    minHeight = ((FrameworkElement)child).MinHeight;
                }

                BrowserItemToolPlacement placement = (BrowserItemToolPlacement)child.GetValue(PlacementProperty);
                switch (placement)
                {
                    case BrowserItemToolPlacement.InnerLeft:
                        child.Measure(new Size(Math.Max(availableSize.Width - horizontalSum, minWidth), 
                            Math.Max(leftSideSlotHeight, minHeight)));
                        break;
                    case BrowserItemToolPlacement.InnerRight:
                        child.Measure(new Size(Math.Max(availableSize.Width - horizontalSum, minWidth), 
                            Math.Max(rightSideSlotHeight, minHeight)));
                        break;
                }

                // Each side's width is its widest tool, but its heights are summed, so tools
                // stacked on one side can make the inner area taller than the center tool.
                switch ((BrowserItemToolPlacement)child.GetValue(PlacementProperty))
                {
                    case BrowserItemToolPlacement.InnerLeft:
                        innerLeftSideMaxWidth = Math.Max(innerLeftSideMaxWidth, child.DesiredSize.Width);
                        innerLeftSideSumHeight += child.DesiredSize.Height;
                        break;
                    case BrowserItemToolPlacement.InnerRight:
                        innerRightSideMaxWidth = Math.Max(innerRightSideMaxWidth, child.DesiredSize.Width);
                        innerRightSideSumHeight += child.DesiredSize.Height;
                        break;
                }
            }

            // The inner width is the widest of the center and side tools, not their sum, because
            // arrange places side tools over the same inner area as the center tool.
            _innerAreaWidth = Math.Max(innerLeftSideMaxWidth, Math.Max(innerChildMaxWidth, innerRightSideMaxWidth));
            _innerAreaHeight = Math.Max(Math.Max(innerLeftSideSumHeight, innerRightSideSumHeight), innerChildMaxHeight);

            // The desired size wraps the inner area in the borders. Borders of 10 on the left and
            // right, an inner area of 180 by 100 and 20-high bands give 200 by 140.
            Size size = new Size(
                Math.Max(BorderThickness.Left + _innerAreaWidth + BorderThickness.Right, 0.0),
                Math.Max(_measuredBorderThicknessTop + _innerAreaHeight + _measuredBorderThicknessBottom, 0.0));
            
            return size;
        }

        /// <summary>
        /// Turns a GridLength into the length offered to a tool. Auto returns all of
        /// availableLength, Absolute returns its own value, and Star returns its value multiplied
        /// by availableLength.
        /// </summary>
        private double GetModifiedLength(UIElement elem, double availableLength,
            GridLength length)
        {
            if (length.IsAuto)
            {
                return availableLength;
            }
            if (length.IsAbsolute)
            {
                return length.Value;
            }
            if (length.IsStar)
            {
                return (length.Value) * availableLength;
            }
            return 0d;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // if there are equal constraints, enforce the requested size.
            // we won't ever be smaller than desired - it isn't allowed by layout system.
            finalSize.Width = Math.Max(this.DesiredSize.Width, finalSize.Width);
            finalSize.Height = Math.Max(this.DesiredSize.Height, finalSize.Height);

            // Arrange recomputes the slot heights from the final height minus the measured bands
            // and the inner margin, so slots stretch when the panel gets more room than it asked
            // for. Unlike in measure, the result is not clamped at zero.
            double leftSideSlotHeight =
                (finalSize.Height - _measuredBorderThicknessTop - _measuredBorderThicknessBottom -
                    InnerAreaMargin.Top - InnerAreaMargin.Bottom) / InnerAreaLeftSlotCount;

            double rightSideSlotHeight =
                (finalSize.Height - _measuredBorderThicknessTop - _measuredBorderThicknessBottom -
                    InnerAreaMargin.Top - InnerAreaMargin.Bottom) / InnerAreaRightSlotCount;

            // These totals are the space inside the borders, used only to center InnerCenter
            // tools.
            double innerAreaWidthTotal = finalSize.Width - BorderThickness.Left - BorderThickness.Right;
            double innerAreaHeightTotal = finalSize.Height - _measuredBorderThicknessTop - _measuredBorderThicknessBottom;

            // Side slots are counted downward from this point, which lies below the top band plus
            // the inner top margin.
            double innerTopPosition
                = Math.Max(_measuredBorderThicknessTop + InnerAreaMargin.Top, 0.0);

            // This is read again from the property rather than kept from measure. With a NaN top,
            // TopLeft takes its own desired height instead of the band height.
            bool isTopUnlimited = Double.IsNaN(BorderThickness.Top);

            foreach (UIElement child in Children)
            {
                // 0. Cache values for performance
                double childWidth = finalSize.Width;
                // Top vertical alignment puts a side tool at the top of its slot. Any other
                // alignment, and any child that is not a FrameworkElement, puts it at the bottom
                // of its slot.
                FrameworkElement fe = child as FrameworkElement;
                bool isVaTop = false;
                if (fe != null)
                {
                    isVaTop = fe.VerticalAlignment == VerticalAlignment.Top;
                }

                // 1. Determine the bounds to arrange the child 
                switch ((BrowserItemToolPlacement)child.GetValue(PlacementProperty))
                {
                    // TopLeft spans the full panel width starting at the left edge.
                    case BrowserItemToolPlacement.TopLeft:
                        if (isTopUnlimited)
                        {
                            child.Arrange(new Rect(0, 0, childWidth, child.DesiredSize.Height));
                        }
                        else
                        {
                            child.Arrange(new Rect(0, 0, childWidth, BorderThickness.Top));
                        }
                        break;
                    case BrowserItemToolPlacement.TopRight:
                        child.Arrange(new Rect(Math.Max(finalSize.Width - childWidth, 0), 0, 
                            childWidth, child.DesiredSize.Height));
                        break;
                    // Bottom tools sit in the band at the panel's bottom edge and use the measured
                    // band height, so a NaN bottom takes the height of the tallest bottom tool.
                    case BrowserItemToolPlacement.BottomLeft:
                        child.Arrange(new Rect(0, Math.Max(finalSize.Height - _measuredBorderThicknessBottom, 0),
                            childWidth, _measuredBorderThicknessBottom));
                        break;
                    case BrowserItemToolPlacement.BottomRight:
                        // BottomRight is right-aligned by its desired width, capped at the panel
                        // width. A 200-wide panel and a 50-wide tool give x = 150.
                        child.Arrange(new Rect(
                            Math.Max(finalSize.Width - Math.Min(child.DesiredSize.Width, finalSize.Width), 0),
                            Math.Max(finalSize.Height - _measuredBorderThicknessBottom, 0),
                            Math.Min(child.DesiredSize.Width, finalSize.Width), _measuredBorderThicknessBottom));
                        break;
                    case BrowserItemToolPlacement.InnerCenter:
                        // The tool is centered inside the borders and rounded to whole units. An
                        // inner width of 180, a left border of 10 and a 64-wide tool give x =
                        // round(10 + 58) = 68.
                        child.Arrange(new Rect(
                            Math.Max(Math.Round(BorderThickness.Left + (innerAreaWidthTotal - child.DesiredSize.Width) / 2), 0),
                            Math.Max(Math.Round(_measuredBorderThicknessTop + 
                                (innerAreaHeightTotal - child.DesiredSize.Height) / 2), 0),
                            child.DesiredSize.Width, child.DesiredSize.Height));
                        break;
                    case BrowserItemToolPlacement.InnerLeft:
                        int leftIndex = (int)child.GetValue(SlotPositionProperty);
                        double leftY;
                        // Example: an inner top of 25, 30-unit slots, slot 1 and a 20-high tool
                        // give y = 55 for top alignment, and 25 + 60 - 20 = 65 otherwise.
                        if (isVaTop)
                            leftY = innerTopPosition + leftSideSlotHeight * leftIndex;
                        else
                            leftY = innerTopPosition + leftSideSlotHeight * (leftIndex + 1) - child.DesiredSize.Height;
                        child.Arrange(new Rect(
                            BorderThickness.Left + InnerAreaMargin.Left,
                            leftY,
                            child.DesiredSize.Width, child.DesiredSize.Height));
                        break;
                    case BrowserItemToolPlacement.InnerRight:
                        int rightIndex = (int)child.GetValue(SlotPositionProperty);
                        double rightY;
                        if (isVaTop)
                            rightY = innerTopPosition + rightSideSlotHeight * rightIndex;
                        else
                            rightY = innerTopPosition + rightSideSlotHeight * (rightIndex + 1) - child.DesiredSize.Height;
                        // Right tools are aligned against the right border and the inner right
                        // margin. A panel of 200, a border of 10, a margin of 5 and a 30-wide tool
                        // give x = 155.
                        Rect rightRect = new Rect(finalSize.Width - BorderThickness.Right - InnerAreaMargin.Right - child.DesiredSize.Width, rightY,
                            child.DesiredSize.Width, child.DesiredSize.Height);
                        child.Arrange(rightRect);
                        break;
                }
            }

            return finalSize; // Returns the final Arranged size
        }

        #endregion // Methods

        #region Fields

        /// <summary>
        /// These are the top and bottom band heights from the last measure: either the set
        /// BorderThickness or, for NaN, the tallest corner tool. ArrangeOverride reads them to
        /// place the bands and the side slots.
        /// </summary>
        private double _measuredBorderThicknessTop;
        private double _measuredBorderThicknessBottom;

        /// <summary>
        /// These hold the inner area size from the last measure, rebuilt each pass as the maximum
        /// over the center and side tools.
        /// </summary>
        private double _innerAreaWidth;
        private double _innerAreaHeight;

        #endregion
    }
}
