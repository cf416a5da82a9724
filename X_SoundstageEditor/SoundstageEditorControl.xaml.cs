/*
 * Hosts the soundstage editor's UI and asks the user for a song's name when the model's Save As
 * needs one, writing the dialog's outcome back into the event's arguments.
 */
using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.Editors.SoundstageEditor
{
    public partial class SoundstageEditorControl : UserControl
    {
        public SoundstageEditorControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Asks for the song's name in a small dialog, starting from the suggested one.
        /// </summary>
        internal static void OnSaveAsNameRequest(object sender, NameRequestEventArgs e)
        {
            TextBox name = new TextBox { Text = e.Name, MinWidth = 240, Margin = new Thickness(8) };
            Button ok = new Button { Content = StringTranslator.GetString("SoundStage.SoundstageEditor.OK"), IsDefault = true, Margin = new Thickness(8) };
            Window dialog = new Window
            {
                Title = StringTranslator.GetString("SoundStage.SoundstageEditor.SaveAs"),
                Content = new StackPanel { Children = { name, ok } },
                SizeToContent = SizeToContent.WidthAndHeight,
                Owner = Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };
            // Only OK sets DialogResult to true, and closing the window otherwise makes ShowDialog
            // return false, so Result true means the user confirmed.
            ok.Click += (s, a) => dialog.DialogResult = true;
            e.Result = dialog.ShowDialog();
            // Name is written back even when Result is not true, so the requester has to check
            // Result before using it.
            e.Name = name.Text;
        }
    }
}
