namespace Braveren.NGStudio.Api
{
	/// <summary>
	/// The view of an IEditorBottomBarModel.
	/// </summary>
	public interface IEditorBottomBarView : Braveren.AppFramework.WPF.IView
	{
	}
}
