/*
 * Code-behind for a list of editor lines, each row bound to an EditorLine. The close button shuts
 * down the nested editors of the line's first main document. Pressing a mouse button on the editor
 * element activates the line.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DesktopNS
{
	/// <summary>
	/// Interaction logic for EditingLineSelector.xaml
	/// </summary>
	public partial class EditingLineSelector : UserControl
	{

		public EditingLineSelector()
		{
			InitializeComponent();
		}

		private void btCloseEditor_Click(object sender, RoutedEventArgs e)
		{
		    var editorLine = (sender as FrameworkElement).DataContext as EditorLine;
            editorLine.MainDocument[0].ShutdownNestedEditors(editorLine.MainDocument[0].Model, true);
		}

        private void tbEditor_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var editorLine = (sender as FrameworkElement).DataContext as EditorLine;
            editorLine.Activate();
        }
	}
}
