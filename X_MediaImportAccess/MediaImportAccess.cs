/*
 * Runs media import jobs for callers and reports them to listeners. The caller calls BeginJob,
 * then PrepareFileImport, any number of ReportProgress calls and ImportFile for each file, and
 * finally EndJob. The per-file calls and EndJob throw when no job is running. Each step raises
 * events built from the shared per-job fields, and ImportFile hands the file to the asset database
 * importer with its tags and collections. The class also checks whether files are already
 * imported, lists supported extensions, manages watch folders and builds media objects and preview
 * players, with paths passed through one normalizer first.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;
using Braveren.TaltaNia.AssetWatcherService;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio
{
	class MediaImportAccess: IMediaImportAccess, IMediaImportTracker, IPublicInterface
	{
		/// <summary>
		/// Backs GetFriendlyNameForFileExtension; keys match exactly, so "jpg" finds an entry but
		/// ".jpg" or "JPG" do not.
		/// </summary>
		Dictionary<string, string> _friendlyExtensionNames = new Dictionary<string, string>();

		public MediaImportAccess()
		{
			// Services are fetched once here, so they must already be published when this object
			// is constructed.
			_assetDbQuery = PublicInterface.Get<IAssetDbQuery>();
			_assetDb = PublicInterface.Get<IAssetDb>();
			_importer = PublicInterface.Get<IAssetDbImport>();
			_mediaManager = PublicInterface.Get<IMediaManager>();
			_watcherService = PublicInterface.Get<IAssetWatcherService>();

			// Manually add additional file format friendly names
			_friendlyExtensionNames["jpg"] = "JPEG image files";
		}

		/// <summary>
		/// IPublicInterface interface member
		/// </summary>
		public string Description
		{
			get
			{
				return "MediaImportAccess";
			}
		}

#region Public interface members

		/// <summary>
		/// IMediaImportAccess interface member
		/// </summary>
		public void BeginJob(MediaImportJobSummary summary)
		{
			// Only one job at a time: a second BeginJob before EndJob throws and leaves the
			// running job untouched.
			if ( _importJobRunning )
				throw new MediaImportException("Import job already running");

			_importJobRunning = true;
			_jobSummary = summary;
			// Clears a cancel flag left on a reused summary. ImportJobStarted is raised below
			// before the byte and item counters are reset.
			_jobSummary.IsCanceled = false;
			_importedRecordIds = new List<uint>();

			if ( ImportJobStarted != null )
				ImportJobStarted(this, new ImportStatusEventArgs(_jobSummary));

			_currentJobBytesTransferred = 0L;
			_jobItemCount = 0;

			// When files go to the latest-import collection and it is not to be kept, the old
			// collection tag is deleted first so the collection starts empty for this job.
			if ( summary.AddToLatestImportCollection && !summary.KeepLatestImportCollection )
			{
				_assetDb.DeleteSystemTag(SystemTagsClass.Collection, summary.LatestImportCollectionName);
			}
		}

		/// <summary>
		/// IMediaImportAccess interface member
		/// </summary>
		public void PrepareFileImport(string filePath, MediaImportFileMetaData metaData)
		{
			CheckImportJobRunning();

			_currentImportFile = NormalizedPath(filePath);
			_currentImportFileMetaData = metaData;
			// Remembers the job total at the start of this file, so ReportProgress can add
			// per-file byte counts to it.
			_jobBytesTransferredBeforeFile = _currentJobBytesTransferred;
			_fileBytesTransferred = 0L;

			// Item numbers are 1-based: the first file prepared in a job is item 1.
			_jobItemCount++;

			IFolderWatcher folderWatcher = FolderWatcher;

			// The file goes on the watcher's ignore list so the watch-folder watcher does not
			// react to it during the import; ImportFile takes it off again.
			if ( folderWatcher != null )
				folderWatcher.AddToIgnoredFiles(_currentImportFile);

			NotifyProgress(FileImportStatus.Started);
		}

		/// <summary>
		/// IMediaImportAccess interface member
		/// </summary>
		public void ReportProgress(long fileBytesTransferred)
		{
			CheckImportJobRunning();
			// fileBytesTransferred is the running total for the current file, not a delta. With
			// 1000 bytes done before the file, a report of 250 makes the job total 1250, and a
			// later report of 400 makes it 1400.
			_currentJobBytesTransferred = _jobBytesTransferredBeforeFile + fileBytesTransferred;
			_fileBytesTransferred = fileBytesTransferred;
			NotifyProgress(FileImportStatus.Running);
		}

		void NotifyProgress(FileImportStatus status)
		{
			// Each event carries a snapshot of the current file, its metadata, byte counts and
			// item number. Post metadata comes from the last ImportFile call, so a later file's
			// Started and Running events still carry the previous file's post metadata.
			if ( ImportProgressChanged != null )
				ImportProgressChanged(
					this,
					new ImportStatusEventArgs(
						_jobSummary,
						_currentImportFile,
						_currentImportFileMetaData,
						_currentImportFilePostMetaData,
						_fileBytesTransferred,
						_currentJobBytesTransferred,
						status,
						_jobItemCount));
		}

		/// <summary>
		/// IMediaImportAccess interface member
		/// </summary>
		public DbFileRecord ImportFile(MediaImportFilePostMetaData postMetaData)
		{
			CheckImportJobRunning();

			ImportInfo importInfo = new ImportInfo();
			_currentImportFilePostMetaData = postMetaData;

			// Collections from the post metadata and the latest-import collection are gathered
			// into this collection list taken from importInfo.
			IList<string> collections = importInfo.GetSystemTags(SystemTagsClass.Collection);

			if ( postMetaData != null )
			{
				importInfo.Tags = postMetaData.Tags;

				if ( postMetaData.Collections != null && postMetaData.Collections.Count > 0 )
				{
					// After the file is added to the database, the collections (if any) are just tagged
					// but the Library selector is not refreshed in response...
					foreach ( string s in postMetaData.Collections )
					{
						collections.Add(s);

						// Each collection is also added as a tag path through the library model on
						// the UI thread, with '/' as separator. When no library model is
						// available, the collection only goes into the import list.
						ICommandEnabledModel mainLibraryModel = PublicInterface.Get<IRichLibraryModel>() as ICommandEnabledModel;

						if ( mainLibraryModel != null )
						{
							var cmd = mainLibraryModel.CreateCommand<IAssetDbAddTagPathCmd>();
							cmd.Tag = s;
							cmd.SysTagClassId = SystemTagsClass.Collection;
							cmd.PathSeparator = '/';

							ExecuteOnUiThread(mainLibraryModel, cmd);
						}
					}
				}
			}

			if ( _jobSummary.AddToLatestImportCollection )
			{
				collections.Add(_jobSummary.LatestImportCollectionName);
			}

			DbFileRecord importedRecord = null;

			// The importer fills importedRecord through the ref argument; only successful imports
			// are recorded for the job-ended event.
			bool success = _importer.ImportFile(_currentImportFile, true, importInfo, ref importedRecord);

			if ( success )
				_importedRecordIds.Add(importedRecord.Id);

			IFolderWatcher folderWatcher = FolderWatcher;

			if ( folderWatcher != null )
				folderWatcher.RemoveFromIgnoredFiles(_currentImportFile);

			// Finished is reported and the file leaves the ignore list even when the import
			// failed; the exception is thrown after that.
			NotifyProgress(FileImportStatus.Finished);

			if ( !success )
				throw new MediaImportException("DB import failed for file " + _currentImportFile);

			return importedRecord;
		}

		/// <summary>
		/// Runs the command in the model's command sequence on the UI thread, at Send priority.
		/// </summary>
		static void ExecuteOnUiThread(ICommandEnabledModel model, ICommand command)
		{
			// Dispatcher.Invoke is synchronous, so the calling import thread waits until the
			// command has run.
			Application.Current.Dispatcher.Invoke(DispatcherPriority.Send, (Action)(() => model.CommandSequence.Execute(command)));
		}

		/// <summary>
		/// IMediaImportAccess interface member
		/// </summary>
		public void EndJob()
		{
			CheckImportJobRunning();
			// The flag is cleared before ImportJobEnded is raised, so handlers see no active
			// import and may begin a new job.
			_importJobRunning = false;

			if ( ImportJobEnded != null )
				ImportJobEnded(
					this,
					new ImportJobEndedEventArgs(
						_importedRecordIds,
						_jobSummary,
						_currentImportFilePostMetaData));
		}

		/// <summary>
		/// IMediaImportAccess interface member
		/// </summary>
		public bool IsMediaImportedQuickCrcCheck(IMediaObject fileMediaObject)
		{
			return _importer.IsFileImportedQuickCrcCheck(fileMediaObject.QuickCrc);
		}

		/// <summary>
		/// IMediaImportAccess interface member
		/// </summary>
		public bool IsMediaImportedFullCrcCheck(IMediaObject fileMediaObject)
		{
			// Only the DbEntryExists bit of the importer's result is kept before the comparison,
			// so other bits the importer sets do not change the answer.
			var importResult = _importer.IsFileImportedFullCrcCheck(fileMediaObject.Crc, false) &
				AssetDbImportCheckResult.DbEntryExists;

			return importResult != AssetDbImportCheckResult.NotImported;
		}

		/// <summary>
		/// IMediaImportAccess interface member
		/// </summary>
		public FileImportCheckResult IsMediaImportedFullCrcAndFileCheck(IMediaObject fileMediaObject)
		{
			// ConvertCheckResult maps a database entry to DuplicateExists and the file's presence
			// to FileExists.
			return ConvertCheckResult(_importer.IsFileImportedFullCrcCheck(fileMediaObject.Crc, true));
		}

		/// <summary>
		/// IMediaImportAccess interface member
		/// </summary>
		public bool IsMediaFileFeatureLocked(string fileName)
		{
			return _importer.IsMediaFileFeatureLocked(fileName);
		}

		/// <summary>
		/// IMediaImportAccess interface member
		/// </summary>
		public FileImportCheckResult IsFileAlreadyImported(string filePath, bool checkDuplicates)
		{
			FileImportCheckResult result = FileImportCheckResult.NotImported;

			AssetDbImportCheckResult res;
			
			try
			{
				// Any exception from the importer is treated as not imported.
				res = _importer.IsFileAlreadyImported(NormalizedPath(filePath), checkDuplicates);
			}
			catch
			{
				res = AssetDbImportCheckResult.NotImported;
			}

			// FileExists is reported only when both the database entry and the file exist; either
			// one alone does not set it.
			if ( (res & (AssetDbImportCheckResult.DbEntryExists | AssetDbImportCheckResult.FileExists)) == (AssetDbImportCheckResult.DbEntryExists | AssetDbImportCheckResult.FileExists) )
				result |= FileImportCheckResult.FileExists;

			if ( (res & AssetDbImportCheckResult.DuplicateDbEntryExists) != 0 )
				result |= FileImportCheckResult.DuplicateExists;

			return result;
		}

		/// <summary>
		/// IMediaImportAccess interface member
		/// </summary>
		public IMediaObject GetMediaObjectForFile(string filePath)
		{
			// The video category is tried first, then audio; the result is null when neither
			// yields an object.
			IMediaObject mob = _mediaManager.GetMediaObject(NormalizedPath(filePath), SourceCategories.Video);

			if ( mob == null )
				mob = _mediaManager.GetMediaObject(NormalizedPath(filePath), SourceCategories.Audio);	// What category should we specify?

			return mob;
		}

		public IImageSource GetImageSourceForFile(string filePath)
		{
			IMediaObject mob = GetMediaObjectForFile(filePath);

			if ( mob != null )
				return mob.As<IImageSource>();

			return null;
		}

		public IPreviewMediaPlayerModel GetPreviewPlayerForFile(string filePath)
		{
			// The path is given to the player as passed, without normalizing, and the player is
			// initialized before it is returned.
			var	player = ClassTypeImplementingInterface.CreateInstance<IPreviewMediaPlayerModel>();
			player.SetFile(filePath);
			((Braveren.AppFramework.WPF.IModel)player).Initialize(new MVCInfo());
		
			return player;
		}
#endregion

		/// <summary>
		/// IMediaImportAccess interface member
		/// </summary>
		public void StartBackgroundScan(string folder)
		{
			throw new NotSupportedException();
		}

#region Public IMediaImportAccess properties

		/// <summary>
		/// IMediaImportAccess interface member
		/// </summary>
		public string CurrentImportFile { get { return _currentImportFile; } }

		/// <summary>
		/// IMediaImportAccess interface member
		/// </summary>
		public IEnumerable<string> AvailableTags { get { return _assetDbQuery.Tags; } }

		/// <summary>
		/// IMediaImportAccess interface member
		/// </summary>
		public IEnumerable<string> AvailableCollections
		{
			get { return _assetDbQuery.GetSystemTags(SystemTagsClass.Collection); }
		}

		/// <summary>
		/// IMediaImportAccess interface member
		/// </summary>
		public string LatestImportCollectionName
		{
			get { return StringTranslator.GetString("ANG.LatestImportCollectionName"); }
		}
#endregion

		/// <summary>
		/// IMediaImportAccess interface member
		/// </summary>
		public IEnumerable<string> GetSupportedFileExtensions(AssetImportFileType fileType)
		{
			// A set, so an extension supported by several categories appears once.
			var result = new HashSet<string>();

			if ( (fileType & AssetImportFileType.Audio) != 0 )
				result.UnionWith(_mediaManager.GetExtensions(SourceCategories.Audio, FileSupportTypes.Stream));

			if ( (fileType & AssetImportFileType.Video) != 0 )
				result.UnionWith(_mediaManager.GetExtensions(SourceCategories.Video, FileSupportTypes.Stream));
			else
			{	// Remove any video file types that may have been picked up by audio check above...
				// When video is not requested, video extensions are removed right after the audio
				// pass, even if the audio list supplied them. Still-image extensions added below
				// are not filtered.
				IList<string> videoFormats = _mediaManager.GetExtensions(SourceCategories.Video, FileSupportTypes.Stream);
				result.RemoveWhere(s => videoFormats.Contains(s));
			}

			if ( (fileType & AssetImportFileType.Picture) != 0 )
				result.UnionWith(_mediaManager.GetExtensions(SourceCategories.Video, FileSupportTypes.Still));

			if ( (fileType & AssetImportFileType.Project) != 0 )
			{
				result.Add(ProjectFileTypes.ProjectExt);
				result.Add(ProjectFileTypes.ProjectBundleExt);
				result.Add(ProjectFileTypes.MobileAppProjectExt);
			}

			return result;
		}

		public void AddWatchFolder(string folder)
		{
			IFolderWatcher folderWatcher = FolderWatcher;

			if ( folderWatcher == null )
				throw new MediaImportException("Can't add watch folder - no active folder watcher");

			// The folder is watched recursively, so its subfolders are covered too, which
			// IsWatchFolder reflects.
			folderWatcher.AddFolder(NormalizedPath(folder), FolderWatcherOptions.Recursive);
		}

		public bool IsWatchFolder(string folder)
		{
			// Both sides are normalized, so slash style and trailing or doubled separators do not
			// affect the match; the comparison is case-sensitive.
			string path = NormalizedPath(folder);

			IFolderWatcher watcher = FolderWatcher;

			if ( watcher == null )
				throw new MediaImportException("No active folder watcher");

			foreach ( WatchFolder w in watcher.Folders )
			{
				string wPath = NormalizedPath(w.Path);

				if ( wPath == path )
					return true;

				// Do a simple check to see if the path is a child folder in a current watch folder
				if ( path.StartsWith(wPath + @"\") )
					return true;
			}

			return false;
		}

		public string GetFriendlyNameForFileExtension(string extension)
		{
			string name = null;
			// For an unknown extension, TryGetValue leaves name at null, and null is returned.
			_friendlyExtensionNames.TryGetValue(extension, out name);
			return name;
		}

#region Private members

		void CheckImportJobRunning()
		{
			if ( !_importJobRunning )
				throw new MediaImportException("No import job started");
		}

		IFolderWatcher FolderWatcher
		{
			// The watcher is looked up by name on each access, so this is null when no watcher of
			// that name exists or it is not a folder watcher.
			get { return _watcherService.GetWatcherByName("watchfolders") as IFolderWatcher; }
		}

		string NormalizedPath(string path)
		{
			// Forward slashes become backslashes and trailing separators are dropped, so
			// "C:/Media/" becomes "C:\Media".
			var normalized = path.Replace('/', '\\').TrimEnd(new char[] { '\\' });
			bool isUnc = normalized.StartsWith(@"\\");

			string s = null;

			do
			{
				if ( s != null )
					normalized = s;

				// Each pass halves runs of backslashes, and the loop stops once a pass no longer
				// shortens the string. For "C:\\\\Media", one pass gives "C:\\Media" and the next
				// gives "C:\Media".
				s = normalized.Replace(@"\\", @"\");

			} while ( s.Length < normalized.Length );

			// Collapsing also turns a leading "\\" into "\", so one backslash is put back for UNC
			// paths: "//srv/share" ends as "\\srv\share".
			return isUnc ? @"\" + normalized : normalized;
		}

		FileImportCheckResult ConvertCheckResult(AssetDbImportCheckResult result)
		{
			var checkResult = FileImportCheckResult.NotImported;

			if ( (result & AssetDbImportCheckResult.DbEntryExists) != 0 )
				checkResult |= FileImportCheckResult.DuplicateExists;

			if ( (result & AssetDbImportCheckResult.FileExists) != 0 )
				checkResult |= FileImportCheckResult.FileExists;

			return checkResult;
		}

		IAssetDb _assetDb;
		IAssetDbQuery _assetDbQuery;
		IMediaManager _mediaManager;
		IAssetDbImport _importer;
		IAssetWatcherService _watcherService;

		bool _importJobRunning = false;
		MediaImportJobSummary _jobSummary;

		string _currentImportFile;

		long _currentJobBytesTransferred = 0L;
		long _jobBytesTransferredBeforeFile = 0L;
		long _fileBytesTransferred = 0L;
		int _jobItemCount = 0;
		List<uint> _importedRecordIds;

		MediaImportFileMetaData _currentImportFileMetaData;
		MediaImportFilePostMetaData _currentImportFilePostMetaData;		// Includes the assigned tags and collections

#endregion

#region IMediaImportTracker interface members
		public bool IsImportActive
		{
			get { return _importJobRunning; }
		}

		public event EventHandler<MediaImportCancelEventArgs> Cancel;

		/// <summary>
		/// Explicit implementation: the summary is marked canceled only when the Cancel event has
		/// handlers; with none, the call does nothing.
		/// </summary>
		void IMediaImportTracker.Cancel()
		{
			if ( Cancel != null )
			{
				_jobSummary.IsCanceled = true;
				Cancel(this, new MediaImportCancelEventArgs());
			}
		}

		public event EventHandler<ImportStatusEventArgs> ImportJobStarted;

		public event EventHandler<ImportJobEndedEventArgs> ImportJobEnded;

		public event EventHandler<ImportStatusEventArgs> ImportProgressChanged;
		#endregion
	}
}
