/*
 * Each time value is a dependency property that binds two-way by default, so a value set by the
 * control goes back to its bound source without Mode=TwoWay in the binding. The visible window and
 * the scrubber call protected virtual hooks when their value changes, and derived controls
 * override these. The range bounds and ScrollState have no callback. The two derived times are
 * computed on each read and never raise change notifications.
 */
using System.Windows;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Base of the controls that show a visible window (VisibleStartTime, VisibleTimespan) of a
    /// time range (RangeStart to RangeEnd) with a scrubber position. The time values bind two-way;
    /// derived controls map times to x and back.
    /// </summary>
    public abstract class TimeRangeControlBase : Control
    {
        /// <summary>
        /// RangeStart and RangeEnd register no change callback, so a derived control gets no hook
        /// call when the range bounds change.
        /// </summary>
        public static readonly DependencyProperty RangeStartProperty =
            DependencyProperty.Register("RangeStart", typeof(double), typeof(TimeRangeControlBase),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty RangeEndProperty =
            DependencyProperty.Register("RangeEnd", typeof(double), typeof(TimeRangeControlBase),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// WPF runs this callback only when the effective value changes, and runs it after the new
        /// value is stored. The lambda passes it on to the instance's virtual hook.
        /// </summary>
        public static readonly DependencyProperty VisibleStartTimeProperty =
            DependencyProperty.Register("VisibleStartTime", typeof(double), typeof(TimeRangeControlBase),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (d, e) => ((TimeRangeControlBase)d).OnVisibleStartTimeChanged()));

        public static readonly DependencyProperty VisibleTimespanProperty =
            DependencyProperty.Register("VisibleTimespan", typeof(double), typeof(TimeRangeControlBase),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (d, e) => ((TimeRangeControlBase)d).OnVisibleTimespanChanged()));

        /// <summary>
        /// ScrubberTime starts as NaN, not 0. NaN compares unequal to every time, so code that
        /// reads ScrubberTime must check for it.
        /// </summary>
        public static readonly DependencyProperty ScrubberTimeProperty =
            DependencyProperty.Register("ScrubberTime", typeof(double), typeof(TimeRangeControlBase),
                new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    (d, e) => ((TimeRangeControlBase)d).OnScrubberTimeChanged()));

        /// <summary>
        /// ScrollState, like the range bounds, has no change callback.
        /// </summary>
        public static readonly DependencyProperty ScrollStateProperty =
            DependencyProperty.Register("ScrollState", typeof(ScrollState), typeof(TimeRangeControlBase),
                new FrameworkPropertyMetadata(ScrollState.None, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public double RangeStart
        {
            get { return (double)GetValue(RangeStartProperty); }
            set { SetValue(RangeStartProperty, value); }
        }

        public double RangeEnd
        {
            get { return (double)GetValue(RangeEndProperty); }
            set { SetValue(RangeEndProperty, value); }
        }

        public double VisibleStartTime
        {
            get { return (double)GetValue(VisibleStartTimeProperty); }
            set { SetValue(VisibleStartTimeProperty, value); }
        }

        public double VisibleTimespan
        {
            get { return (double)GetValue(VisibleTimespanProperty); }
            set { SetValue(VisibleTimespanProperty, value); }
        }

        /// <summary>
        /// This is computed from the start and span and is not a dependency property, so bindings
        /// to it get no update when either of them changes. For example, a start of 10 and a span
        /// of 5 give an end of 15 and a center of 12.5.
        /// </summary>
        public double VisibleEndTime
        {
            get { return VisibleStartTime + VisibleTimespan; }
        }

        public double VisibleCenterTime
        {
            get { return VisibleStartTime + VisibleTimespan / 2; }
        }

        public double ScrubberTime
        {
            get { return (double)GetValue(ScrubberTimeProperty); }
            set { SetValue(ScrubberTimeProperty, value); }
        }

        public ScrollState ScrollState
        {
            get { return (ScrollState)GetValue(ScrollStateProperty); }
            set { SetValue(ScrollStateProperty, value); }
        }

        /// <summary>
        /// These hooks are empty here, so overriding them needs no base call.
        /// </summary>
        protected virtual void OnVisibleStartTimeChanged()
        {
        }

        protected virtual void OnVisibleTimespanChanged()
        {
        }

        protected virtual void OnScrubberTimeChanged()
        {
        }

        /// <summary>
        /// GetTimeFromX and GetXFromTime are inverses over the visible window. GetDiffTimeFromX
        /// maps a pixel distance to a time difference and applies no start offset.
        /// </summary>
        protected abstract double GetTimeFromX(double x);

        protected abstract double GetXFromTime(double time);

        protected abstract double GetDiffTimeFromX(double x);
    }
}
