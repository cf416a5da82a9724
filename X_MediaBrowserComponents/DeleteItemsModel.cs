/*
 * Deletes a selection of asset database objects, optionally with their files, behind an
 * apply/cancel dialog. Before applying, HasFiles, AreSelectedFilesWatched and CanDeleteItems
 * inspect the selection. The last two look only at file records without the Offline flag, and
 * CanDeleteItems leaves a message in ErrorMessage when one of those files is open. ApplyChanges
 * packs every selected record id into a single remove command and runs it. OnCommandExecuted then
 * records the paths that were not deleted, and ApplyChanges reads that text to report success.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;
using Braveren.TaltaNia.AssetWatcherService;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    /// <summary>
    /// Dialog model for deleting the selected library items, optionally with their files, and
    /// collecting files that could not be deleted.
    /// </summary>
    internal class DeleteItemsModel : CommandEnabledModel, IApplyCancel
    {
        /// <summary>
        /// File records are listed by their full path and any other record by its display name,
        /// following the order of the selection.
        /// </summary>
        public IEnumerable<string> RecordNames
        {
            get
            {
                foreach (var dbObject in _dbObjects)
                {
                    var rec = dbObject.Record;
                    var fileRec = rec as DbFileRecord;
                    if (fileRec != null)
                    {
                        yield return fileRec.FullPath;
                    }
                    else
                    {
                        yield return rec.DisplayName;
                    }
                }
            }
        }

        /// <summary>
        /// ApplyChanges copies this onto the remove command, so it must be set before that call and
        /// applies to the whole batch.
        /// </summary>
        public bool DeleteFiles
        {
            get;
            set;
        }

        public IEnumerable<string> Folders
        {
            get;
            set;
        }

        public bool HasFiles
        {
            get {
                // Stops at the first file record; an empty selection gives false.
                foreach (var dbObject in _dbObjects)
                {
                    if(dbObject.Record is DbFileRecord)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// True if any online selected file lies under a watched folder, by prefix match on the
        /// normalized folder path; offline files are not considered.
        /// </summary>
        public bool AreSelectedFilesWatched
        {
            get
           {
               var fileList = BuildOnlineFileList();

               var assetWatcher = PublicInterface.Get<IAssetWatcherService>();
                foreach(var watcher in assetWatcher.Watchers)
                {
                    var folderWatcher = watcher as IFolderWatcher;
                    if(folderWatcher != null)
                    {
                        foreach(var folder in folderWatcher.Folders)
                        {
                            // The folder path is normalized for each comparison, but file paths
                            // are compared as stored in the record, so a match needs FullPath in
                            // the same form.
                            if(fileList.Any(path => path.StartsWith(AssetDbHelper.NormalizedPath(folder.Path))))
                                return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Refuses deletion when any online selected file is open as a document, and leaves the
        /// reason in ErrorMessage.
        /// </summary>
        public bool CanDeleteItems
        {
            get
            {
                var documentManager = PublicInterface.Get<IDocumentManager>();
                var fileList = BuildOnlineFileList();
                // Stops at the first open file, so ErrorMessage names only that one. A true result
                // leaves any earlier message in place.
                foreach (var file in fileList)
                {
                    if (documentManager.IsDocumentOpen(file))
                    {
                        ErrorMessage = string.Format(StringTranslator.GetString("deleteOpenDocumentErrorString"), file);
                        return false;
                    }
                }
                return true;
            }
        }

        public string ErrorMessage
        {
            get;
            private set;
        }

        /// <summary>
        /// Passes no active object, so an empty selection leads to an empty delete.
        /// </summary>
        public DeleteItemsModel(IList<IDbObject> selectedDbObjects):this(null, selectedDbObjects)
        {
        }

        /// <summary>
        /// An empty selection falls back to the active object alone; with no active object either,
        /// nothing is deleted.
        /// </summary>
        public DeleteItemsModel(IDbObject activeDbObject, IList<IDbObject> selectedDbObjects)
        {
            // A non-empty list is kept by reference, so later changes the caller makes to it show
            // up here.
            _dbObjects = selectedDbObjects;
            if (_dbObjects.Count == 0)
            {
                _dbObjects = new List<IDbObject>();
                if(activeDbObject != null)
                    _dbObjects.Add(activeDbObject);
            }
        }

        private List<string> BuildFileList()
        {
            var fileList = new List<string>();
            foreach (var dbObject in _dbObjects)
            {
                var rec = dbObject.Record as DbFileRecord;
                if (rec != null)
                {
                    fileList.Add(rec.FullPath);
                }
            }
            return fileList;
        }

        private List<string> BuildOnlineFileList()
        {
            var fileList = new List<string>();
            foreach (var dbObject in _dbObjects)
            {
                var rec = dbObject.Record as DbFileRecord;
                // Tests only the Offline bit, so no other status flag excludes a record.
                if (rec != null && (rec.StatusFlags & DbRecordStatusFlags.Offline) == 0)   // Not offline
                {
                    fileList.Add(rec.FullPath);
                }
            }
            return fileList;
        }

        /// <summary>
        /// The error list is cleared before executing, because OnCommandExecuted fills it during
        /// Execute. Returns false when any file could not be deleted.
        /// </summary>
        public bool ApplyChanges()
        {
            var deleteCmd = CreateCommand<IAssetDbRemoveRecordCmd>();
            deleteCmd.DeleteFiles = DeleteFiles;

            _errorFiles = string.Empty;

            foreach (var dbObject in _dbObjects)
            {
                // Every selected record is added, file or not, in one command, so DeleteFiles
                // decides for the whole batch at once.
                deleteCmd.RecordIds.Add(dbObject.Record.Id);
            }

            CommandSequence.Execute(deleteCmd);
            // Reading _errorFiles after Execute relies on the handler having run during that call.
            // A null or empty value counts as success.
            return string.IsNullOrEmpty(_errorFiles);
        }

        /// <summary>
        /// Only remove record commands are handled; the failed paths are joined one per line into
        /// ErrorFileList.
        /// </summary>
        protected override void OnCommandExecuted(object sender, CommandExecutedEventArgs e)
        {
            base.OnCommandExecuted(sender, e);
            var cmdInfo = e.CustomCommandInfo;
            // The command type is compared exactly, so other commands run through this model leave
            // the error state untouched.
            if (cmdInfo.CommandType == typeof(IAssetDbRemoveRecordCmd))
            {
                var info = e.CustomCommandInfo as IAssetDbRemoveRecordCommandInfo;
                // NotDeletedFiles is an array, and GetLength(0) is its element count. With failed
                // paths a and b, ErrorFileList becomes "a\nb\n" and the count becomes 2.
                if (info.NotDeletedFiles.GetLength(0) > 0)
                {
                    _errorFilesCount = info.NotDeletedFiles.GetLength(0);
                    StringBuilder sb = new StringBuilder();
                    foreach (string notDeleted in info.NotDeletedFiles)
                    {
                        sb.Append(notDeleted);
                        sb.Append("\n");
                    }
                    _errorFiles = sb.ToString();
                }
            }
        }

        public string ErrorFileList
        {
            get {
                return _errorFiles;
            }
        }

        public int NumberOfErrprFiles
        {
            get
            {
                return _errorFilesCount;
            }
        }

        /// <summary>
        /// Nothing is changed before ApplyChanges, so cancelling has nothing to undo and always
        /// accepts.
        /// </summary>
        public bool CancelChanges()
        {
            return true;
        }

        private IList<IDbObject> _dbObjects;
        private string _errorFiles;
        private int _errorFilesCount;
    }
}
