using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    /// <summary>
    /// Asks for the name of a new tag (or collection): the prompt above a text box that starts
    /// with TagPrefix (e.g. "Trips/" for a sub-collection). OK, or Return, closes the window with
    /// DialogResult true when the name is a valid tag name; the name is then in Text.
    /// </summary>
    public class TagNameWindow : BraverenWindow
    {
        private readonly TextBox _textBox = new TextBox();

        public TagNameWindow(string prompt)
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;

            Button okButton = new Button { Content = "OK", IsDefault = true, HorizontalAlignment = HorizontalAlignment.Right, MinWidth = 60 };
            okButton.Click += (s, e) => Accept();
            Button cancelButton = new Button { Content = "Cancel", IsCancel = true, HorizontalAlignment = HorizontalAlignment.Right, MinWidth = 60 };

            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(okButton);
            buttons.Children.Add(cancelButton);

            StackPanel panel = new StackPanel { Margin = new Thickness(8), MinWidth = 240 };
            panel.Children.Add(new TextBlock { Text = prompt });
            panel.Children.Add(_textBox);
            panel.Children.Add(buttons);
            Content = panel;

            Loaded += (s, e) => { _textBox.Focus(); _textBox.CaretIndex = _textBox.Text.Length; };
        }

        public string TagPrefix
        {
            get { return _textBox.Text; }
            set { _textBox.Text = value ?? string.Empty; }
        }

        public string Text
        {
            get { return _textBox.Text; }
        }

        private void Accept()
        {
            string name = _textBox.Text;
            if (MediaBrowser.Tag.ValidateTagName(ref name) != TagValidationResult.Ok)
                return;
            _textBox.Text = name;
            DialogResult = true;
        }
    }

    /// <summary>
    /// The drag feedback of a tag: its label.
    /// </summary>
    public class TagDragFeedback : Label
    {
        public TagDragFeedback()
        {
            Height = 22;
            SetBinding(ContentProperty, new System.Windows.Data.Binding("Label"));
        }
    }
}
