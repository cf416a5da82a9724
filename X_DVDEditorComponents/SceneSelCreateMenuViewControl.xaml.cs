/*
 * Loads the view's XAML; the code-behind has no other behaviour.
 */
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.DVDEditorComponents
{
	public partial class SceneSelCreateMenuViewControl : UserControl
	{
		public SceneSelCreateMenuViewControl()
		{
			InitializeComponent();
		}
	}
}
