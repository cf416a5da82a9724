/*
 * Code-behind for the voice-over control. When the file-name box loses keyboard focus while empty,
 * it asks the VoiceOverView in DataContext to set its default file name.
 */
using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class VoiceOverControl : UserControl
    {
        public VoiceOverControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The event fires on both gaining and losing focus; only the loss, with focus no longer
        /// inside the box, continues.
        /// </summary>
        private void NewFileNameTextBlockIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var textBox = sender as BraverenTextBox;
            if (textBox == null)
                return;

            if (textBox.IsKeyboardFocusWithin)
                return;

            // check whether user has entered something
            var voiceOverView = DataContext as VoiceOverView;
            // The text is read from the NewFileNameTextBlock field rather than from the sender.
            if (voiceOverView != null && string.IsNullOrEmpty(NewFileNameTextBlock.Text))
                voiceOverView.SetDefaultFileName();
        }
    }
}
