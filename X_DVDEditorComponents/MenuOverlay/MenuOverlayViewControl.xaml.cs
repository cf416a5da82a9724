/*
 * Forwards the overlay's size changes, mouse moves, mouse leaving and list selection to the
 * MenuOverlayModel held in the DataContext. Each handler does nothing while the DataContext is not
 * that model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Braveren.NGStudio.EditorComponents.DVDEditorComponents
{
    /// <summary>
    /// The menu overlay: tells its model its size and where the mouse is, and selects the button
    /// clicked.
    /// </summary>
    public partial class MenuOverlayViewControl : UserControl
    {
        public MenuOverlayViewControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This is read again on each event, so a DataContext replaced later is picked up. It is
        /// null when the DataContext is anything else.
        /// </summary>
        private MenuOverlayModel MyModel
        {
            get { return DataContext as MenuOverlayModel; }
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (MyModel != null)
            {
                MyModel.UpdateOverlaySizeCommand(e.NewSize);
            }
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (MyModel != null)
            {
                // The position is measured from this control's top-left corner.
                MyModel.UpdateOverlayMousePosition(e.GetPosition(this));
            }
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            if (MyModel != null)
            {
                MyModel.ClearIsMouseInRect();
            }
        }

        private void OnButtonSelected(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection, or one holding something other than an overlay item, is not
            // passed on.
            IOverlayInfoItem item = buttonList.SelectedItem as IOverlayInfoItem;
            if (MyModel != null && item != null)
            {
                MyModel.SelectButtonCommand(item);
            }
        }
    }
}
