/*
 * Declares the media import service: per-job and per-file import calls, duplicate checks by CRC
 * and by file, per-file media, image and preview lookups, watch folders, tag and collection lists,
 * and supported extensions. MediaImportJobSummary fetches it through AF.PublicInterface.Get to
 * seed its latest import collection name.
 */
using System;
using System.Collections.Generic;
using Braveren.AppFramework;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.Api
{
	// for user config  and control
	public interface IMediaImportAccess : IPublicInterface
	{
		void BeginJob(MediaImportJobSummary summary);
		void PrepareFileImport(string filePath, MediaImportFileMetaData metaData);
		void ReportProgress(Int64 bytesTransferred);
		DbFileRecord ImportFile(MediaImportFilePostMetaData postMetaData);
		void EndJob();
        bool IsMediaImportedQuickCrcCheck(IMediaObject fileMediaObject);
        bool IsMediaImportedFullCrcCheck(IMediaObject fileMediaObject);
		FileImportCheckResult IsMediaImportedFullCrcAndFileCheck(IMediaObject fileMediaObject);
        /// <summary>
        /// Unlike the CRC checks, this takes a path and a flag choosing whether duplicates are
        /// checked, and it returns a FileImportCheckResult rather than a bool.
        /// </summary>
        FileImportCheckResult IsFileAlreadyImported(string filePath, bool checkDuplicates);

		IMediaObject GetMediaObjectForFile(string filePath);
		IImageSource GetImageSourceForFile(string filePath); // may return null
		IPreviewMediaPlayerModel GetPreviewPlayerForFile(string filePath); // may return null

		void StartBackgroundScan(string folder);
		void AddWatchFolder(string folder);
		bool IsWatchFolder(string folder);

		string GetFriendlyNameForFileExtension(string ext); // gets memoized

		bool IsMediaFileFeatureLocked(string fileName); //Collect Files Part
		#region Collect Files command

        string CurrentImportFile { get; }

		/// <summary>
		/// Raised with MediaImportCancelEventArgs, which carries no data.
		/// </summary>
		event EventHandler<MediaImportCancelEventArgs> Cancel;
		#endregion

		IEnumerable<String> AvailableTags { get; }

		IEnumerable<String> AvailableCollections { get; }

        string LatestImportCollectionName { get; }

		IEnumerable<string> GetSupportedFileExtensions(AssetImportFileType fileType);
	}
}
