/*
 * Lays out chapter thumbs along a horizontal timeline, where VisibleStartTime and VisibleTimespan
 * map times to X within the panel width. Measure gives each chapter child the full available size
 * and reports the height of the shortest one. Arrange places each chapter at the X of its
 * StartTime less ThumbOffset, at full height, and publishes the X of the leftmost Start chapter as
 * IntroVideoMarkerWidth. The bound ChapterList collection's refresh and z-order events drive
 * re-arrange and restacking. MenuOverlayViewCustomPanel instead places overlay items at their own
 * X,Y.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.DVDEditorComponents
{
    public class ChapterTrackViewCustomPanel : Panel
    {
        #region Dependency properties
        /// <summary>
        /// Written by ArrangeOverride on each pass: the X of the leftmost Start chapter, or 0 when
        /// there is none or it lies left of the panel.
        /// </summary>
        public static readonly DependencyProperty IntroVideoMarkerWidthProperty =
            DependencyProperty.Register(
            "IntroVideoMarkerWidth",
            typeof(double),
            typeof(ChapterTrackViewCustomPanel),
            new FrameworkPropertyMetadata(0.0));
        public double IntroVideoMarkerWidth
        {
            get { return (double)GetValue(IntroVideoMarkerWidthProperty); }
            set { SetValue(IntroVideoMarkerWidthProperty, value); }
        }

        /// <summary>
        /// Changing the start time only re-arranges; changing VisibleTimespan re-measures, which
        /// also leads to a re-arrange.
        /// </summary>
        public static readonly DependencyProperty VisibleStartTimeProperty =
            DependencyProperty.Register(
            "VisibleStartTime",
            typeof(double),
            typeof(ChapterTrackViewCustomPanel),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsArrange, null));

        /// <summary>
        /// A plain property, so changing it does not invalidate layout; the new value takes effect
        /// at the next arrange, where it shifts every thumb left by this many pixels.
        /// </summary>
        public double ThumbOffset
        {
            get; set;
        }

        public double VisibleStartTime
        {
            get { return (double)GetValue(VisibleStartTimeProperty); }
            set { SetValue(VisibleStartTimeProperty, value); }
        }

        public static readonly DependencyProperty VisibleTimespanProperty =
            DependencyProperty.Register(
            "VisibleTimespan",
            typeof(double),
            typeof(ChapterTrackViewCustomPanel),
            new FrameworkPropertyMetadata(10.0, FrameworkPropertyMetadataOptions.AffectsMeasure, null));

        public double VisibleTimespan
        {
            get { return (double)GetValue(VisibleTimespanProperty); }
            set { SetValue(VisibleTimespanProperty, value); }
        }

        /// <summary>
        /// Metadata None, so setting this does not invalidate layout.
        /// </summary>
        public static readonly DependencyProperty PlayerPosProperty =
            DependencyProperty.Register(
            "PlayerPos",
            typeof(double),
            typeof(ChapterTrackViewCustomPanel),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.None, null));

        public double PlayerPos
        {
            get { return (double)GetValue(PlayerPosProperty); }
            set { SetValue(PlayerPosProperty, value); }
        }

        /// <summary>
        /// Metadata None, so setting this does not invalidate layout.
        /// </summary>
        public static readonly DependencyProperty IsScrubbingProperty =
            DependencyProperty.Register(
            "IsScrubbing",
            typeof(bool),
            typeof(ChapterTrackViewCustomPanel),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, null));

        public bool IsScrubbing
        {
            get { return (bool)GetValue(IsScrubbingProperty); }
            set { SetValue(IsScrubbingProperty, value); }
        }
        #endregion

        #region Interpreting X/time coordinates

        /// <summary>
        /// Example: with start 5, span 10 and width 400, time 10 maps to (10 - 5) / 10 * 400 = 200.
        /// Times before VisibleStartTime give a negative X, and a non-positive span gives 0.
        /// </summary>
        internal double GetXFromTime(double time, double dWidth)
        {
            if (VisibleTimespan > 0)
            {
                return (time - VisibleStartTime) / VisibleTimespan * dWidth;
            }

            return 0.0;
        }

        /// <summary>
        /// The inverse of GetXFromTime: x 200 at width 400, start 5 and span 10 gives 5 + 200 * 10
        /// / 400 = 10, wrapped in an MTime and read back as Seconds. A non-positive width gives 0.
        /// </summary>
        public double GetTimeFromX(double x, double dWidth)
        {
            if (dWidth > 0)
            {
                MTime t = new MTime((VisibleStartTime + x * VisibleTimespan / dWidth));
                return t.Seconds;
            }

            return 0.0;
        }

        /// <summary>
        /// Example: 2 s with span 10 at width 400 gives 80 px. A non-positive length or span gives
        /// 0.
        /// </summary>
        internal double GetWidthFromTimelength(double time, double dWidth)
        {
            if (VisibleTimespan > 0 && time > 0)
            {
                return Math.Max(0, time / VisibleTimespan * dWidth);
            }

            return 0.0;
        }

        /// <summary>
        /// The inverse of GetWidthFromTimelength: 80 px at width 400 with span 10 gives 2 s.
        /// </summary>
        internal double GetTimeLengthFromWidth(double width, double dWidth)
        {
            if (dWidth > 0)
            {
                return width / dWidth * VisibleTimespan;
            }

            return 0.0;
        }

        #endregion
        #region Layout

        /// <summary>
        /// Layout panel
        /// </summary>
        /// <param name="availableSize">Available size</param>
        /// <returns>Panel's desired size</returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            base.MeasureOverride(availableSize);

            // If horizontal size is infinite, pick a default value.
            if (Double.IsInfinity(availableSize.Width))
            {
                // An unbounded width, such as inside a horizontal ScrollViewer, falls back to 200.
                availableSize.Width = 200;
            }

            // If the vertical value is infinite, just grab 100.
            if (Double.IsInfinity(availableSize.Height))
            {
                // An unbounded height falls back to 100.
                availableSize.Height = 100;
            }

            // Find the height of the smallest child and record it.
            double dDesiredHeight = availableSize.Height;
            // With no children the desired height is 0. With children but no chapter content, it
            // stays at the available height.
            if (InternalChildren.Count == 0)
            {
                dDesiredHeight = 0;
            }

            // Every child must be a ContentControl, or the cast in this foreach throws
            // InvalidCastException.
            foreach (ContentControl child in InternalChildren)
            {
                if (child.Content is IChapterListItem)
                {
                    Size stem = new Size(availableSize.Width, availableSize.Height);
                    child.Measure(stem);
                    // Each chapter child is measured against the full size, and only the smallest
                    // desired height is kept.
                    dDesiredHeight = Math.Min(child.DesiredSize.Height, dDesiredHeight);
                }
            }

            // The desired width is always the whole available width, so the panel spans the track.
            return new Size(availableSize.Width, dDesiredHeight);
        }

        /// <summary>
        /// Arrange panel
        /// </summary>
        /// <param name="finalSize">Size to lay out together</param>
        /// <returns>Panel's desired size</returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            base.ArrangeOverride(finalSize);

            // MaxValue stands for "no Start chapter seen yet".
            double dFirstX = Double.MaxValue;
            foreach (ContentControl child in InternalChildren)
            {
                if (child.Content is IChapterListItem)
                {
                    IChapterListItem item = child.Content as IChapterListItem;

                    // Example: start 5, span 10, width 400, StartTime 12 and ThumbOffset 20 give
                    // 280 - 20 = 260.
                    double fXtoDraw = GetXFromTime(item.StartTime, finalSize.Width) - ThumbOffset;

                    // Only Start-type items count toward the intro video marker.
                    if (item.ItemType == ChapterListItemType.Start)
                    {
                        dFirstX = Math.Min(fXtoDraw, dFirstX);
                    }

                    // Chapters outside the visible time range are still arranged, just at X values
                    // beyond the panel edges. Each child gets its measured width and the full
                    // panel height.
                    Rect rect = new Rect(new Point(fXtoDraw, 0), new Size(child.DesiredSize.Width, finalSize.Height));
                    child.Arrange(rect);
                }
            }

            // A leftmost Start chapter scrolled past the left edge gives a negative X, which is
            // treated the same as having no marker.
            if (dFirstX == Double.MaxValue || dFirstX < 0)
            {
                //No chapter marker

                IntroVideoMarkerWidth = 0.0;
            }
            else
            {
                IntroVideoMarkerWidth = dFirstX;
            }

            return new Size(finalSize.Width, finalSize.Height);
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            InvalidateVisual();
        }

        #endregion
        #region ChapterList
        public ChapterListCollection ChapterList
        {
            get { return (ChapterListCollection)GetValue(ChapterListProperty); }
            set { SetValue(ChapterListProperty, value); }
        }

        public static readonly DependencyProperty ChapterListProperty =
            DependencyProperty.Register("ChapterList",
            typeof(ChapterListCollection),
            typeof(ChapterTrackViewCustomPanel),
            new FrameworkPropertyMetadata((ChapterListCollection)null, FrameworkPropertyMetadataOptions.None, OnChapterCollectionChanged));

        /// <summary>
        /// Moves both handlers from the old collection to the new one, so the panel reacts only to
        /// events from the collection it is bound to now. The owner is always a
        /// ChapterTrackViewCustomPanel because the property is registered on that type.
        /// </summary>
        private static void OnChapterCollectionChanged(
                DependencyObject d,
                DependencyPropertyChangedEventArgs e)
        {
            ChapterTrackViewCustomPanel owner = d as ChapterTrackViewCustomPanel;

            // Removal with a new delegate instance works because delegates compare equal by target
            // and method.
            if (e.OldValue != null)
            {
                (e.OldValue as ChapterListCollection).ListUpdateZOrder -= new ListUpdateZOrderHandler(owner.ChapterListUpdateZOrder);
                (e.OldValue as ChapterListCollection).ListRefresh -= new ListRefreshHandler(owner.ChapterListRefresh);
            }

            if (e.NewValue != null)
            {
                (e.NewValue as ChapterListCollection).ListUpdateZOrder += new ListUpdateZOrderHandler(owner.ChapterListUpdateZOrder);
                (e.NewValue as ChapterListCollection).ListRefresh += new ListRefreshHandler(owner.ChapterListRefresh);
            }
        }
        /// <summary>
        /// Re-arranges only: thumb positions are recomputed, but child sizes are not re-measured.
        /// </summary>
        public void ChapterListRefresh()
        {
            InvalidateArrange();
        }

        /// <summary>
        /// The first visual child's ZIndex flips between 0 and 1 on each call. Every chapter child
        /// then gets 255 when it is in the selected scene sequence and 0 otherwise, which overrides
        /// that flip when the first child holds a chapter.
        /// </summary>
        public void ChapterListUpdateZOrder()
        {
            if (VisualChildrenCount > 0)
            {
                UIElement visual = GetVisualChild(0) as UIElement;
                if (visual != null)
                {
                    SetZIndex(visual, GetZIndex(visual) == 0 ? 1 : 0);
                }
            }

            foreach (ContentControl child in InternalChildren)
            {
                if (child.Content is IChapterListItem)
                {
                    IChapterListItem item = child.Content as IChapterListItem;
                    if (item.IsInSelectedSceneSequence)
                    {
                        SetZIndex(child, 255);
                    }
                    else
                    {
                        SetZIndex(child, 0);
                    }
                }
            }
        }
        #endregion
    }

    //overlaymenu
    public class MenuOverlayViewCustomPanel : Panel
    {
        #region Layout

        /// <summary>
        /// Layout panel
        /// </summary>
        /// <param name="availableSize">Available size</param>
        /// <returns>Panel's desired size</returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            // An infinite width or height becomes 0 here, so in an unbounded direction no child
            // with a non-negative position gets measured.
            base.MeasureOverride(availableSize);

            // If horizontal size is infinite, use zero.
            if (Double.IsInfinity(availableSize.Width))
            {
                availableSize.Width = 0;
            }

            // If the vertical value is infinite, use zero.
            if (Double.IsInfinity(availableSize.Height))
            {
                availableSize.Height = 0;
            }

            foreach (ContentControl child in InternalChildren)
            {
                if (child.Content is IOverlayInfoItem)
                {
                    IOverlayInfoItem item = child.Content as IOverlayInfoItem;
                    // A child is measured only when its X,Y falls inside the available area, and
                    // it gets the room to the right and below it; for example, width 300 and X 100
                    // leave 200.
                    if ((availableSize.Width - item.X) > 0 && (availableSize.Height - item.Y) > 0)
                    {
                        Size stem = new Size(availableSize.Width - item.X, availableSize.Height - item.Y);
                        child.Measure(stem);
                    }
                }
            }

            // Returns the adjusted available size, so an unbounded direction reports 0.
            return new Size(availableSize.Width, availableSize.Height);
        }

        /// <summary>
        /// Arrange panel
        /// </summary>
        /// <param name="finalSize">Size to lay out together</param>
        /// <returns>Panel's desired size</returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            base.ArrangeOverride(finalSize);

            foreach (ContentControl child in InternalChildren)
            {
                if (child.Content is IOverlayInfoItem)
                {
                    IOverlayInfoItem item = child.Content as IOverlayInfoItem;
                    // Each overlay item sits at its own X,Y at its DesiredSize; a child skipped by
                    // measure keeps its last DesiredSize, which is zero if it was never measured.
                    Rect rect = new Rect(new Point(item.X, item.Y), new Size(child.DesiredSize.Width, child.DesiredSize.Height));
                    child.Arrange(rect);
                }
            }

            return new Size(finalSize.Width, finalSize.Height);
        }


        #endregion
    }
}
