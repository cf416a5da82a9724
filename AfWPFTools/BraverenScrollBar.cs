using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// The scroll bar of BraverenScrollViewer. While the thumb is dragged it shows
    /// AutoToolTipContent in a tooltip at AutoToolTipPlacement (None shows nothing).
    /// </summary>
    public class BraverenScrollBar : ScrollBar
    {
        public static readonly DependencyProperty AutoToolTipPlacementProperty =
            DependencyProperty.Register("AutoToolTipPlacement", typeof(AutoToolTipPlacement), typeof(BraverenScrollBar),
                new FrameworkPropertyMetadata(AutoToolTipPlacement.None));

        public static readonly DependencyProperty AutoToolTipContentProperty =
            DependencyProperty.Register("AutoToolTipContent", typeof(object), typeof(BraverenScrollBar),
                new FrameworkPropertyMetadata(null));

        private ToolTip _autoToolTip;

        public AutoToolTipPlacement AutoToolTipPlacement
        {
            get { return (AutoToolTipPlacement)GetValue(AutoToolTipPlacementProperty); }
            set { SetValue(AutoToolTipPlacementProperty, value); }
        }

        public object AutoToolTipContent
        {
            get { return GetValue(AutoToolTipContentProperty); }
            set { SetValue(AutoToolTipContentProperty, value); }
        }

        public BraverenScrollBar()
        {
            AddHandler(Thumb.DragStartedEvent, new DragStartedEventHandler(OnThumbDragStarted));
            AddHandler(Thumb.DragCompletedEvent, new DragCompletedEventHandler(OnThumbDragCompleted));
        }

        private void OnThumbDragStarted(object sender, DragStartedEventArgs e)
        {
            if (AutoToolTipPlacement == AutoToolTipPlacement.None || Track == null || Track.Thumb == null)
            {
                return;
            }

            if (_autoToolTip == null)
            {
                _autoToolTip = new ToolTip();
            }
            _autoToolTip.Content = AutoToolTipContent;
            _autoToolTip.PlacementTarget = Track.Thumb;
            _autoToolTip.Placement = AutoToolTipPlacement == AutoToolTipPlacement.TopLeft
                ? (Orientation == Orientation.Horizontal ? PlacementMode.Top : PlacementMode.Left)
                : (Orientation == Orientation.Horizontal ? PlacementMode.Bottom : PlacementMode.Right);
            _autoToolTip.IsOpen = true;
        }

        private void OnThumbDragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (_autoToolTip != null)
            {
                _autoToolTip.IsOpen = false;
            }
        }
    }
}
