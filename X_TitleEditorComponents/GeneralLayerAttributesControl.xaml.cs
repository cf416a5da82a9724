/*
 * Code-behind for a user control whose constructor only loads its XAML layout, with no state or
 * logic of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
	/// <summary>
	/// Interaction logic for GeneralLayerAttributesControl.xaml
	/// </summary>
	public partial class GeneralLayerAttributesControl : UserControl
	{
		public GeneralLayerAttributesControl()
		{
			InitializeComponent();
		}
	}
}
