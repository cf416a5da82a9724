/*
 * Code-behind for a WPF user control; its constructor only loads the control's XAML-defined
 * content through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using Braveren.NGStudio.EditorComponents;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents
{
	/// <summary>
	/// Interaction logic for PanZoomViewControl.xaml
	/// </summary>
	public partial class PanZoomViewControl : UserControl
	{
		public PanZoomViewControl()
		{
			this.InitializeComponent();
		}
	}
}
