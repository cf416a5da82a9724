/*
 * Holds the watched folders and their options for one named settings section, with every access
 * locked on the list. AddFolder rejects a folder already listed, compared case-insensitively, or
 * one that lies inside a recursively watched folder. Read replaces the list from the settings
 * without those checks, and Write stores it back as two parallel arrays of paths and integer
 * options. Folders returns a copy, so callers can enumerate it while other threads change the
 * list.
 */
using System;
using System.Collections.Generic;
using Braveren.AppFramework;

namespace Braveren.TaltaNia.AssetWatcherService
{
    class WatchFolderStorage
    {
        private String _StorageName;
        private ISettings _settings;

        public IEnumerable<FolderDescription> Folders { 
            get
            {
                lock (_folders)
                {
                    return new List<FolderDescription>(_folders);
                }
            } 
        }

        private List<FolderDescription> _folders = new List<FolderDescription>();

        public WatchFolderStorage(String StorageName)
        {
            _settings = ((ISettings)PublicInterface.Get<ISettings>());
            this._StorageName = StorageName;
        }

        /// <summary>
        /// Only earlier recursive entries block a subfolder: with C:\Media added recursively,
        /// adding C:\media\Clips gives CantAddSubFolder, while adding C:\Media after C:\Media\Clips
        /// succeeds.
        /// </summary>
        public FolderWatcherError AddFolder(String folder, Braveren.TaltaNia.AssetWatcherService.FolderWatcherOptions options)
        {
            lock (_folders)
            {
                // check if folder or one of its parent folder (if watch will be recursive) has been added before
                string check = folder.ToLower();
                foreach (FolderDescription fd in _folders)
                {
                    string f = fd.Folder.ToLower();

                    // Folder already in list?
                    if (check == f)
                        return FolderWatcherError.CantAddExistingFolder;

                    // Parent folder is in list and watch is recursive?
                    if (fd.Recursive && check.StartsWith(f + "\\"))
                        return FolderWatcherError.CantAddSubFolder;
                }

                _folders.Add(new FolderDescription(folder, options));
            }

            return FolderWatcherError.None;
        }

        public bool RemoveFolder(String folder)
        {
            int removeCount = 0;

            lock (_folders)
            {
                // Matching ignores case and culture, so every entry equal to the path is removed;
                // the result is false when none matched.
                removeCount = _folders.RemoveAll(folderDesc => string.Compare(folderDesc.Folder, folder, StringComparison.InvariantCultureIgnoreCase) == 0);
            }

            return removeCount > 0;
        }

        public bool RemoveAllFolders()
        {
            lock (_folders)
            {
                _folders.Clear();
            }
            return true;
        }

        public void Read()
        {
            lock (_folders)
            {
                // The list is cleared first, so Read leaves it empty when there are no settings or
                // no stored folder array.
                _folders.Clear();

                if (_settings == null)
                    return;

                String[] folders = _settings.ReadObjectBin<String[]>(_StorageName, "folders", null);
                if (folders != null)
                {
                    // Options are matched to folders by index; if no options array is stored, each
                    // folder gets scan on startup, recursion and all media files.
                    int[] options = _settings.ReadObjectBin<Int32[]>(_StorageName, "folderOptions", null);
                    for (int j = 0; j < folders.Length; j++)
                    {
                        String folder = folders[j];
                        FolderWatcherOptions folderOptions = options != null ? (FolderWatcherOptions)options[j] : (FolderWatcherOptions.ScanNow | FolderWatcherOptions.Recursive | FolderWatcherOptions.WatchAllMediaFiles);
                        AddWatchFolderInternal(new FolderDescription(folder, folderOptions));
                    }
                }
            }
        }

        public void Write()
        {
            lock (_folders)
            {
                if (_settings == null)
                    return;

                // Paths and options are written at matching indices so that Read can pair them up
                // again.
                String[] folders = new String[_folders.Count];
                int[] options = new int[_folders.Count];
                int i = 0;
                foreach (FolderDescription folderDescription in _folders)
                {
                    folders[i] = folderDescription.Folder;
                    options[i] = (int)folderDescription.Options;
                    i++;
                }

                _settings.WriteObjectBin(_StorageName, "folders", folders, false);
                _settings.WriteObjectBin(_StorageName, "folderOptions", options, false);
            }
        }

        /// <summary>
        /// Adds without AddFolder's duplicate and subfolder checks; taking the lock again inside
        /// Read is allowed because the monitor is reentrant for the same thread.
        /// </summary>
        private void AddWatchFolderInternal(FolderDescription fd)
        {
            lock (_folders)
            {
                _folders.Add(fd);
            }
        }
    }
}
