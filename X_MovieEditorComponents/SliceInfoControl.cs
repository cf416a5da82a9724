/*
 * Draws a one-pixel vertical line at the scrubber's time across the full height of the control. It
 * redraws whenever the scrubber time, the visible start time or the visible time span changes. The
 * constructor turns hit testing off, so mouse input goes to the controls beneath it.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Marks across the tracks where a slice would cut: the scrubber's position in the visible
    /// time window.
    /// </summary>
    public class SliceInfoControl : BasicScrollControl
    {
        public SliceInfoControl()
        {
            IsHitTestVisible = false;
        }

        protected override void OnSequenceModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnSequenceModelPropertyChanged(sender, e);
            if (e.PropertyName == "ScrubberTime")
                InvalidateVisual();
        }

        protected override void OnStartTimeChanged()
        {
            base.OnStartTimeChanged();
            InvalidateVisual();
        }

        protected override void OnTimeSpanChanged()
        {
            base.OnTimeSpanChanged();
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (SequenceModel == null)
                return;
            double x = GetXFromTime(SequenceModel.ScrubberTime);
            // The line is drawn only while the scrubber lies within the control's width; a
            // scrubber scrolled out of the visible window draws nothing.
            if (x >= 0 && x <= ActualWidth)
                drawingContext.DrawLine(new Pen(ClipSelectionBrush, 1), new Point(x, 0), new Point(x, ActualHeight));
        }
    }
}
