using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework.WPF;

namespace MontageEditor
{
	/// <summary>
	/// The montage editor's element (MontageEditorControl.xaml); MontageEditorView fills its hosts
	/// with the nested views and passes the section edits of TimelinePanel on to the model.
	/// </summary>
	public partial class MontageEditorControl : UserControl
	{
		public MontageEditorControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The view showing this element, while it is initialised.
		/// </summary>
		public IView View { get; set; }

		public Grid InlayGrid
		{
			get { return Resources["InlayGrid"] as Grid; }
		}

		public Grid InlayGrid_DisabledOverlay
		{
			get { return Resources["InlayGrid_DisabledOverlay"] as Grid; }
		}

		private void OnPreviousDropZones(object sender, RoutedEventArgs e)
		{
			DropZoneScroller.LineLeft();
		}

		private void OnNextDropZones(object sender, RoutedEventArgs e)
		{
			DropZoneScroller.LineRight();
		}
	}
}
