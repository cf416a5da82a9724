using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia.AssetDb;
using Braveren.TaltaNia.AssetWatcherService;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading;

namespace Braveren.NGStudio.EditorComponents.WatchFolderEditor
{
    /// <summary>
    /// The watch folders page of the control panel. It edits copies of the folders of the asset
    /// watcher's folder watcher and hands the changes to the watcher on apply; the media of a
    /// removed folder is then removed from the asset database in the background.
    /// </summary>
    public class WatchFolderEditorModel : Model, IApplyCancel
    {
        public enum Error
        {
            None,
            CantAddFolder
        }

        private readonly ObservableCollection<UiWatchFolder> _folders = new ObservableCollection<UiWatchFolder>();
        private List<UiWatchFolder> _appliedFolders = new List<UiWatchFolder>();
        private Error _status;
        private bool _hasUnsavedChanges;
        private volatile bool _isRemoveRunning;
        private volatile bool _cancelRemove;

        public WatchFolderEditorModel()
        {
            // The view adds and removes folders in the list itself.
            _folders.CollectionChanged += (sender, e) => CheckIsDirty();
        }

        /// <summary>
        /// Raised on the applying thread before the media of removed folders is removed.
        /// </summary>
        public event EventHandler RemoveDbItemsStarting;

        /// <summary>
        /// Raised on the removing thread, from 0 to 100; 100 means done.
        /// </summary>
        public event EventHandler<WatchFolderEditorProgressEventArgs> Progress;

        public ObservableCollection<UiWatchFolder> Folders => _folders;

        public string StartDirectory { get; set; }

        public string ErrorDetail { get; private set; }

        public Error Status
        {
            get => _status;
            private set
            {
                if (_status != value)
                {
                    _status = value;
                    OnPropertyChanged("Status");
                }
            }
        }

        public bool HasUnsavedChanges
        {
            get => _hasUnsavedChanges;
            private set
            {
                if (_hasUnsavedChanges != value)
                {
                    _hasUnsavedChanges = value;
                    OnPropertyChanged("HasUnsavedChanges");
                }
            }
        }

        public bool IsRemoveRunning => _isRemoveRunning;

        private IFolderWatcher FolderWatcher
        {
            get { return PublicInterface.Get<IAssetWatcherService>()?.GetWatcherByName("watchfolders") as IFolderWatcher; }
        }

        public void Initialize()
        {
            ReadFolders();
        }

        public override bool Shutdown()
        {
            _cancelRemove = true;
            return base.Shutdown();
        }

        /// <summary>
        /// A folder that is in the list already, or below one (they are all watched with their
        /// subfolders), is refused, and Status tells it.
        /// </summary>
        public bool CanAddFolder(string path)
        {
            Status = Error.None;
            string check = path.TrimEnd(Path.DirectorySeparatorChar).ToLower();
            foreach (UiWatchFolder folder in _folders)
            {
                string f = folder.Path.TrimEnd(Path.DirectorySeparatorChar).ToLower();
                if (check == f || check.StartsWith(f + Path.DirectorySeparatorChar))
                {
                    ErrorDetail = path;
                    Status = Error.CantAddFolder;
                    return false;
                }
            }
            return true;
        }

        public void CheckIsDirty()
        {
            HasUnsavedChanges = _folders.Count != _appliedFolders.Count || _folders.Any(f => !_appliedFolders.Contains(f));
        }

        /// <summary>
        /// Removed and changed folders leave the folder watcher, new and changed ones join it
        /// with their subfolders, the list is stored, and the watcher starts again on it.
        /// </summary>
        public bool ApplyChanges()
        {
            IFolderWatcher watcher = FolderWatcher;
            if (watcher == null)
                return false;

            bool applied = true;
            List<string> removedPaths = new List<string>();
            foreach (UiWatchFolder folder in _appliedFolders.Where(f => !_folders.Contains(f)))
            {
                watcher.RemoveFolder(folder.Path);
                if (!_folders.Any(f => f.Path == folder.Path))
                    removedPaths.Add(folder.Path);
            }

            foreach (UiWatchFolder folder in _folders.Where(f => !_appliedFolders.Contains(f)))
            {
                if (watcher.AddFolder(folder.Path, folder.Options | FolderWatcherOptions.Recursive) != FolderWatcherError.None)
                {
                    Status = Error.None;
                    ErrorDetail = folder.Path;
                    Status = Error.CantAddFolder;
                    applied = false;
                }
            }

            watcher.WriteFoldersToStorage();
            // Changing the folders stops the watcher; started again, it scans the folders.
            watcher.Start(AssetWatcherStartupMode.Normal);
            ReadFolders();
            RemoveDbItems(removedPaths);
            return applied;
        }

        public bool CancelChanges()
        {
            ReadFolders();
            return true;
        }

        public void CancelRemoveDbItems()
        {
            _cancelRemove = true;
        }

        private void ReadFolders()
        {
            IFolderWatcher watcher = FolderWatcher;
            _appliedFolders = watcher == null ? new List<UiWatchFolder>() : watcher.Folders.Select(f => new UiWatchFolder(f, this)).ToList();
            _folders.Clear();
            foreach (UiWatchFolder folder in _appliedFolders)
                _folders.Add(folder.Clone());
        }

        /// <summary>
        /// Removes the records of the files in the folders and below from the asset database,
        /// on a thread of its own.
        /// </summary>
        private void RemoveDbItems(List<string> folders)
        {
            IAssetDbQuery query = PublicInterface.Get<IAssetDbQuery>();
            List<uint> ids = folders.SelectMany(f => query.Query(FolderQuery(f))).Distinct().ToList();
            if (ids.Count == 0)
                return;

            _cancelRemove = false;
            _isRemoveRunning = true;
            RemoveDbItemsStarting?.Invoke(this, EventArgs.Empty);
            new Thread(() => RemoveDbItemsThread(ids)) { IsBackground = true, Name = "WatchFolderEditor.RemoveDbItems" }.Start();
        }

        private void RemoveDbItemsThread(List<uint> ids)
        {
            IAssetDb assetDb = PublicInterface.Get<IAssetDb>();
            for (int i = 0; i < ids.Count; i++)
            {
                if (_cancelRemove)
                {
                    _isRemoveRunning = false;
                    return;
                }
                OnProgress(100.0 * i / ids.Count, i + " / " + ids.Count);
                assetDb.RemoveRecord(ids[i]);
            }
            // Not running any more before 100 is reported, which closes the progress window.
            _isRemoveRunning = false;
            OnProgress(100.0, ids.Count + " / " + ids.Count);
        }

        private void OnProgress(double progress, string progressText)
        {
            Progress?.Invoke(this, new WatchFolderEditorProgressEventArgs(progress, progressText));
        }

        /// <summary>
        /// The files in the folder and in its subfolders (File.Path is the folder with '/').
        /// </summary>
        private static string FolderQuery(string folder)
        {
            string path = SecurityElement.Escape(folder.Replace('\\', '/').TrimEnd('/'));
            return "<OR><SELECT FIELD=\"File.Path\" CONDITION=\"EQU\">" + path + "</SELECT>"
                + "<SELECT FIELD=\"File.Path\" CONDITION=\"PEQ\">" + path + "/</SELECT></OR>";
        }
    }
}
