/*
 * Zooms the visible window of a time ruler by horizontal drag or by wheel steps, holding an anchor
 * time where possible. A press records the pointer x and hands the current start, span and anchor
 * to a ZoomCalculator. Once the pointer has moved 20 px, each move turns the total distance from
 * the press point into a zoom factor relative to the span captured at the press. The calculator's
 * result then replaces VisibleStartTime and VisibleTimespan. ScrollState reports ZoomingStart,
 * Zooming and ZoomingEnd as the gesture progresses.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Braveren.AppFramework.WPF
{
   public class DragZoomTimeControl : TimeRangeControlBase
   {
      private const double DRAG_DETECTION_THRESHOLD = 20.0;

      public DragZoomTimeControl()
      {
         // Placeholder bounds; InitZoom replaces them before every zoom.
         _zoomCalculator = new ZoomCalculator(double.NegativeInfinity, double.PositiveInfinity, 0);
         ZoomByWheelCallback = DoZoomByWheel;
      }

      public System.Action<int> ZoomByWheelCallback { get; private set; }

      public bool UseLogSteps
      {
         get { return (bool)GetValue(UseLogStepsProperty); }
         set { SetValue(UseLogStepsProperty, value); }
      }
      public static readonly DependencyProperty UseLogStepsProperty =
          DependencyProperty.Register(
              "UseLogSteps", typeof(bool), typeof(DragZoomTimeControl));

      public double MinTimeSpan
      {
         get { return (double)GetValue(MinTimeSpanProperty); }
         set { SetValue(MinTimeSpanProperty, value); }
      }
      public static readonly DependencyProperty MinTimeSpanProperty =
          DependencyProperty.Register(
              "MinTimeSpan", typeof(double), typeof(DragZoomTimeControl), new PropertyMetadata(1.0));

      public double MaxTimeSpanOverride
      {
         get { return (double)GetValue(MaxTimeSpanOverrideProperty); }
         set { SetValue(MaxTimeSpanOverrideProperty, value); }
      }
      public static readonly DependencyProperty MaxTimeSpanOverrideProperty =
          DependencyProperty.Register(
              "MaxTimeSpanOverride", typeof(double), typeof(DragZoomTimeControl), new PropertyMetadata(double.NaN));

      #region Overrides of event handlers

      /// <summary>
      /// Captures the anchor: the scrubber when it lies inside the visible window, otherwise the
      /// window centre. The mouse is not captured yet; that waits for the first move past the
      /// threshold.
      /// </summary>
      protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
      {
         //  ignorieren, falls Ctrl/Alt gedrückt/toggled wird
         if (((ModifierKeys)Keyboard.Modifiers) != ModifierKeys.None)
            return;

         _mouseHitX = (double)e.GetPosition(this).X;
         double anchorValue = (!double.IsNaN(ScrubberTime) && ScrubberTime >= VisibleStartTime && ScrubberTime <= VisibleEndTime) ? ScrubberTime : VisibleCenterTime;
         InitZoom(VisibleStartTime, VisibleTimespan, anchorValue);
         ScrollState = ScrollState.ZoomingStart;

         _isDragging = true;
         e.Handled = true;
      }

      protected override void OnMouseMove(MouseEventArgs e)
      {
         // A move with the left button up ends a drag whose release was missed, such as one
         // released outside the control before capture.
         if (_isDragging && e.LeftButton != MouseButtonState.Pressed)
         {
            ScrollState = ScrollState.ZoomingEnd;
            _isDragging = false;
         }
         if (!_isDragging)
            return;

         switch (ScrollState)
         {
            case ScrollState.ZoomingStart: 
            case ScrollState.Zooming:
               {
                  double mouseX = e.GetPosition(this).X;
                  // Moves under 20 px from the press point are ignored until zooming has begun, so
                  // a plain click does not zoom. After that, every move zooms.
                  if (Math.Abs(_mouseHitX - mouseX) < DRAG_DETECTION_THRESHOLD && ScrollState == ScrollState.ZoomingStart)
                  {
                     return;
                  }
                  ScrollState = ScrollState.Zooming;

                  // Distance is measured from the press rather than the last move, and the factor
                  // applies to the span saved by InitZoom, so the zoom follows the pointer without
                  // accumulating. Moving left widens the span and moving right narrows it.
                  double xDiff = _mouseHitX - mouseX;
                  double diffTime = GetDiffTimeFromX(xDiff);
                  ZoomByDiff(diffTime);

                  this.CaptureMouse();
                  e.Handled = true;
               }
               break;
         }
      }

      protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
      {
         ScrollState = ScrollState.ZoomingEnd;

         _isDragging = false;

         // release mouse capture
         if (IsMouseCaptured)
         {
            ReleaseMouseCapture();
            e.Handled = true;
         }
      }

      #endregion

      /// <summary>
      /// The upper boundary is RangeEnd, or RangeStart plus MaxTimeSpanOverride when that is set.
      /// </summary>
      private void InitZoom(double visibleStartValue, double visibleSpanValue, double anchorValue, bool bForceKeepAnchor = false)
      {
         double maxRangeSpan = double.IsNaN(MaxTimeSpanOverride) ? RangeEnd : RangeStart + MaxTimeSpanOverride;
         _zoomCalculator.SetBoundaries(RangeStart, maxRangeSpan, MinTimeSpan);
         _zoomCalculator.PrepareZoom(visibleStartValue, visibleSpanValue, anchorValue, bForceKeepAnchor);
      }

      /// <summary>
      /// Linear example: with a range of 0..1000 and a width of 500, a 50 px move to the left gives
      /// diffTime 100; with a prepared span of 200 the factor is 300 / 200 = 1.5. With UseLogSteps,
      /// the span change comes from ZoomCalculator.CalcLogViewportSizeDiff instead. Nothing happens
      /// on an empty or inverted range.
      /// </summary>
      private void ZoomByDiff(double diffTime)
      {
         if (RangeEnd <= RangeStart)
         {
            return;
         }

         double diffFactor;
         if (UseLogSteps)
         {
            // logarithmically equalized steps
            double factor = _zoomCalculator.PreViewSpan + ZoomCalculator.CalcLogViewportSizeDiff(_zoomCalculator.PreViewSpan, diffTime, RangeEnd - RangeStart, MinTimeSpan, double.IsNaN(MaxTimeSpanOverride) ? RangeEnd - RangeStart : MaxTimeSpanOverride);
            diffFactor = factor / _zoomCalculator.PreViewSpan;
         }
         else
         {
            // linear steps
            double factor = _zoomCalculator.PreViewSpan + diffTime;
            diffFactor = factor / _zoomCalculator.PreViewSpan;
         }
         ZoomByFactor(diffFactor);
      }

      private void ZoomByFactor(double factor)
      {
         if (RangeEnd <= RangeStart)
         {
            return;
         }

         double startValue, spanValue;
         // The visible window changes only when the calculator reports success.
         if (_zoomCalculator.ZoomByFactor(factor, out startValue, out spanValue))
         {
            VisibleStartTime = startValue;
            VisibleTimespan = spanValue;
         }
      }

      private void DoZoomByWheel(int diff)
      {
         double anchorValue = (!double.IsNaN(ScrubberTime) && ScrubberTime >= VisibleStartTime && ScrubberTime <= VisibleEndTime) ? ScrubberTime : VisibleCenterTime;
         bool keepAnchor = false;
         InitZoom(VisibleStartTime, VisibleTimespan, anchorValue, keepAnchor);
         // 1.3 and 100/130 are reciprocals, so one step each way restores the span. A negative
         // diff widens the span.
         ZoomByFactor(diff < 0 ? 1.3 : (100.0 / 130.0));
      }

      public void DoZoom(int diff)
      {
         DoZoomByWheel(diff);
      }


      #region Methods for coordinate conversion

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

      protected override double GetDiffTimeFromX(double x)
      {
         if (ActualWidth > 0)
         {
            return x * (RangeEnd - RangeStart) / ActualWidth;
         }
         return 0;
      }

      #endregion

      private double _mouseHitX;
      private bool _isDragging;

      private ZoomCalculator _zoomCalculator;
   }
}
