/*
 * Declares the model for an editor's bottom bar. Initialize takes the owning editor. The model
 * holds pan/zoom, context navigation and library models, plus a caption whose changes are
 * announced with the new string through CaptionChanged. Elements is a settable
 * EditorBottomBarElements value. Every button, whether OK, cancel, info, rotate, full screen or a
 * split layout, is a replaceable StateModelCommand.
 */
using Braveren.AppFramework;

namespace Braveren.NGStudio.Api
{
	public interface IEditorBottomBarModel : Braveren.AppFramework.WPF.IModel, IPublicInterface
	{
		void Initialize(IEditorModel ownerModel);
			
		IPanZoomModel PanZoomModel { get; set; }
		Braveren.AppFramework.WPF.IModel ContextNavigationModel { get; set; }
		IRichLibraryModel LibraryModel { get; set; }

		EditorBottomBarElements Elements { get; set; }
		string Caption { get; set; }

		event System.Action<string> CaptionChanged;
		
		Braveren.AppFramework.WPF.StateModelCommand OkCommand { get; set; }
		Braveren.AppFramework.WPF.StateModelCommand CancelCommand { get; set; }
		Braveren.AppFramework.WPF.StateModelCommand InfoCommand { get; set; }
		Braveren.AppFramework.WPF.StateModelCommand RotateLeftCommand { get; set; }
		Braveren.AppFramework.WPF.StateModelCommand RotateRightCommand { get; set; }
		Braveren.AppFramework.WPF.StateModelCommand FullScreenCommand { get; set; }
		Braveren.AppFramework.WPF.StateModelCommand SplitCommand { get; set; }
		Braveren.AppFramework.WPF.StateModelCommand SplitVertical2WindowsCommand { get; set; }
		Braveren.AppFramework.WPF.StateModelCommand SplitHorizontal2WindowsCommand { get; set; }
	}
}
