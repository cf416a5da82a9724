using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.Api.Import;
using Braveren.NGStudio.Api.Import.ImportManagement;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio
{
	/// <summary>
	/// The import commands that the library, the first-time usage window and the desktop name
	/// (ImportCommands.xaml): each imports the files or the folder the user chooses through
	/// IMediaImportAccess, as the library does for dropped files, into the latest import
	/// collection and the collection it is given.
	/// </summary>
	public static class ImportCommands
	{
		/// <summary>
		/// Imports the media of a folder the user chooses (and of its folders); the parameter is the
		/// collection to import into, or null.
		/// </summary>
		public static readonly ModelCommand General = new ModelCommand(ExecuteGeneral, CanImport);

		/// <summary>
		/// Imports the files the user chooses, of the media types of the ImportCommandParameters.
		/// </summary>
		public static readonly ModelCommand Quick = new ModelCommand(ExecuteQuick, CanImport);

		/// <summary>
		/// Imports the file the parameter names.
		/// </summary>
		public static readonly ModelCommand ImportFile = new ModelCommand(parameter => Import(new[] { (string)parameter }, null),
			parameter => CanImport(parameter) && parameter is string);

		static bool CanImport(object parameter)
		{
			IMediaImportTracker tracker = PublicInterface.Get<IMediaImportTracker>();
			return PublicInterface.Get<IMediaImportAccess>() != null && (tracker == null || !tracker.IsImportActive);
		}

		static void ExecuteGeneral(object parameter)
		{
			FolderBrowserDialog dialog = new FolderBrowserDialog();
			if (dialog.ShowDialog() != DialogResult.OK)
				return;
			HashSet<string> extensions = Extensions(null);
			Import(Directory.EnumerateFiles(dialog.SelectedPath, "*", SearchOption.AllDirectories).Where(f => extensions.Contains(Path.GetExtension(f))),
				parameter as string);
		}

		static void ExecuteQuick(object parameter)
		{
			ImportCommandParameters importParameters = parameter as ImportCommandParameters ?? new ImportCommandParameters();
			Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
			dialog.Multiselect = true;
			string patterns = string.Join(";", Extensions(importParameters.AssetTypes).Select(e => "*" + e));
			dialog.Filter = patterns + "|" + patterns;
			if (dialog.ShowDialog() == true)
				Import(dialog.FileNames, importParameters.TargetCollection);
		}

		/// <summary>
		/// The extensions (with their dot, of any case) of the files of the asset types that can be
		/// imported; of all media when no types are given.
		/// </summary>
		internal static HashSet<string> Extensions(AssetTypeSet assetTypes)
		{
			IAssetTypeRegistry types = PublicInterface.Get<IAssetTypeRegistry>();
			AssetImportFileType fileTypes = 0;
			foreach (AssetImportFileType fileType in new[] { AssetImportFileType.Video, AssetImportFileType.Audio, AssetImportFileType.Picture })
				if (assetTypes == null || assetTypes.Contains(types.GetTypeIdByName(fileType.ToString())))
					fileTypes |= fileType;
			return new HashSet<string>(PublicInterface.Get<IMediaImportAccess>().GetSupportedFileExtensions(fileTypes), StringComparer.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Imports the files that are there in one job, into the latest import collection and the
		/// collection given (or none). With the importer's setting to ignore duplicates, a file
		/// the library holds already is left out. A file that can't be imported is skipped. The
		/// records imported are returned.
		/// </summary>
		internal static List<DbFileRecord> Import(IEnumerable<string> files, string targetCollection)
		{
			List<DbFileRecord> imported = new List<DbFileRecord>();
			IMediaImportAccess access = PublicInterface.Get<IMediaImportAccess>();
			IImporterInvisibleControlPanelModel settings = PublicInterface.Get<IImporterInvisibleControlPanelModel>();
			List<string> paths = files.Where(File.Exists).ToList();
			if (settings != null && settings.IgnoreDuplication == IgnoreDuplicationMode.YES)
				paths.RemoveAll(path => (access.IsFileAlreadyImported(path, false) & FileImportCheckResult.FileExists) != 0);
			if (paths.Count == 0)
				return imported;

			MediaImportJobSummary jobSummary = new MediaImportJobSummary();
			jobSummary.TotalFileCount = paths.Count;
			jobSummary.TotalByteCount = paths.Sum(path => new FileInfo(path).Length);
			jobSummary.KeepLatestImportCollection = true;
			jobSummary.AddToLatestImportCollection = true;
			access.BeginJob(jobSummary);
			foreach (string path in paths)
			{
				access.PrepareFileImport(path, new MediaImportFileMetaData { FileSize = new FileInfo(path).Length });
				try
				{
					imported.Add(access.ImportFile(new MediaImportFilePostMetaData { Collections = targetCollection == null ? null : new List<string> { targetCollection } }));
				}
				catch (MediaImportException)
				{
					// A file that cannot be imported is skipped.
				}
			}
			access.EndJob();
			return imported;
		}
	}
}
