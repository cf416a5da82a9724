/*
 * Modal dialog for entering one line of text: on load it focuses the first control and selects the
 * existing text, and Return or the accept handler closes it with DialogResult true once the
 * optional validator passes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    /// <summary>
    /// Interaction logic for TextEntryWindow.xaml
    /// </summary>
    public partial class TextEntryWindow : BraverenWindow
    {
        public string Text
        {
            get { return textEdit.Text; }
            set { textEdit.Text = value; }
        }

        /// <summary>
        /// Optional check on the entered text; when null, any text is accepted.
        /// </summary>
        public Predicate<string> ValidateDelegate { get; set; }

        public TextEntryWindow()
        {
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            this.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
            textEdit.SelectAll();
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                OnTextAccepted(sender, e);
                // Marks the key handled so the Return press goes no further once acceptance has
                // run.
                e.Handled = true;
            }
        }

        private void OnTextAccepted(object sender, RoutedEventArgs e)
        {
            if (ValidateDelegate != null &&
                !ValidateDelegate(Text))
            {
                // Rejected text keeps the dialog open with DialogResult unset.
                return;
            }

            DialogResult = true;
            Close();
        }
    }
}
