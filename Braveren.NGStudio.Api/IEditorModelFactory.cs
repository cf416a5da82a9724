/*
 * Declares a factory that builds an editor for a data object and hint under a parent command
 * sequence. It ranks how well it fits that data and says whether it opens when the data is added
 * or from a context menu.
 */
namespace Braveren.NGStudio.Api
{
	public interface IEditorModelFactory
	{
		IEditorModel Create(object objData, string Hint, AppFramework.ICommandSequence ParentCommandSequence);
		EditorModelRanking GetRanking(object objData, string Hint);
		bool CanOpenWhenAdded(object objData, string Hint);
		bool CanOpenFromContextMenu(object objData, string Hint);
		string EditorName { get; }
		string DataName { get; }
	}
}
