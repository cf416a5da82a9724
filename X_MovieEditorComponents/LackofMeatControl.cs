/*
 * Paints warning bars at the left and right edges of its area from four widths and one brush, and
 * takes no mouse input. A change to any width, or to the render size, invalidates the visual, and
 * OnRender redraws both sides. On each side, the overlap of the transition and shortage widths
 * becomes a lower-half strip at the edge. Any shortage beyond the transition width becomes a
 * full-height bar just inside that strip.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class LackofMeatControl : FrameworkElement
    {
        /// <summary>
        /// Defaults to red and has no change callback, so assigning a new brush by itself does not
        /// call UpdateVisual.
        /// </summary>
        public static readonly DependencyProperty LackofMeetBrushProperty =
            DependencyProperty.Register("LackofMeatBrush", typeof(Brush), typeof(LackofMeatControl), new UIPropertyMetadata(Brushes.Red));

        /// <summary>
        /// The four widths default to 0 and share OnChanged, so setting any of them schedules a
        /// redraw.
        /// </summary>
        public static readonly DependencyProperty LeftTransitionWidthProperty =
            DependencyProperty.Register("LeftTransitionWidth", typeof(double), typeof(LackofMeatControl), new UIPropertyMetadata(0.0, OnChanged));

        public static readonly DependencyProperty LeftLackofMeatWidthProperty =
            DependencyProperty.Register("LeftLackofMeatWidth", typeof(double), typeof(LackofMeatControl), new UIPropertyMetadata(0.0, OnChanged));

        public static readonly DependencyProperty RightTransitionWidthProperty =
            DependencyProperty.Register("RightTransitionWidth", typeof(double), typeof(LackofMeatControl), new UIPropertyMetadata(0.0, OnChanged));

        public static readonly DependencyProperty RightLackofMeatWidthProperty =
            DependencyProperty.Register("RightLackofMeatWidth", typeof(double), typeof(LackofMeatControl), new UIPropertyMetadata(0.0, OnChanged));

        public LackofMeatControl()
        {
            // Makes clicks pass through this overlay to the elements beneath it.
            IsHitTestVisible = false;
        }

        public Brush LackofMeatBrush
        {
            get
            {
                return (Brush)GetValue(LackofMeetBrushProperty);
            }
            set
            {
                SetValue(LackofMeetBrushProperty, value);
            }
        }

        public double LeftTransitionWidth
        {
            get
            {
                return (double)GetValue(LeftTransitionWidthProperty);
            }
            set
            {
                SetValue(LeftTransitionWidthProperty, value);
            }
        }

        public double LeftLackofMeatWidth
        {
            get
            {
                return (double)GetValue(LeftLackofMeatWidthProperty);
            }
            set
            {
                SetValue(LeftLackofMeatWidthProperty, value);
            }
        }

        public double RightTransitionWidth
        {
            get
            {
                return (double)GetValue(RightTransitionWidthProperty);
            }
            set
            {
                SetValue(RightTransitionWidthProperty, value);
            }
        }

        public double RightLackofMeatWidth
        {
            get
            {
                return (double)GetValue(RightLackofMeatWidthProperty);
            }
            set
            {
                SetValue(RightLackofMeatWidthProperty, value);
            }
        }

        private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // d is a LackofMeatControl or a subclass, because OnChanged is only registered on
            // properties owned by this type.
            var control = d as LackofMeatControl;
            control.UpdateVisual();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            UpdateVisual();
        }

        private void UpdateVisual()
        {
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            // Half the actual height, used both as the top offset and as the height of the
            // transition strips, so they fill the lower half.
            double height = ActualHeight / 2;
            // The transition strip is as wide as the smaller left width. For example, transition
            // 30 and shortage 50 give a 30-wide lower strip, and the branch below adds a
            // full-height bar from 30 to 50.
            double width = System.Math.Min(LeftLackofMeatWidth, LeftTransitionWidth);

            // transition warning
            if (width > 0)
            {
                dc.DrawRectangle(LackofMeatBrush, null, new Rect(0, height, width, height));
            }
            // lack of meat warning
            if (LeftLackofMeatWidth > LeftTransitionWidth)
            {
                // The full-height bar starts where the transition width ends and covers only the
                // shortage beyond it.
                dc.DrawRectangle(LackofMeatBrush, null, new Rect(LeftTransitionWidth, 0, LeftLackofMeatWidth - LeftTransitionWidth, ActualHeight));
            }

            width = System.Math.Min(RightLackofMeatWidth, RightTransitionWidth);
            // transition warning
            if (width > 0)
            {
                // Mirror of the left strip, anchored to the right edge by starting at ActualWidth
                // - width.
                dc.DrawRectangle(LackofMeatBrush, null, new Rect(ActualWidth - width, height, width, height));
            }
            // lack of meat warning
            if (RightLackofMeatWidth > RightTransitionWidth)
            {
                // x works out to ActualWidth - RightLackofMeatWidth. For example, width 200,
                // transition 30 and shortage 50 give a bar from 150 to 170, just left of the
                // transition region.
                dc.DrawRectangle(LackofMeatBrush, null, new Rect(ActualWidth - RightTransitionWidth - (RightLackofMeatWidth - RightTransitionWidth), 0, RightLackofMeatWidth - RightTransitionWidth, ActualHeight));
            }
        }
    }
}
