using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// A slider that, while its thumb is dragged, shows AutoToolTipContent (not the bare value) in a
    /// tooltip above the thumb.
    /// </summary>
    public class BraverenSlider : Slider
    {
        public static readonly DependencyProperty AutoToolTipContentProperty =
            DependencyProperty.Register("AutoToolTipContent", typeof(object), typeof(BraverenSlider),
                new FrameworkPropertyMetadata(null, OnAutoToolTipContentChanged));

        private ToolTip _autoToolTip;

        public object AutoToolTipContent
        {
            get { return GetValue(AutoToolTipContentProperty); }
            set { SetValue(AutoToolTipContentProperty, value); }
        }

        private static void OnAutoToolTipContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var slider = (BraverenSlider)d;
            if (slider._autoToolTip != null)
                slider._autoToolTip.Content = e.NewValue;
        }

        protected override void OnThumbDragStarted(DragStartedEventArgs e)
        {
            base.OnThumbDragStarted(e);
            if (_autoToolTip == null)
                _autoToolTip = new ToolTip();
            _autoToolTip.Content = AutoToolTipContent;
            _autoToolTip.PlacementTarget = e.OriginalSource as UIElement;
            _autoToolTip.Placement = Orientation == Orientation.Horizontal ? PlacementMode.Top : PlacementMode.Left;
            _autoToolTip.IsOpen = true;
        }

        protected override void OnThumbDragCompleted(DragCompletedEventArgs e)
        {
            base.OnThumbDragCompleted(e);
            if (_autoToolTip != null)
                _autoToolTip.IsOpen = false;
        }
    }
}
