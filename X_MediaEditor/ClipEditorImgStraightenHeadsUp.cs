/*
 * Connects a heads-up panel to an image presenter's straighten step. SetImagePresenter requires
 * the first user operation to be an ImageStraighten, binds the angle slider and text to its first
 * parameter, and keeps that operation's overlay. GridModeButtonClicked then switches the two
 * buttons and the overlay's grid mode together, doing nothing until an overlay is held.
 */
using System.Windows;
using System.Windows.Controls;

using Braveren.AppFramework.WPF;
using Braveren.AppFramework;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;

namespace MediaEditor
{
	/// <summary>
	/// Interaction logic for ClipEditorImgStraightenHeadsUp.xaml
	/// </summary>

	public partial class ClipEditorImgStraightenHeadsUp : UserControl
	{
		public ClipEditorImgStraightenHeadsUp()
		{
			this.InitializeComponent();
		}

		public bool SetImagePresenter( ImagePresenter IP )
		{
			// Earlier state is cleared first, so a null presenter or a non-straighten operation
			// leaves no old overlay for the buttons to change.
			_StraightenAdorner = null;
			this.AngleSlider.DataContext   = null;

			if ( IP == null )
				return false;

			ImageStraighten st = IP.MyModel.CurrentUserOperations[ 0 ] as ImageStraighten;

			if ( st == null )
				return false;

			ValuePropertyBag VPB = st.Parameters;

			// A direct cast, unlike the as-checks above, so a first parameter of another type
			// throws here.
			ValuePropertyDouble VPD = (ValuePropertyDouble) VPB[ 0 ];

			this.AngleSlider.DataContext = VPD;
			this.AngleText.DataContext   = VPD;

			_StraightenAdorner = IP.overlays[ st ] as StraightenFrame;

			if ( _StraightenAdorner != null )
			{
				// If the overlay is in neither mode, both buttons end up unchecked.
				this.bnGrid.State = (_StraightenAdorner.GridMode == StraightenFrameGridMode.StraightenFrameGrid     ) ? (int)StateButton.States.Checked : (int)StateButton.States.UnChecked;
				this.bnRuler.State= (_StraightenAdorner.GridMode == StraightenFrameGridMode.StraightenFrameRuler   ) ? (int)StateButton.States.Checked : (int)StateButton.States.UnChecked;
			}

			return true;
		}

		private void GridModeButtonClicked(object sender, RoutedEventArgs e)
		{
			if (_StraightenAdorner == null)
				return;

			if (sender == this.bnGrid)
			{
				this.bnGrid.State = (int)StateButton.States.Checked;
				this.bnRuler.State = (int)StateButton.States.UnChecked;

				_StraightenAdorner.GridMode = StraightenFrameGridMode.StraightenFrameGrid;
			}
			else if (sender == this.bnRuler)
			{
				this.bnGrid.State = (int)StateButton.States.UnChecked;
				this.bnRuler.State = (int)StateButton.States.Checked;

				_StraightenAdorner.GridMode = StraightenFrameGridMode.StraightenFrameRuler;
			}
		}

		private StraightenFrame _StraightenAdorner = null;
	}
}
