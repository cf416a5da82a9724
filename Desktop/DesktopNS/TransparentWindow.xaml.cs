using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Braveren.TaltaNia;
using Braveren.AppFramework;
using Braveren.NGStudio.Api;

namespace DesktopNS
{
    public partial class TransparentWindow : Window
    {
        bool dragging = false;
        private Point _mousePoint;

        public TransparentWindow()
        {
            InitializeComponent();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Stored relative to the window, so each move shifts the window by the cursor's offset
            // from the grab point.
            _mousePoint = e.GetPosition(this);
            dragging = true;
            CaptureMouse();
        }

        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            // Only a button-down inside this window starts a drag, and button-up ends it; the
            // mouse is captured, so a release outside the window still ends the drag.
            if (dragging == true)
			{
                // Get the position of the mouse relative to the window
                Point mousePoint = e.GetPosition(this);

                // Change the position of the window
                Left = Left + mousePoint.X - _mousePoint.X;
                Top = Top + mousePoint.Y - _mousePoint.Y;

                e.Handled = true;
            }
        }

        private void Window_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            dragging = false;
            ReleaseMouseCapture();
        }
 
        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
