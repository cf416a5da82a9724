/*
 * Three-way save prompt (Save, Don't Save, Cancel) with an optional second step that asks for a
 * project name. The two command handlers record the choice in WasCanceled and DoSave before
 * closing. Any other close leaves WasCanceled at its initial value of true. Callers read the
 * result after ShowDialog returns.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Braveren.AppFramework.WPF;
using LightboxNS;

namespace SaveDialogNS
{
    /// <summary>
    /// Interaction logic for SaveDialog.xaml
    /// </summary>
    public partial class SaveDialog : Lightbox
    {
        public SaveDialog(bool askUserIfTheyWantToSave, string currentName, bool askForSaveName)
        {
            // The window handles both routed commands itself, so any control bound to SaveCommand
            // or DontSaveCommand reaches these handlers.
            this.CommandBindings.Add(new CommandBinding(SaveCommand, HandleSaveCommand));
            this.CommandBindings.Add(new CommandBinding(DontSaveCommand, HandleDontSaveCommand));

            InitializeComponent();

            // Give the focus to whichever button is the default one
            if (this.Save.IsDefault == true)
                this.Save.Focus();
            else if (this.DontSave.IsDefault == true)
                this.DontSave.Focus();
            else if (this.Cancel.IsDefault == true)
                this.Cancel.Focus();

            _saveName        = currentName;
            _askForSaveName  = askForSaveName;

            TextBlock.Text  = StringTranslator.GetString("ElromexTools.SaveQuestion") + " " + currentName + "?";

            // Check if we are supposed to ask for a name as well
            if (askForSaveName == true)
                ProceedToAskingForName();
        }

        /// <summary>
        /// Starts true, so any close not made through the two command handlers counts as a
        /// cancellation.
        /// </summary>
        bool _wasCanceled = true;
        public bool WasCanceled { get { return _wasCanceled; } }

        /// <summary>
        /// Only meaningful when WasCanceled is false; Don't Save sets it to false.
        /// </summary>
        bool _doSave = true;
        public bool DoSave { get { return _doSave; } }

        bool _askForSaveName;
        string _saveName;

        public string SaveName { get { return _saveName; } }

        /// <summary>
        /// Hides Don't Save and shows the name box. WasCanceled is reset, so the dialog counts as
        /// cancelled until Save is pressed with a name.
        /// </summary>
        void ProceedToAskingForName ()
        {
            DontSave.Visibility = Visibility.Collapsed;

            TextBlock.Text = "Please enter a name for the project:";

            TextBox.Visibility = Visibility.Visible;
            TextBox.Focus ();

            _wasCanceled = true;
        }


        public static readonly RoutedCommand SaveCommand = new RoutedCommand();
        public static readonly RoutedCommand DontSaveCommand = new RoutedCommand();

        void HandleSaveCommand(object sender, ExecutedRoutedEventArgs e)
        {
            _wasCanceled = false;

            // With name entry on, a first Save while the text box is hidden only reveals it, and
            // Save with an empty name keeps the dialog open.
            _doSave = true;
            e.Handled = true;

            // If we need to ask for a name and it is not provided, proceed to ask for it instead of closing the dialog
            if(_askForSaveName == true)
                if (TextBox.Visibility == Visibility.Collapsed || TextBox.Text ==  "")
                {
                    ProceedToAskingForName ();
                    return;
                }


            // Now close the dialog but first record the name from the text box
            if(_askForSaveName == true)
                _saveName = TextBox.Text;

            this.Close();
        }

        void HandleDontSaveCommand(object sender, ExecutedRoutedEventArgs e)
        {
            _wasCanceled = false;

            _doSave = false;
            e.Handled = true;
            this.Close();
        }

        private void PART_WindowCaption_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _dragging = true;
        }

        private void PART_WindowCaption_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _dragging = false;
        }
	    /// <summary>
	    /// Set by a left press on the caption. OnMouseLeftButtonDown clears it instead of calling
	    /// the base handler, so one such press skips the base handling.
	    /// </summary>
	    bool _dragging;

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (_dragging)
            {
                _dragging = !_dragging;
            } else {
                base.OnMouseLeftButtonDown(e);
            }
        }
    }
}
