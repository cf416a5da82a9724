/*
 * Turns mouse presses, drags, releases and wheel steps over a time ruler into scrubber positions,
 * optionally snapped to whole frames, and scrolls the visible window when a drag runs past either
 * edge. A drag past an edge sets AutoScroll from how far the pointer overshoots. The AutoScroll
 * change handler then starts a 20 ms dispatcher timer that shifts VisibleStartTime on each tick,
 * and each shift moves the scrubber to the leading edge. Every scrubber move here passes through
 * SetScrubberTime, which clamps to the range and prefers SeekCommand over writing ScrubberTime.
 * Auto-scroll only runs while HandleAutoScroll is true.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Braveren.AppFramework.WPF
{
   using ICommand = System.Windows.Input.ICommand;
   /// <summary>
   /// TimeRange control class suitable for mouse scrub functionality.
   /// </summary>
   public class DragScrollTimeControl : TimeRangeControlBase
   {
      /// <summary>
      /// Pixels of overshoot past an edge that produce one full auto-scroll step; see DoAutoScroll.
      /// </summary>
      private const double AUTOSCROLLPIXEL = 100.0;
      private const int SCROLLTIMERINTERVALLMS = 20;
      /// <summary>
      /// The visible span divided by this value is the time moved per tick at AUTOSCROLLPIXEL of
      /// overshoot.
      /// </summary>
      private const double AUTOSCROLL_TIMESPAN_DIV = 30.0;

      public DragScrollTimeControl()
      {
         // The timer stays disabled until IsAutoScrolling turns it on. Because it runs on the UI
         // dispatcher, its ticks can change dependency properties directly.
         _autoScrollTimer = new DispatcherTimer();
         _autoScrollTimer.Interval = TimeSpan.FromMilliseconds(SCROLLTIMERINTERVALLMS);
         _autoScrollTimer.Tick += OnAutoScrollTimerElapsed;
         _autoScrollTimer.IsEnabled = false;
         // Exposes the private wheel handler so outside code can drive wheel scrubbing, passing a
         // direction sign and whether to force a one-frame step.
         ScrubByWheelCallback = DoScrubByWheel;
      }

      public System.Action<int, bool> ScrubByWheelCallback { get; private set; }

      /// <summary>
      /// Set this true to make the ruler mouse draggable.
      /// </summary>
      public bool IsMouseDragEnabled
      {
         get { return (bool)GetValue(IsMouseDragEnabledProperty); }
         set { SetValue(IsMouseDragEnabledProperty, value); }
      }
      public static readonly DependencyProperty IsMouseDragEnabledProperty =
          DependencyProperty.Register("IsMouseDragEnabled", typeof(bool), typeof(DragScrollTimeControl),
              new PropertyMetadata(true));


      /// <summary>
      /// property of the frameLength in sec.
      /// </summary>
      public double FrameLength
      {
         get { return (double)GetValue(FrameLengthProperty); }
         set { SetValue(FrameLengthProperty, value); }
      }
      public static readonly DependencyProperty FrameLengthProperty =
          DependencyProperty.Register(
              "FrameLength", typeof(double), typeof(DragScrollTimeControl), new PropertyMetadata(double.NaN));

      /// <summary>
      /// Property set to true during mouse scrubbing.
      /// </summary>
      public bool IsScrubbing
      {
         get { return (bool)GetValue(IsScrubbingProperty); }
         set { SetValue(IsScrubbingProperty, value); }
      }
      public static readonly DependencyProperty IsScrubbingProperty =
          DependencyProperty.Register("IsScrubbing", typeof(bool), typeof(DragScrollTimeControl));

      public ICommand SeekCommand
      {
         get { return (ICommand)GetValue(SeekCommandProperty); }
         set { SetValue(SeekCommandProperty, value); }
      }

      public static readonly DependencyProperty SeekCommandProperty =
          DependencyProperty.Register(
              "SeekCommand", typeof(ICommand), typeof(DragScrollTimeControl));


      /// <summary>
      /// Time added to VisibleStartTime on each timer tick: positive scrolls forward, negative
      /// scrolls back, zero stops. DoAutoScroll sets it during a drag, and it is reset to zero on
      /// release or when the window can move no further.
      /// </summary>
      public double AutoScroll
      {
         get { return (double)GetValue(AutoScrollProperty); }
         set { SetValue(AutoScrollProperty, value); }
      }

      public static readonly DependencyProperty AutoScrollProperty =
         DependencyProperty.Register(
            "AutoScroll", typeof(double), typeof(DragScrollTimeControl), new PropertyMetadata(OnAutoScrollChanged));

      private static void OnAutoScrollChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
      {
         (d as DragScrollTimeControl).OnAutoScrollChanged();
      }

      public bool HandleAutoScroll
      {
         get { return (bool)GetValue(HandleAutoScrollProperty); }
         set { SetValue(HandleAutoScrollProperty, value); }
      }

      public static readonly DependencyProperty HandleAutoScrollProperty =
         DependencyProperty.Register(
            "HandleAutoScroll", typeof(bool), typeof(DragScrollTimeControl));

      public bool AssignWidthFrameLength
      {
         get { return (bool)GetValue(AssignWidthFrameLengthProperty); }
         set { SetValue(AssignWidthFrameLengthProperty, value); }
      }

      public static readonly DependencyProperty AssignWidthFrameLengthProperty =
          DependencyProperty.Register(
              "AssignWidthFrameLength", typeof(bool), typeof(DragScrollTimeControl));
      /// <summary>
      /// Starts or stops the timer only when the value actually changes, so repeated writes of the
      /// same value leave the timer alone.
      /// </summary>
      private bool IsAutoScrolling
      {
         get { return _isAutoScrolling; }
         set
         {
            if (_isAutoScrolling != value)
            {
               _isAutoScrolling = value;
               _autoScrollTimer.IsEnabled = _isAutoScrolling;
            }
         }
      }

      /// <summary>
      /// Clamps to RangeStart..RangeEnd first, so a drag far past the ruler pins the scrubber at an
      /// end. When a SeekCommand is bound, the command receives the clamped time and ScrubberTime
      /// is left for it to update.
      /// </summary>
      private void SetScrubberTime(double position)
      {
         position = Math.Min(RangeEnd, Math.Max(RangeStart, position));
         if (SeekCommand != null)
         {
            SeekCommand.Execute(position);
         }
         else
         {
            ScrubberTime = position;
         }
      }

      /// <summary>
      /// While auto-scrolling, the scrubber follows the edge the window moves toward; for example,
      /// a drag past the right edge keeps it at VisibleEndTime. When AutoScroll is zero, the
      /// scrubber stays put.
      /// </summary>
      protected override void OnVisibleStartTimeChanged()
      {
         base.OnVisibleStartTimeChanged();
         if (AutoScroll > 0)
         {
            SetScrubberTime(VisibleEndTime);
         }
         else if (AutoScroll < 0)
         {
            SetScrubberTime(VisibleStartTime);
         }
      }

      /// <summary>
      /// Runs on every AutoScroll write. The timer only runs when the visible span is shorter than
      /// the full range, since otherwise there is nothing to scroll. ScrollState becomes
      /// ScrollingStart on the first nonzero value, stays Scrolling once a tick has run, and
      /// becomes ScrollingEnd when the value returns to zero.
      /// </summary>
      private void OnAutoScrollChanged()
      {
         if (!HandleAutoScroll)
            return;

         IsAutoScrolling = VisibleTimespan < (RangeEnd - RangeStart) && AutoScroll != 0;

         if (AutoScroll == 0)
         {
            ScrollState = ScrollState.ScrollingEnd;
         }
         else
         {
            if (ScrollState != ScrollState.Scrolling)
            {
               this.ScrollState = ScrollState.ScrollingStart;
            }
         }
      }

      /// <summary>
      /// Shifts the window by AutoScroll, clamped so it stays inside the range. If the clamp leaves
      /// the start unchanged, an end has been reached, and setting AutoScroll to zero stops the
      /// timer through OnAutoScrollChanged.
      /// </summary>
      private void OnAutoScrollTimerElapsed(object sender, EventArgs e)
      {
         this.ScrollState = ScrollState.Scrolling;

         var oldStart = VisibleStartTime;

         VisibleStartTime = Math.Max(RangeStart, Math.Min(RangeEnd - VisibleTimespan, VisibleStartTime + AutoScroll));
         if (oldStart == VisibleStartTime)
         {
            AutoScroll = 0;
         }
      }

      /// <summary>
      /// Speed grows with both the overshoot and the visible span. Example: a span of 60 gives div
      /// 2, so a pointer 50 px right of the edge gives 50 / 100 * 2 = 1.0 time units per 20 ms
      /// tick. Inside the control, AutoScroll is zero.
      /// </summary>
      protected void DoAutoScroll(double mouseX)
      {
         double div = VisibleTimespan / DragScrollTimeControl.AUTOSCROLL_TIMESPAN_DIV;
         if (mouseX > ActualWidth)
         {
            AutoScroll = (mouseX - ActualWidth) / DragScrollTimeControl.AUTOSCROLLPIXEL * div;
         }
         else if (mouseX < 0)
         {
            AutoScroll = mouseX / DragScrollTimeControl.AUTOSCROLLPIXEL * div;
         }
         else
         {
            AutoScroll = 0;
         }
      }


      #region Overrides of event handlers

      /// <summary>
      /// Ignored when dragging is disabled or any modifier key is held. Otherwise the scrubber
      /// jumps to the pressed point, and the mouse is captured so that moves and the release still
      /// arrive after the pointer leaves the control.
      /// </summary>
      protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
      {
         if (!IsMouseDragEnabled)
            return;

         if (Keyboard.Modifiers != ModifierKeys.None)
            return;

         _isDragging = true;
         IsScrubbing = true;
         // Snaps to the nearest frame boundary counted from RangeStart, and Convert.ToInt32 rounds
         // halves to even. Example: RangeStart 0, FrameLength 0.04 and time 0.05 give 1.25, a
         // count of 1, and a time of 0.04.
         if (AssignWidthFrameLength && !double.IsNaN(FrameLength))
         {
            double time = GetTimeFromX(e.GetPosition(this).X);
            int cnt = Convert.ToInt32((time - RangeStart) / FrameLength);
            time = RangeStart + FrameLength * cnt;
            SetScrubberTime(time);
         }
         else
         {
            SetScrubberTime(GetTimeFromX(e.GetPosition(this).X));
         }

         CaptureMouse();
         e.Handled = true;
      }

      /// <summary>
      /// x is recomputed from the snapped time so the auto-scroll test uses the snapped position.
      /// While auto-scrolling, the pointer does not place the scrubber; OnVisibleStartTimeChanged
      /// keeps it at the edge instead.
      /// </summary>
      protected override void OnMouseMove(MouseEventArgs e)
      {
         if (!_isDragging)
            return;

         double x = e.GetPosition(this).X;
         double time = GetTimeFromX(x);
         if (AssignWidthFrameLength && !double.IsNaN(FrameLength))
         {
            int cnt = Convert.ToInt32((time - RangeStart) / FrameLength);
            time = RangeStart + FrameLength * cnt;
            x = GetXFromTime(time);
         }

         DoAutoScroll(x);
         if (!IsAutoScrolling)
         {
            SetScrubberTime(time);
         }

         e.Handled = true;
      }

      /// <summary>
      /// Ending a drag clears AutoScroll, which stops the timer. A release without an accepted
      /// press, such as one whose press had a modifier held, still scrubs once to the release
      /// point.
      /// </summary>
      protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
      {
         if (!IsMouseDragEnabled)
            return;

         if (_isDragging)
         {
            _isDragging = false;

            IsScrubbing = false;
            AutoScroll = 0;

            if (IsMouseCaptured)
            {
               ReleaseMouseCapture();
            }
            e.Handled = true;
            return;
         }

         // Perform a simple Scrub
         IsScrubbing = true;
         SetScrubberTime(GetTimeFromX(e.GetPosition(this).X));
         IsScrubbing = false;
      }

      public bool IsDragging
      {
         get
         {
            return _isDragging;
         }
      }

      #endregion

      /// <summary>
      /// Step size follows the visible span: up to 120 it is one frame, up to 300 ten frames, up to
      /// 1200 one time unit, and above that ten. bForceFrameScrub always uses one frame. A NaN
      /// FrameLength ends the call only when the chosen step depends on it. A positive deltaSign
      /// moves back; for example, a span of 600 with deltaSign 1 moves 1 earlier.
      /// </summary>
      private void DoScrubByWheel(int deltaSign, bool bForceFrameScrub)
      {
         double time = FrameLength;

         if (!bForceFrameScrub)
         {
            if (VisibleTimespan > 120 && VisibleTimespan <= 300)
            {
               time = 10 * FrameLength;
            }
            else if (VisibleTimespan > 300 && VisibleTimespan <= 1200)
            {
               time = 1;
            }
            else if (VisibleTimespan > 1200)
            {
               time = 10;
            }
         }

         if (double.IsNaN(time))
            return;

         double target = ScrubberTime - deltaSign * time;
         target = Math.Max(RangeStart, Math.Min(target, RangeEnd));

         IsScrubbing = true;
         SetScrubberTime(target);
         IsScrubbing = false;
      }

      #region Methods for coordinate conversion

      /// <summary>
      /// Maps a control-relative x into the visible window. Example: VisibleStartTime 10, span 20,
      /// width 200 and x 50 give 15. A control with no width yields 0.
      /// </summary>
      protected override double GetTimeFromX(double x)
      {
         if (ActualWidth > 0)
         {
            return VisibleStartTime + (x * VisibleTimespan / ActualWidth);
         }
         return 0;
      }

      protected override double GetXFromTime(double time)
      {
         if (VisibleTimespan > 0)
         {
            return (time - VisibleStartTime) / VisibleTimespan * ActualWidth;
         }
         return 0;
      }

      /// <summary>
      /// Scales a pixel distance by the whole range rather than the visible span, so the same drag
      /// covers the same time at any zoom. Zero width yields 0.
      /// </summary>
      protected override double GetDiffTimeFromX(double x)
      {
         if (ActualWidth > 0)
         {
            return x * (RangeEnd - RangeStart) / ActualWidth;
         }
         return 0;
      }

      #endregion

      private bool _isDragging;
      private bool _isAutoScrolling;
      private DispatcherTimer _autoScrollTimer;
   }
}
