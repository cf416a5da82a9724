/*
 * User control whose top grid lets the user drag the window that hosts it: pressing the left mouse
 * button there starts a window move.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    /// <summary>
    /// Interaction logic for RelinkMissingMediaControl.xaml
    /// </summary>
    public partial class RelinkMissingMediaControl : System.Windows.Controls.UserControl
    {
        public RelinkMissingMediaControl()
        {
            InitializeComponent();
        }

        private void OnTopGridMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // GetWindow returns null when the control is not hosted in a Window, and then no move
            // is started.
            Window window = Window.GetWindow(this);
            if (null != window)
            {
                window.DragMove();
            }
        }
    }
}
