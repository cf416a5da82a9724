using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Braveren.AppFramework.WPF;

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
        /// A key pressed in the gesture box becomes the new gesture: the command takes the event
        /// as an event trigger hands it on.
        /// </summary>
        private void OnNewGestureKeyDown(object sender, KeyEventArgs e)
        {
            KeyboardControlPanelModel model = DataContext as KeyboardControlPanelModel;
            EventCommandParameter<object, RoutedEventArgs> parameter = new EventCommandParameter<object, RoutedEventArgs>(null, sender, e.RoutedEvent, e);
            if (model != null && model.ModifyNewGestureCommand.CanExecute(parameter))
            {
                model.ModifyNewGestureCommand.Execute(parameter);
            }
            e.Handled = true;
        }
    }
}
