/*
 * Lays children out along a horizontal time axis: each child's attached StartTime and Duration are
 * mapped to an x offset and a width, relative to the visible window from VisibleStartTime to
 * VisibleStartTime plus VisibleTimespan stretched across the panel's width. Children wholly
 * outside that window are collapsed in both measure and arrange. When a TimelineItem becomes a
 * visual child, the panel hooks its mouse and thumb-drag events: dragging the item body reports a
 * proposed start, and dragging a thumb reports a new duration or a new start and duration. These
 * results go out only through the events; the panel never writes the attached properties itself.
 * Each gesture's start handler captures the original start, duration and pointer position in
 * shared fields, which the later move, delta and completion handlers read.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;

namespace Braveren.NGStudio.EditorComponents.Util
{
    public class TimelinePanel : Panel
    {
        #region Dependencies
        /// <summary>
        /// Attached to children. AffectsParentMeasure makes a change on a child re-run this panel's
        /// measure, which recomputes widths and visibility; the default of 0 gives a zero-width
        /// child.
        /// </summary>
        public static readonly DependencyProperty DurationProperty =
            DependencyProperty.RegisterAttached("Duration", typeof(double), typeof(TimelinePanel), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsParentMeasure));

        public static double GetDuration(DependencyObject obj)
        {
            return (double)obj.GetValue(DurationProperty);
        }

        public static void SetDuration(DependencyObject obj, double duration)
        {
            obj.SetValue(DurationProperty, duration);
        }

        /// <summary>
        /// Attached to children and also triggers a parent measure when changed; the default of 0
        /// places a child at time zero.
        /// </summary>
        public static readonly DependencyProperty StartTimeProperty =
            DependencyProperty.RegisterAttached("StartTime", typeof(double), typeof(TimelinePanel), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsParentMeasure));

        public static double GetStartTime(DependencyObject obj)
        {
            return (double)obj.GetValue(StartTimeProperty);
        }

        public static void SetStartTime(DependencyObject obj, double start)
        {
            obj.SetValue(StartTimeProperty, start);
        }

        /// <summary>
        /// Left edge of the visible window. It only invalidates arrange, but ArrangeOverride
        /// repeats the visibility test, so children that enter or leave the window are still shown
        /// or collapsed.
        /// </summary>
        public static readonly DependencyProperty VisibleStartTimeProperty =
            DependencyProperty.Register("VisibleStartTime", typeof(double), typeof(TimelinePanel), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsArrange, null));

        public double VisibleStartTime
        {
            get { return (double)GetValue(VisibleStartTimeProperty); }
            set { SetValue(VisibleStartTimeProperty, value); }
        }

        /// <summary>
        /// Length of the visible window, 10 by default. It invalidates measure because every
        /// child's width scales with it; in WPF a new measure pass is also followed by an arrange
        /// pass.
        /// </summary>
        public static readonly DependencyProperty VisibleTimespanProperty =
            DependencyProperty.Register("VisibleTimespan", typeof(double), typeof(TimelinePanel), new FrameworkPropertyMetadata(10.0, FrameworkPropertyMetadataOptions.AffectsMeasure, null));

        public double VisibleTimespan
        {
            get { return (double)GetValue(VisibleTimespanProperty); }
            set { SetValue(VisibleTimespanProperty, value); }
        }

        /// <summary>
        /// With VisibleStartTime 5, VisibleTimespan 10 and a width of 200, time 7.5 maps to
        /// ((7.5-5)/10)*200 = 50. Times before the window give negative x, and a non-positive
        /// timespan returns 0.
        /// </summary>
        internal double GetXFromTime(double time, double dWidth)
        {
            // Make sure not to divide by zero
            if (VisibleTimespan > 0)
            {
                return ((time - VisibleStartTime) / VisibleTimespan) * dWidth;
            }

            return 0;
        }

        /// <summary>
        /// This is the inverse of GetXFromTime: with the same values, x 50 gives 5 + 50*10/200 =
        /// 7.5. A non-positive width returns 0, not VisibleStartTime.
        /// </summary>
        public double GetTimeFromX(double x, double dWidth)
        {
            // Make sure not to divide by zero
            if (dWidth > 0)
            {
                double time = this.VisibleStartTime + ((x * this.VisibleTimespan) / dWidth);

                return time;
            }

            return 0;
        }

        /// <summary>
        /// A duration of 2.5 with a timespan of 10 and a width of 200 gives 50 px. A non-positive
        /// duration or timespan gives 0.
        /// </summary>
        internal double GetWidthFromTimelength(double time, double dWidth)
        {
            // Make sure not to divide by zero
            if (VisibleTimespan > 0 && time > 0)
            {
                return Math.Max(0, (time / VisibleTimespan) * dWidth);
            }

            return 0;
        }
        #endregion

        #region Events
        /// <summary>
        /// Raised with the item when a body press or a thumb drag begins, before any change event
        /// from that gesture.
        /// </summary>
        public event PreChangedHandler PreChangedEvent;

        /// <summary>
        /// Raised during a body drag with the item, the proposed start and the time delta; the flag
        /// is true for each move and false on release.
        /// </summary>
        public event StartChangedHandler StartChangedEvent;

        /// <summary>
        /// Raised for drags that are not on the left thumb, with the time delta and the new
        /// duration; the flag is true for each delta and false at completion.
        /// </summary>
        public event DurationChangedHandler DurationChangedEvent;

        /// <summary>
        /// Raised for left-thumb drags: the start moves by the delta and the duration changes by
        /// the opposite amount, so the item's end time stays fixed.
        /// </summary>
        public event StartAndDurationChangedHandler StartAndDurationChangedEvent;

        #endregion //Events

        #region Construction

        /// <summary>
        /// Handlers are attached only to TimelineItem children and detached again when the child is
        /// removed. Thumb events are added on the item itself with AddHandler because they are
        /// raised by thumbs inside it. RemoveHandler matches the new delegates by target and
        /// method, so it removes the handlers added earlier.
        /// </summary>
        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
            if (visualAdded is TimelineItem)
            {
                TimelineItem ti = visualAdded as TimelineItem;
                ti.MouseLeftButtonDown += OnMouseLeftButtonDown;
                ti.MouseMove += OnMouseMove;
                ti.MouseLeftButtonUp += OnMouseLeftButtonUp;
                ti.AddHandler(Thumb.DragStartedEvent, new DragStartedEventHandler(OnThumbDragStart));
                ti.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(OnThumbDragDelta));
                ti.AddHandler(Thumb.DragCompletedEvent, new DragCompletedEventHandler(OnThumbDragCompleted));
            }

            if (visualRemoved is TimelineItem)
            {
                TimelineItem ti = visualRemoved as TimelineItem;
                ti.MouseLeftButtonDown -= OnMouseLeftButtonDown;
                ti.MouseMove -= OnMouseMove;
                ti.MouseLeftButtonUp -= OnMouseLeftButtonUp;
                ti.RemoveHandler(Thumb.DragStartedEvent, new DragStartedEventHandler(OnThumbDragStart));
                ti.RemoveHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(OnThumbDragDelta));
                ti.RemoveHandler(Thumb.DragCompletedEvent, new DragCompletedEventHandler(OnThumbDragCompleted));
            }
        }
        #endregion // Construction

        #region Moving
        /// <summary>
        /// The pointer x at the press, relative to the panel, and the item's start at the press or
        /// thumb-drag start. The move gesture and the resize gesture share _origStart.
        /// </summary>
        double _mouseDownPosX;
        double _origStart;

        /// <summary>
        /// Only items whose AllowMove is true start a move. The press sets the cursor, records the
        /// origin and captures the mouse.
        /// </summary>
        void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TimelineItem thisElement = sender as TimelineItem;
            if (thisElement == null)
            {
                return;
            }

            if (!thisElement.AllowMove)
            {
                return;
            }

            //Set close handl for drag
            this.Cursor = (Application.Current.FindResource("ClosedHandCursor") as Braveren.AppFramework.WPF.CursorHelper).Cursor;

            // Positions are taken relative to the panel rather than the item, so all later deltas
            // share one reference frame.
            _mouseDownPosX = e.GetPosition(this).X;
            _origStart = TimelinePanel.GetStartTime(thisElement);
            // Capture keeps MouseMove and MouseLeftButtonUp arriving at this item after the
            // pointer leaves it. Both handlers ignore items without capture, so they act only
            // after this press. Handled stops the press from routing further.
            thisElement.CaptureMouse();
            e.Handled = true;

            if (this.PreChangedEvent != null)
            {
                this.PreChangedEvent(thisElement);
            }
        }

        void OnMouseMove(object sender, MouseEventArgs e)
        {
            TimelineItem thisElement = sender as TimelineItem;
            if (thisElement == null)
            {
                return;
            }

            if (!thisElement.AllowMove)
            {
                return;
            }

            if (!thisElement.IsMouseCaptured)
            {
                return;
            }

            double mousePosX = e.GetPosition(this).X;
            double posDeltaInPx = mousePosX - _mouseDownPosX;
            // A move with no horizontal change raises nothing.
            if (posDeltaInPx == 0)
            {
                return;
            }

            // Converts pixels to time: with ActualWidth 200 and a timespan of 10, a 40 px delta is
            // 2. The new start is always computed from the original start rather than accumulated,
            // so repeated moves do not drift.
            double posDeltaInSec = posDeltaInPx / this.ActualWidth * VisibleTimespan;

            double newStart = _origStart + posDeltaInSec;

            if (this.StartChangedEvent != null)
            {
                this.StartChangedEvent(thisElement, newStart, posDeltaInSec, true);
            }
        }

        /// <summary>
        /// Unlike the move handler, this has no zero-delta check, so the final event with the flag
        /// false is raised even when the pointer did not move.
        /// </summary>
        void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TimelineItem thisElement = sender as TimelineItem;
            if (thisElement == null)
            {
                return;
            }

            if (!thisElement.AllowMove)
            {
                return;
            }

            if (!thisElement.IsMouseCaptured)
            {
                return;
            }

            Cursor = Cursors.Arrow;

            double mousePosX = e.GetPosition(this).X;
            double posDeltaInPx = mousePosX - _mouseDownPosX;
            // Capture is released before the event is raised; later MouseMove calls then return
            // early.
            thisElement.ReleaseMouseCapture();
            e.Handled = true;

            double posDeltaInSec = posDeltaInPx / this.ActualWidth * VisibleTimespan;
            double newStart = _origStart + posDeltaInSec;

            if (this.StartChangedEvent != null)
            {
                this.StartChangedEvent(thisElement, newStart, posDeltaInSec, false);
            }
        }
        #endregion //Moving

        #region Resizing

        /// <summary>
        /// The pointer x relative to the panel, and the item's duration, both recorded when a thumb
        /// drag starts.
        /// </summary>
        double _dragStartPos;
        double _origDur;

        /// <summary>
        /// Drags whose original source is not a Thumb are ignored. Otherwise the handler records
        /// the origin values the delta and completion handlers rely on.
        /// </summary>
        void OnThumbDragStart(object sender, DragStartedEventArgs e)
        {
            TimelineItem thisElement = sender as TimelineItem;
            if (thisElement == null)
            {
                return;
            }

            Thumb origSource = e.OriginalSource as Thumb;
            if (origSource == null)
            {
                return;
            }

            // This reads the panel-relative pointer position instead of the event's offsets,
            // matching how GetClippedMouseXPos measures later positions.
            _dragStartPos = Mouse.GetPosition(this).X;
            _origStart = TimelinePanel.GetStartTime(thisElement);
            _origDur = TimelinePanel.GetDuration(thisElement);

            if (this.PreChangedEvent != null)
            {
                this.PreChangedEvent(thisElement);
            }
        }

        /// <summary>
        /// Gets the X position of the Mouse clipped by the boundaries of the timeline panel.
        /// </summary>
        /// <param name="origSource"></param>
        /// <returns></returns>
        double GetClippedMouseXPos(Thumb origSource)
        {
            // The result lies between 0 and maxPosX - 1. Example: ActualWidth 200 and a thumb 8
            // wide give maxPosX 202, so a pointer at 250 yields 201 and a pointer at -10 yields 0.
            double mousePosX = Mouse.GetPosition(this).X;
            double maxPosX = ActualWidth - 2;
            if (origSource != null)
            {
                maxPosX += origSource.ActualWidth/2;
            }

            if (mousePosX < 0)
            {
                mousePosX = 0;
            }
            else if (mousePosX >= maxPosX)
            {
                mousePosX = maxPosX - 1;
            }

            return mousePosX;
        }

        void OnThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            TimelineItem thisElement = sender as TimelineItem;
            if (thisElement == null)
            {
                return;
            }

            Thumb origSource = e.OriginalSource as Thumb;
            if (origSource == null)
            {
                return;
            }

            // The item's IsLeftThumb result picks which edge is being dragged; any other thumb is
            // treated as the right edge.
            bool isLeftThumb = thisElement.IsLeftThumb(origSource);
            double mousePosX = GetClippedMouseXPos(origSource);

            // The delta is measured from the drag start, not from the previous event, so each
            // event carries the total change so far; the event's own HorizontalChange is not used.
            double posDeltaInPx = mousePosX - _dragStartPos;
            double posDeltaInSec = posDeltaInPx / this.ActualWidth * VisibleTimespan;

            if (isLeftThumb)
            {
                // Example: origStart 4, origDur 3 and a delta of 1 give start 5 and duration 2.
                // Values are passed on unclamped, so dragging past the right end yields a negative
                // duration.
                double newDurationLY = _origDur - posDeltaInSec;
                double newStartLY = _origStart + posDeltaInSec;

                if (this.StartAndDurationChangedEvent != null)
                {
                    this.StartAndDurationChangedEvent(thisElement, posDeltaInSec, newStartLY, newDurationLY, true);
                }
            }
            else
            {
                // Only the duration grows or shrinks; the start is unchanged.
                double newDurationSR = _origDur + posDeltaInSec;

                if (this.DurationChangedEvent != null)
                {
                    this.DurationChangedEvent(thisElement, posDeltaInSec, newDurationSR, true);
                }
            }
        }

        /// <summary>
        /// Repeats the delta computation from the current clipped pointer position and reports the
        /// same values with the flag false.
        /// </summary>
        void OnThumbDragCompleted(object sender, DragCompletedEventArgs e)
        {
            TimelineItem thisElement = sender as TimelineItem;
            if (thisElement == null)
            {
                return;
            }

            Thumb origSource = e.OriginalSource as Thumb;
            if (origSource == null)
            {
                return;
            }

            bool isLeftThumb = thisElement.IsLeftThumb(origSource);

            double mousePosX = GetClippedMouseXPos(origSource);

            double posDeltaInPx = mousePosX - _dragStartPos;
            double posDeltaInSec = posDeltaInPx / this.ActualWidth * VisibleTimespan;

            if (isLeftThumb)
            {
                double newDurationLY = _origDur - posDeltaInSec;
                double newStartLY = _origStart + posDeltaInSec;

                if (this.StartAndDurationChangedEvent != null)
                {
                    this.StartAndDurationChangedEvent(thisElement, posDeltaInSec, newStartLY, newDurationLY, false);
                }
            }
            else
            {
                double newDurationSR = _origDur + posDeltaInSec;

                if (this.DurationChangedEvent != null)
                {
                    this.DurationChangedEvent(thisElement, posDeltaInSec, newDurationSR, false);
                }
            }
        }
        #endregion //Resizing

        #region Arranging & Measuring

        /// <summary>
        /// An infinite available size is replaced by 200 x 50 so that child widths stay finite. The
        /// panel returns the whole size, so it asks for all the space it is offered, or for that
        /// fallback.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            base.MeasureOverride(availableSize);

            if (double.IsInfinity(availableSize.Width))
            {
                availableSize.Width = 200;
            }
            if (double.IsInfinity(availableSize.Height))
            {
                availableSize.Height = 50;
            }
            
            // Each visible child is measured with its duration-based width and the full height;
            // its start does not affect its measured size.
            foreach (UIElement element in this.InternalChildren)
            {
                double start = 0;
                try
                {
                    // If reading the value throws InvalidOperationException, the child is treated
                    // as starting at 0; the duration below is handled the same way.
                    start = (double)element.GetValue(TimelinePanel.StartTimeProperty);
                }
                catch (InvalidOperationException)
                {
                    start = 0;
                }

                double duration = 0;
                try
                {
                    duration = (double)element.GetValue(TimelinePanel.DurationProperty);
                }
                catch (InvalidOperationException)
                {
                    duration = 0;
                }

                // hide element if element is beyond visible timeline
                if ((start + duration < VisibleStartTime)
                    || (start > VisibleStartTime + VisibleTimespan))
                {
                    // A child is hidden only when it ends before the window or starts after it.
                    // With a window of 5 to 15, a child starting at 2 with duration 3 ends exactly
                    // at 5 and stays visible.
                    element.Visibility = Visibility.Collapsed;
                    continue;
                }

                element.Visibility = Visibility.Visible;

                // get width of child element in pixels from child's startTime and duration properties
                double width = this.GetWidthFromTimelength(duration, availableSize.Width);

                // size for this child in pixels
                Size childSize = new Size(width, availableSize.Height);
                element.Measure(childSize);
            }

            return availableSize;
        }

        /// <summary>
        /// Repeats the measure's visibility test, then places each visible child at its
        /// time-derived x with its duration-derived width and the full final height.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            base.ArrangeOverride(finalSize);

            foreach (UIElement element in this.InternalChildren)
            {
                double start = 0;
                try
                {
                    start = (double)element.GetValue(TimelinePanel.StartTimeProperty);
                }
                catch (InvalidOperationException)
                {
                    start = 0;
                }

                double duration = 0;
                try
                {
                    duration = (double)element.GetValue(TimelinePanel.DurationProperty);
                }
                catch (InvalidOperationException)
                {
                    duration = 0;
                }

                // hide element if element is beyond visible timeline
                if ((start + duration < VisibleStartTime)
                    || (start > VisibleStartTime + VisibleTimespan))
                {
                    element.Visibility = Visibility.Collapsed;
                    continue;
                }

                element.Visibility = Visibility.Visible;

                // get x start of child element in pixels from child's startTime property
                double childStart = this.GetXFromTime(start, finalSize.Width);

                // get width of child element in pixels from child's startTime and duration properties
                double width = this.GetWidthFromTimelength(duration, finalSize.Width);

                // A child that starts before the window gets a negative x, so only its part inside
                // the window falls on the panel.
                Rect rect = new Rect(new Point(childStart, 0), new Size(width, finalSize.Height));
                element.Arrange(rect);
            }


            return finalSize;
        }
        #endregion //Arranging & Measuring
    }
}
