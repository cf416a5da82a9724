/*
 * Builds the clip editor control from its markup and subscribes the handler that ends effect
 * library grip drags when mouse capture is lost.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;

using Braveren.NGStudio.EditorComponents.Util;

namespace MediaEditor
{
	/// <summary>
	/// Interaction logic for ClipEditorV.xaml
	/// </summary>
	public partial class ClipEditorVControl
	{
		public ClipEditorVControl()
		{
			InitializeComponent();
			LostMouseCapture	+= new MouseEventHandler(ClipEditorVControl_LostMouseCapture);
		}
	}
}
