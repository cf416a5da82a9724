/*
 * Code-behind only loads the control's XAML layout through InitializeComponent.
 */
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.DVDEditorComponents
{
	public partial class SceneSelModifyMenuViewControl : UserControl
	{
		public SceneSelModifyMenuViewControl()
		{
			InitializeComponent();
		}
	}
}
