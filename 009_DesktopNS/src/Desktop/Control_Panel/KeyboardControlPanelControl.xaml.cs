using System.Windows.Controls;
using System.Windows.Input;

namespace Desktop.Control_Panel
{
    /// <summary>
    /// The keyboard settings page: the commands, the gestures of the selected one, and the new
    /// gesture typed into the gesture box.
    /// </summary>
    public partial class KeyboardControlPanelControl : UserControl
    {
        public KeyboardControlPanelControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A key pressed in the gesture box becomes the new gesture.
        /// </summary>
        private void OnNewGestureKeyDown(object sender, KeyEventArgs e)
        {
            KeyboardControlPanelModel model = DataContext as KeyboardControlPanelModel;
            if (model != null && model.ModifyNewGestureCommand.CanExecute(e))
            {
                model.ModifyNewGestureCommand.Execute(e);
            }
            e.Handled = true;
        }
    }
}
