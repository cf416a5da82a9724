using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	/// <summary>
	/// Interaction logic for MontageMenuList.xaml
	/// </summary>
	public partial class MontageMenuList
	{
		/// <summary>
		/// The list of a montage clip's drop zones in the clip menu's "paste into" submenu.
		/// </summary>
		public MontageMenuList()
		{
			InitializeComponent();
		}
	}
}
