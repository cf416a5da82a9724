/*
 * Code-behind for an image clip editor control that logs its load and unload events to the debug
 * output and places the HeadsUp element when the control and its main canvas load.
 */
using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;

namespace MediaEditor
{
	/// <summary>
    /// Interaction logic for ClipEditorImg.xaml
    /// </summary>
	public partial class ClipEditorImgControl : UserControl
	{
		public ClipEditorImgControl()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// When document is loaded for first time, set HeadsUpDisplay's position
		/// </summary>
		void OnLoaded(object sender, RoutedEventArgs e)
		{
			ResDebug.wPrintf(RD.User, RD.UIMessage, "ClipEditorImgControl::OnLoaded\n");

			// The control's own load places the heads-up with 10.0, while the canvas load handler
			// below uses 30.0.
			HeadsUp.InitPosition(10.0);
		}

		void OnUnloaded(object sender, RoutedEventArgs e)
		{
			ResDebug.wPrintf(RD.User, RD.UIMessage, "ClipEditorImgControl::OnUnloaded\n");
		}

		void MainCanvasLoaded(object sender, RoutedEventArgs args)
		{
			HeadsUp.InitPosition(30.0);
		}

		void EffectLib_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{

		}
	}
}
