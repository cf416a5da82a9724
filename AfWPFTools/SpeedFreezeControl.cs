/*
 * Freezes the displayed content by swapping it for a rectangle painted with a VisualBrush of that
 * content. Clearing FreezeLayout swaps the real element back. While frozen, the content is pinned
 * to a fixed width and height, and the control's Content is only the rectangle.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Braveren.AppFramework.WPF
{
    public class SpeedFreezeControl : UserControl
    {
        public static readonly DependencyProperty FreezeLayoutProperty =
          DependencyProperty.Register("FreezeLayout",
                                      typeof(bool),
                                      typeof(SpeedFreezeControl),
                                      new UIPropertyMetadata(false, OnFreezeLayoutChanged));
        public SpeedFreezeControl()
        {
            this._freezeRect = new Rectangle();
            // The red fill is replaced by the brush before the rectangle is ever set as content.
            this._freezeRect.Fill = Brushes.Red;
            this._freezeBrush = new VisualBrush();
        }

        public bool FreezeLayout
        {
            get { return (bool)GetValue(FreezeLayoutProperty); }
            set { SetValue(FreezeLayoutProperty, value); }
        }

        private static void OnFreezeLayoutChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as SpeedFreezeControl).OnFreezeLayoutChanged((bool)e.NewValue);
        }
        private void OnFreezeLayoutChanged(bool value)
        {
            // _freezed mirrors the last applied value, so applying the same value again does
            // nothing.
            if(this._freezed != value)
            {
                this._freezed = value;
                if(value)
                {
                    // Only FrameworkElement content is frozen; for other content nothing is
                    // swapped, though the state is still recorded as frozen.
                    if(this.Content is FrameworkElement)
                    {
                        FrameworkElement element = this.Content as FrameworkElement;
                        // An explicit Width wins; with Width unset (NaN) the rendered ActualWidth
                        // is used. For example, Width unset and ActualWidth 300 gives the content
                        // a Width of 300, so the snapshot keeps the size shown at freeze time.
                        if(!double.IsNaN(this.Width))
                        {
                            element.Width = this.Width;
                        }
                        else
                        {
                            element.Width = this.ActualWidth;
                        }
                        if (!double.IsNaN(this.Height))
                        {
                            element.Height= this.Height;
                        }
                        else
                        {
                            element.Height = this.ActualHeight;
                        }
                        this._freezeBrush.Visual = element;
                        this._freezeRect.Fill = this._freezeBrush;
                        this._freezeContent = element;
                        // The real element is kept in _freezeContent so unfreezing can restore it.
                        this.Content = this._freezeRect;
                    }
                }
                else
                {
                    // Restores only if the rectangle is still the content; content set while
                    // frozen stays in place.
                    if(this.Content == this._freezeRect)
                    {
                        this.Content = this._freezeContent;
                    }
                }
            }
        }

        private Rectangle _freezeRect;
        private FrameworkElement _freezeContent;
        private VisualBrush _freezeBrush;
        private bool _freezed;
    }
}
