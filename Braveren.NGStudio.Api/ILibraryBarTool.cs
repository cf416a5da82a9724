using System.Windows.Controls;
using System.Collections.Generic;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.Api
{
	/// <summary>
	/// Tool that opens inside the library bar for the selected library objects.
	/// </summary>
	public interface ILibraryBarTool
	{
		string Label { get; }
		string Description { get; }
		double Height { get; }

		IEnumerable<LibraryToolAction> ToolActions { get; }

		// return false if Tool cannot open for selected DbObject(s)
		bool OnCanOpen(IList<IDbObject> dbObjects, bool showMessageIfUnable);

		// called after previous OnCanOpen returned 'true'
		// should create new UI stuff in target canvas (size will be the available space)
		// will be called even if there would be enough space on the library bar to show the tool
		void OnOpening(Border container,IList<IDbObject> dbObjects);
		
		/// <summary>
		/// Called when an editor is activated while the tool is open.
		/// </summary>
		void OnActivatingEditor(IEditorModel editor);

		// called before a tool is removed from the libarybar
		void OnClose();

		/// <summary>
		/// callback that actions was chosen. Id is specified in each LibraryToolAction
		/// </summary>
		/// <param name="actionId"></param>
		void OnAction(int actionId);

		/// <summary>
		/// Raised when the tool asks the bar to close it.
		/// </summary>
		event System.EventHandler NeedClose;
	}
}
