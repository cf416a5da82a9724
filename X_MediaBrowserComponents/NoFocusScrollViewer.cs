using System.Windows.Input;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    // This class modifies the default ScrollViewer behavior to allow
    // asset inspector to receive key events when inside a ScrollViewer.
    internal class NoFocusScrollViewer : System.Windows.Controls.ScrollViewer
    {
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Set the Handled flag to false to prevent capture.
            base.OnMouseLeftButtonDown(e);
            // Clearing Handled after the base call lets the click keep routing, so the
            // ScrollViewer does not keep the event and the inspector still gets key input.
            e.Handled = false;
        }
    }
} // end namespace
