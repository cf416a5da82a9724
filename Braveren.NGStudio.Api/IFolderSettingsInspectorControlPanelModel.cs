/*
 * Declares folder settings for movie, DVD, title, render, menu and restore files. Most folders are
 * read-write. The temp and default document folders and every default file name are read-only.
 * SaveChanges and DeleteRenderFiles are the two actions.
 */
using Braveren.AppFramework;

namespace Braveren.NGStudio.Api
{
	public interface IFolderSettingsInspectorControlPanelModel : IPublicInterface
	{
		void DeleteRenderFiles();

		string TempDocumentsFolder { get; }

		string DefaultDocumentsFolder { get; }

		string MovieDocumentsFolder { get; set; }
		string MovieDocumentDefaultName { get; }

		string DvdDocumentsFolder { get; set; }

		string TitleFilesFolder { get; set; }
		string TitleFileDefaultName { get; }

		string RenderFilesFolder { get; set; }

		string MenuFilesFolder { get; set; }
		string MenuFileDefaultName { get; }

		string RestoreProjectFolder { get; set; }

		void SaveChanges();
	}
}
