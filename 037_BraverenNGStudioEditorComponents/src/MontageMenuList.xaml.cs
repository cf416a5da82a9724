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
		/// The XAML declares no children, so the control renders empty until content is added
		/// elsewhere.
		/// </summary>
		public MontageMenuList()
		{
			InitializeComponent();
		}
	}
}
