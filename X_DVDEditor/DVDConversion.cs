using System;
using System.IO;
using Braveren.AppFramework;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.Editors.DVDEditorNS
{
	/// <summary>
	/// What the movie editor hands the DVD editor to make a disc of its movie (and the menu dropped
	/// with it, if any).
	/// </summary>
	public class CreateDVDFromSequence : ICreateDVDFromSequence
	{
		public ISequence Sequence { get; set; }
		public IDbObject InsertMenu { get; set; }
	}

	/// <summary>
	/// Turns a disc project into a movie project, for the movie editor to open: the movie of the
	/// disc's bucket is saved as a movie project of the disc's name in the temporary documents
	/// folder.
	/// </summary>
	public class ConvertDVDToSequence : IConvertDVDToSequence
	{
		public string Description
		{
			get { return "ConvertDVDToSequence"; }
		}

		/// <summary>
		/// Returns the movie project's path; null when the disc project can't be opened or the
		/// movie can't be saved.
		/// </summary>
		public string SaveAsSequenceProject(string dvdProjectPath)
		{
			IDocumentManager dm = PublicInterface.Get<IDocumentManager>();
			IFolderSettingsInspectorControlPanelModel folders = PublicInterface.Get<IFolderSettingsInspectorControlPanelModel>();
			if (dm == null || folders == null)
				return null;

			uint dvdDocumentId = dm.OpenDocument(dvdProjectPath, false);
			if (dm.GetDocument(dvdDocumentId) == null)
				return null;
			uint movieDocumentId = dm.CopyAsSequenceDocument(dvdDocumentId);
			dm.CloseDocument(dvdDocumentId);

			// "Trip.Disc.axp" becomes "Trip.Movie.axp" (numbered when that name is taken).
			string name = Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(dvdProjectPath));
			string moviePath = FileUtil.AutonameFile(Path.Combine(folders.TempDocumentsFolder, name + ProjectFileTypes.ProjectFileTypeExtended));
			bool saved = dm.SaveDocument(movieDocumentId, moviePath, false, false, true);
			dm.CloseDocument(movieDocumentId);
			return saved ? moviePath : null;
		}
	}
}
