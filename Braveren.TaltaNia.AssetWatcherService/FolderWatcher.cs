using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Collections;
using Braveren.AppFramework;
using Braveren.TaltaNia.AssetDb;
using Braveren.TaltaNia.AssetWatcherService;
using Microsoft.Win32;

namespace Braveren.TaltaNia.AssetWatcherService
{
   ///<summary>
   /// A folder watcher, based on System.IO.FileSystemWatcher's, but with
   /// support for persistent list of folders and start/stop.
   ///</summary>
   public class FolderWatcher : IFolderWatcher, IAssetWatcher
   {
      /// <summary>Initializes a new instance of FolderWatcher class.</summary>
      public FolderWatcher() : this("watchfolders") {}

      #region IFolderWatcher Members
      /// <summary>Gets the human-readable name of the folder watcher.</summary>
      public string Name { get; set; }

      /// <summary>Event fired when the folder watcher has some activity to report.</summary>
      public event EventHandler<AssetWatcherActivityEventArgs> Activity;

      /// <summary>Configures the {hard | smart} update option.</summary>
      /// <param name="alwaysUpdate">Specify <c>true</c> to setup hard updates,
      /// <c>false</c> otherwise (smart updates).</param>
      public bool AlwaysUpdate { set { _alwaysUpdate = value; } }

      /// <summary>Adds a folder with specified options to be monitored.</summary>
      /// <param name="folder">Folder to add.</param>
      /// <param name="options">Options to use when monitoring the folder.</param>
      /// <returns>Success or failure of the operation.</returns>
      public FolderWatcherError AddFolder(string folder, FolderWatcherOptions options)
      {
         // Watching stops before any change to the folder list, and nothing here restarts it. The
         // caller must call Start again, which installs watchers for every other stored folder and
         // runs a full rescan.
         Stop();

         bool recursive = ((options & FolderWatcherOptions.Recursive) != 0);
         // On a storage failure the method returns before any watcher is installed, so storage and
         // the live watchers stay in step.
         FolderWatcherError error = _storage.AddFolder(folder, options);
         if (error != FolderWatcherError.None)
         {
            return error;
         }

         // install filesystem watchers.
         InstallFSWatchers(folder, recursive);

         if ((options & FolderWatcherOptions.ScanNow) != 0)
         {
            // This replaces _scanFolderThread without stopping an earlier scan that may still be
            // running. Only the newest thread is tracked for StopScan and Shutdown.
            ScanFoldersBackground(folder, recursive);
         }
         return FolderWatcherError.None;
      }

      /// <summary>Removes a folder from the list of folders monitored.</summary>
      /// <param name="folder">Folder to remove.</param>
      /// <returns>Success or failure of the operation.</returns>
      public bool RemoveFolder(string folder)
      {
         Stop();
         return _storage.RemoveFolder(folder);
      }

      /// <summary>Removes all folders from the list of folders monitored.</summary>
      /// <returns>Success or failure of the operation.</returns>
      public bool RemoveAllFolders()
      {
         Stop();
         return _storage.RemoveAllFolders();
      }

      /// <summary><para>Gets a sequence of <see cref="WatchFolder" /> structures
      /// containing the folder path and options for all folders currently
      /// monitored by this folder watcher.</para>
      /// </summary>
      public IEnumerable<WatchFolder> Folders
      {
         get
         {
            foreach (FolderDescription fd in _storage.Folders)
            {
               yield return new WatchFolder(fd.Folder, fd.Options);
            }
         }
      }
      
      /// <summary>Gets or sets the events to track.</summary>
      public FolderWatcherEvents TrackedEvents { get { return _trackedEvents; } set { _trackedEvents = value; } }

      /// <summary>Connects the watch folder to the asset database.</summary>
      /// <param name="dbAccess">Datnase access interface provided by the watcher service.</param>
      public void Connect(IAssetWatcherDBAccess dbAccess)
      {
         _dbAccess = dbAccess;
      }

      /// <summary> Starts the watch folder.</summary>
      public void Start(AssetWatcherStartupMode startupMode)
      {
         ResDebug.wPrintf(6, 20, "FolderWatcher.Start()\n");
         // Repeated Start calls do nothing until Stop has run, which prevents duplicate watchers
         // and scans.
         if (_isRunning)
         {
            return;
         }

         _isRunning = true;

         // start FS watchers on each stored folder that has none yet.
         foreach (FolderDescription fd in _storage.Folders)
         {
            if (!_watchers.Exists(w => string.Compare(w.Path, fd.Folder, true) == 0))
               InstallFSWatchers(fd.Folder, fd.Recursive);
         }

         NotifyActivity(AssetWatcherActivity.WatcherStarted, "");
         ScanFoldersBackground();
      }

      /// <summary> Stops the watch folder.</summary>
      public void Stop()
      {
         ResDebug.wPrintf(6, 20, "FolderWatcher.Stop()\n");
         if (!_isRunning)
         {
            return;
         }

         // stop FileSystemWatchers
         foreach (FileSystemWatcher watcher in _watchers)
         {
            // Events are turned off before Dispose so that no callback starts on a watcher that is
            // half torn down.
            watcher.EnableRaisingEvents = false;
            watcher.Dispose();
         }
         _watchers.Clear();

         StopFileAddTimer();
         // This only posts a stop request. The scan thread sees it at its next IsScanThreadStopped
         // check. Shutdown is the one place that waits for the thread.
         StopScan();

         _isRunning = false;
      }

      /// <summary>
      /// Called when the watcher service is shutting down.
      /// 
      /// Stops the watcher and waits for the scanning thread to terminate.
      /// </summary>
      public void Shutdown()
      {
         Stop();

         // Wait for scan thread to terminate.
         if (_scanFolderThread != null && _scanFolderThread.IsAlive)
            _scanFolderThread.Join();
      }
      #endregion

      #region FolderWatcher overrides
      private bool StopScan()
      {
         bool scanIsRunning = false;

         if (_scanFolderThread != null && _scanFolderThread.IsAlive)
         {
            // Stop requests are keyed by managed thread id. The id stays in the static set until
            // the thread reaches ScanThreadEnded.
            StopScanThread(_scanFolderThread.ManagedThreadId);
            Dbg.FWTrace(string.Format("StopScan(): scan is running, signaling thread {0} to terminate...", _scanFolderThread.ManagedThreadId));
            scanIsRunning = true;
         }

         Dbg.FWTrace("StopScan(): done.");
         return scanIsRunning;
      }

      /// <summary>Removes the watch folder from the system, destroying any persistent state.</summary>
      public void Remove()
      {}
      #endregion

      #region FolderWatcher
      /// <summary>Initializes the folder watcher object.</summary>
      /// <param name="name">Unique name of the folder watcher.</param>
      protected FolderWatcher(string name)
      {
         this.Name = name;
         _dbImport = PublicInterface.Get<IAssetDbImport>();
         this.Statistics = PublicInterface.Get<IStatistics>();
         _storage = new WatchFolderStorage(name);
      }

      /// <summary>Installs File System watchers on a watch folder.</summary>
      /// <param name="folder">Folder (and possibly its subfolders) to watch.</param>
      /// <param name="recursive">Watch subfolders too?</param>
      /// <returns>Success or failure of the operation</returns>
      bool InstallFSWatchers(string folder, bool recursive)
      {
         Dbg.FWTrace("InstallFSWatchers(" + folder + ", " + (recursive ? "recursive" : "non-recursive") + ")");
         // Any failure, such as a path that does not exist, is logged and returns false. A watcher
         // set up before the failure stays in _watchers.
         try
         {
            FileSystemWatcher watcher;

            // setup a watcher for file level changes
            watcher = new FileSystemWatcher();
            watcher.Path = folder;
            // watch for file rename, creation, deletion, content modification.
            watcher.NotifyFilter = NotifyFilters.FileName
               | NotifyFilters.LastWrite;
            watcher.Filter = "*.*";
            watcher.Renamed += new RenamedEventHandler(this.OnFileRenamed);
            watcher.Created += new FileSystemEventHandler(this.OnFileAdded);
            watcher.Deleted += new FileSystemEventHandler(this.OnFileDeleted);
            watcher.Changed += new FileSystemEventHandler(this.OnFileChanged);
            watcher.IncludeSubdirectories = recursive;
            watcher.EnableRaisingEvents = true;
            _watchers.Add(watcher);

            // setup a watcher for folder level changes
            watcher = new FileSystemWatcher();
            watcher.Path = folder;
            // watch for folder rename, creation, deletion, but not content modifications
            watcher.NotifyFilter = NotifyFilters.DirectoryName;
            watcher.Filter = "*.*";
            watcher.Renamed += new RenamedEventHandler(this.OnFolderRenamed);
            watcher.Created += new FileSystemEventHandler(this.OnFolderAdded);
            watcher.Deleted += new FileSystemEventHandler(this.OnFolderDeleted);
            watcher.IncludeSubdirectories = recursive;
            watcher.EnableRaisingEvents = true;
            _watchers.Add(watcher);

         }
         catch (ArgumentException arge)
         {
            Dbg.FWTrace("InstallFSWatchers(): caught exception" + arge.Message);
            return false;
         }
         catch (FileNotFoundException fnfe)
         {
            Dbg.FWTrace("InstallFSWatchers(): caught exception" + fnfe.Message);
            return false;
         }
         catch (Exception exc)
         {
            Dbg.FWTrace("InstallFSWatchers(): caught exception" + exc.Message);
            return false;
         }

         return true;
      }

      /// <summary>Uninstalls File System watchers from a watch folder.</summary>
      /// <param name="folder"></param>
      void UninstallFSWatchers(string folder)
      {
         int watcherIndex = 0;
         foreach (FileSystemWatcher watcher in _watchers)
         {
            // The comparison ignores case, and only the first watcher whose path matches is
            // removed.
            if (string.Compare(watcher.Path, folder, true) == 0)
            {
               _watchers.RemoveAt(watcherIndex);
               break;
            }
            watcherIndex++;
         }
      }

      /// <summary>Posts an 'activity' event to the watcher service.</summary>
      /// <param name="activityType">Type of ativity to be reported to the watch service.</param>
      /// <param name="description">File involved in the operation.</param>
      private void NotifyActivity(AssetWatcherActivity activityType, string description)
      {
         if (Activity != null)
         {
            Activity(this, new AssetWatcherActivityEventArgs(this, activityType, description));
         }
      }

      private bool IsFolderHiddenOrSystem(string fileFolderName)
      {
         // We need to avoid deep scanning of Mac OS X partition/volumes in order to avoid exceptions that take a lot of time.
         string rootPath = Path.GetPathRoot(fileFolderName);
         string parentDirPath = fileFolderName;
         // The walk stops once the path is shorter than its root. For example, "d:\a\b" is cut to
         // "d:\a", then to "d:", which is shorter than "d:\".
         while (parentDirPath.Length >= rootPath.Length)
         {
            DirectoryInfo parentDirInfo = new DirectoryInfo(parentDirPath);
            try
            {
               if (parentDirInfo.Exists && (parentDirInfo.Attributes & (FileAttributes.Hidden | FileAttributes.System)) != 0)
                  return true;
            }
            catch (UnauthorizedAccessException)
            {
               // A path whose attributes cannot be read is treated as hidden, so its events are
               // ignored.
               return true;
            }
            parentDirPath = parentDirPath.Remove(parentDirPath.LastIndexOf(Path.DirectorySeparatorChar));
         }

         return false;
      }

      private bool ReLinkDbObjectWithPath(IDbObject dbObject, string filepath)
      {
         DbFileRecord parentFileRecord = dbObject.Record as DbFileRecord;
         // The type comparison is skipped when the record is not a file record. Otherwise
         // relinking goes ahead only if the new path maps to the same asset type.
         bool ignoreAssetTypeDifferences = (parentFileRecord == null) || _dbImport.GetAssetTypeForFile(filepath) == parentFileRecord.AssetType;
         // The relink goes through ImportFile with alwaysUpdate set to true, passing the existing
         // record so that it is updated in place.
         if (ignoreAssetTypeDifferences && this.ImportFile(filepath, true, ref parentFileRecord))
         {
            return true;
         }
         else
         {
            // If the relink fails, the record is flagged as changed and saved, so the stale entry
            // is still marked.
            dbObject.Record.StatusFlags |= DbRecordStatusFlags.Offline;
            this._dbAccess.UpdateRecord(dbObject.Record);
         }
         return false;
      }
      #endregion

      #region File System watcher callbacks
      // Reality is that when we move a file from one folder to another, we have no way
      // of dealing with this in a consolidated way other than blindly treating it as two separate
      // and unrelated events: 'remove' exactly at the moment the file is gone, 
      // and then an 'add', because its timestamp has changed.

      private void OnFileRenamed(object sender, RenamedEventArgs args)
      {
         if ((_trackedEvents & FolderWatcherEvents.FileMove) == 0)
            return;

         if (IsFolderHiddenOrSystem(args.OldFullPath))
            return;

         // The old path is tried first, so a tracked file that was renamed keeps its record. The
         // new path is tried only after that.
         if (this.IsWatchedFile(args.OldFullPath))
         {
            IDbObject dbObject = this._dbAccess.GetDbObject(new DbFileRecordKeyPattern(args.OldFullPath));
            if (dbObject != null)
            {
               if (ReLinkDbObjectWithPath(dbObject, args.FullPath))
               {
                  this.NotifyActivity(AssetWatcherActivity.AssetUpdated, args.FullPath);
                  return;
               }
            }
         }

         if (this.IsWatchedFile(args.FullPath))
         {
            IDbObject dbObject = this._dbAccess.GetDbObject(new DbFileRecordKeyPattern(args.FullPath));
            if (dbObject != null)
            {
               if (ReLinkDbObjectWithPath(dbObject, args.FullPath))
               {
                  this.NotifyActivity(AssetWatcherActivity.AssetUpdated, args.FullPath);
                  return;
               }
            }
            else
            {
               // When there is no record under either path, the renamed file is imported at once,
               // without going through the pending-add delay.
               DbFileRecord newRecord = null;
               bool importResult = this.ImportFile(args.FullPath, false, ref newRecord);
               if (importResult)
               {
                  this.NotifyActivity(AssetWatcherActivity.AssetAdded, args.FullPath);
               }
            }
         }
      }

      private void OnFileDeleted(object sender, FileSystemEventArgs args)
      {
         if ((_trackedEvents & FolderWatcherEvents.FileDelete) == 0)
            return;

         if (IsFolderHiddenOrSystem(args.FullPath))
            return;

         if (this.IsWatchedFile(args.FullPath))
         {
            this.NotifyActivity(AssetWatcherActivity.AssetRemoved, args.FullPath);
            IDbObject dbObject = this._dbAccess.GetDbObject(new DbFileRecordKeyPattern(args.FullPath));
            if (dbObject != null)
            {
               // The record is flagged rather than deleted, so it can be relinked if the file
               // comes back.
               dbObject.Record.StatusFlags |= DbRecordStatusFlags.Offline;
               this._dbAccess.UpdateRecord(dbObject.Record);
            }
            this.NotifyActivity(AssetWatcherActivity.AssetUpdated, args.FullPath);
         }
      }

      private void OnFileAdded(object sender, FileSystemEventArgs args)
      {
         if ((_trackedEvents & FolderWatcherEvents.FileAdd) == 0)
            return;

         if (IsFolderHiddenOrSystem(args.FullPath))
            return;

         if (this.IsWatchedFile(args.FullPath))
         {
            // Created and Changed events are deferred rather than imported directly, so a file
            // still being written is retried until it can be opened.
            QueueAddFile(args.FullPath);
         }
      }

      private void OnFileChanged(object sender, FileSystemEventArgs e)
      {
         if ((_trackedEvents & FolderWatcherEvents.FileChange) == 0)
            return;

         if (IsFolderHiddenOrSystem(e.FullPath))
            return;

         if (this.IsWatchedFile(e.FullPath))
         {
            QueueAddFile(e.FullPath);
         }
      }

      private void OnFolderRenamed(object sender, RenamedEventArgs args)
      {
         if ((_trackedEvents & FolderWatcherEvents.FolderRename) == 0)
            return;

         if (IsFolderHiddenOrSystem(args.OldFullPath))
            return;

         // only add, never remove (since the old folder name may not have
         // been watched, but the new one might be).
         this.AddFilesInDirectory(args.FullPath, true);
      }

      private void OnFolderDeleted(object sender, FileSystemEventArgs args)
      {
         if ((_trackedEvents & FolderWatcherEvents.FolderDelete) == 0)
            return;

         if (IsFolderHiddenOrSystem(args.FullPath))
            return;

         // flag all records of files that were inside the deleted folder
         foreach (IDbObject dbObject in this._dbAccess.GetDbObjects(new DbFileRecordKeyPattern(args.FullPath + "\\")))
         {
            if (dbObject != null)
            {
               DbFileRecord fileRecord = dbObject.Record as DbFileRecord;
               if (fileRecord != null)
               {
                  // Only records that still count as watched are flagged. Ignored files and
                  // unsupported types are left as they are.
                  if (this.IsWatchedFile(fileRecord.FullPath))
                  {
                     this.NotifyActivity(AssetWatcherActivity.AssetRemoved, fileRecord.FullPath);
                     dbObject.Record.StatusFlags |= DbRecordStatusFlags.Offline;
                     this._dbAccess.UpdateRecord(dbObject.Record);
                  }
                  this.NotifyActivity(AssetWatcherActivity.AssetUpdated, fileRecord.FullPath);
               }
            }
         }
      }

      private void OnFolderAdded(object sender, FileSystemEventArgs args)
      {
         if ((_trackedEvents & FolderWatcherEvents.FolderAdd) == 0)
            return;

         if (IsFolderHiddenOrSystem(args.FullPath))
            return;

         // recursively add files in the new directory
         this.AddFilesInDirectory(args.FullPath, true);
      }

      /// <summary>Schedules the specified file for adding/updating, later.</summary>
      /// <param name="path">Path of the file to schedule.</param>
      private void QueueAddFile(string path)
      {
         lock (_pendingAdds)
         {
            // Duplicate events for one path, such as the several Changed events from a single
            // write, collapse into one pending entry.
            if (!_pendingAdds.Contains(path))
            {
               _pendingAdds.Add(path);
            }
         }

         TriggerFileAddTimer();
      }

      /// <summary>Adds/updates files scheduled for adding/updating.</summary>
      void ProcessPendingAdds()
      {
         Dbg.FWTrace("ProcessPendingAdds(): " + _pendingAdds.Count + " entries");

         List<string> requeue = new List<string>();
         DbFileRecord addedFileRecord = null;

         foreach (string path in _pendingAdds)
         {
            bool needToRequeue = false;
            try
            {
               // skip adding the file if it's still being accessed 
               // (copy/recording in progress).
               if (File.Exists(path))
               {
                  // This is set before the open so that both a failed open and an import that
                  // returns false or no record keep the path for another pass.
                  needToRequeue = true;
                  using (FileStream fs = File.OpenRead(path))
                  {}

                  addedFileRecord = null;
                  if (ImportFile(path, _alwaysUpdate, ref addedFileRecord) && addedFileRecord != null)
                  {
                     needToRequeue = false;
                     NotifyActivity(AssetWatcherActivity.AssetAdded, path);
                  }
               }
            }
            catch (IOException)
            {
               // Probably file still being recorded/copied.
            }

            // if we didn't manage to add the file right now, we'll try later.
            if (needToRequeue)
            {
               requeue.Add(path);
            }
         }

         // The list is replaced rather than cleared. The caller locks the old list object, so
         // QueueAddFile calls that arrive during this pass may lock a different object than the
         // one this thread holds.
         _pendingAdds = requeue;

         // re-scheule processing of pending adds
         if (_pendingAdds.Count > 0)
         {
            TriggerFileAddTimer();
         }
      }

      /// <summary>Triggers a timer to process pending adds.</summary>
      private void TriggerFileAddTimer()
      {
         // Only the first queued path in a quiet period starts the timer. Later paths join the
         // pending list and share that same 1000 ms wait, so a burst of events is handled in one
         // pass.
         if (_fileAddTimer == null)
         {
            _fileAddTimer = new Timer(new TimerCallback(this.OnFileAddTimerElapsed),
               null, FolderWatcher.USERACTIVITY_IMPORT_DELAY_MS, Timeout.Infinite);
         }
      }

      /// <summary>Timer callback for processing pending adds.</summary>
      /// <param name="stateInfo">unused; required by Timer prototype.</param>
      private void OnFileAddTimerElapsed(object stateInfo)
      {
         // The timer is one-shot with Timeout.Infinite and is disposed here, so the next
         // TriggerFileAddTimer creates a fresh one. Queued paths then wait a full delay again.
         StopFileAddTimer();
         lock (_pendingAdds)
         {
            ProcessPendingAdds();
         }
      }

      private void StopFileAddTimer()
      {
         if (_fileAddTimer == null)
         {
            return;
         }

         _fileAddTimer.Dispose();
         _fileAddTimer = null;
      }
      #endregion

      #region File scan machinery
      /// <summary>
      /// Recursively adds files in a directory.
      ///</summary>
      private void AddFilesInDirectory(string dir, bool recursive)
      {

         Dbg.FWTrace("  AddFilesInDirectory(" + String.Format("{0}, recursive={1})", dir, recursive));


         List<DirectoryInfo> dirInfos = new List<DirectoryInfo>();
         DirectoryInfo dirInfo = new DirectoryInfo(dir);
         dirInfos.Add(dirInfo);

         if (recursive)
         {
            // Avoid deep scanning of Mac OS X partition/volumes that result in exceptions which take a lot of time.
            DirectoryInfo[] subDirInfos = GetSubDirectoriesRecursive(dirInfo);
            dirInfos.AddRange(subDirInfos);
         }

         foreach (DirectoryInfo subDirInfo in dirInfos)
         {
            // get the files
            try
            {
               Dbg.FWTrace(String.Format("  AddFilesInDirectory(): Importing watched files in {0}", subDirInfo.FullName));
               FileInfo[] fileInfos = subDirInfo.GetFiles("*.*");
               {

                  foreach (FileInfo fileInfo in fileInfos)
                  {
                     // The check runs per file, so a stop request takes effect within one import.
                     if (IsScanThreadStopped)
                        return;

                     if (this.IsWatchedFile(fileInfo.FullName))
                     {
                        DbFileRecord addedFileRecord = null;
                        if (ImportFile(fileInfo.FullName, _alwaysUpdate, ref addedFileRecord) && addedFileRecord != null)
                        {
                           NotifyActivity(AssetWatcherActivity.AssetAdded, fileInfo.FullName);
                        }
                     }
                  }
               }
            }
            catch (UnauthorizedAccessException)
            {
               continue;
            }
            catch (DirectoryNotFoundException)
            {
               // If a directory disappears mid-scan, the remaining directories in this list are
               // abandoned, not skipped one by one.
               return;
            }
            catch (IOException)
            {
               continue;
            }
         }
      }

#region Start/stop folder scanning
      /// <summary>Clears the stop request of a scanning thread that has finished.</summary>
      private void ScanThreadEnded(int threadId)
      {
         lock (_stoppedScanThreads)
         {
            _stoppedScanThreads.Remove(threadId);
         }
      }

      /// <summary>Returns <b>true</b> if the scanning thread should be stopped.</summary>
      bool IsScanThreadStopped
      {
         get
         {
            lock (_stoppedScanThreads)
            {
               // Each thread checks only its own id, so a stop request aimed at one scan thread
               // does not affect other threads calling the same code.
               return _stoppedScanThreads.Contains(Thread.CurrentThread.ManagedThreadId);
            }
         }
      }

      /// <summary>
      /// Notifies the scanning thread that it should stop.
      /// </summary>
      private void StopScanThread(int threadId)
      {
         lock (_stoppedScanThreads)
         {
            _stoppedScanThreads.Add(threadId);
         }
      }

      /// <summary>
      /// Starts scanning watch folders in the background for a single
      /// root folder (or the root folder and its subfolders, if the recursive
      /// flag is set).
      ///</summary>
      private bool ScanFoldersBackground(string rootFolder, bool recursive)
      {
         // create new scanning thread
         _scanFolderThread = new System.Threading.Thread(
            new ParameterizedThreadStart(this.ScanFolders));
         _scanFolderThread.IsBackground = true;
         _scanFolderThread.Priority = ThreadPriority.Lowest;
#pragma warning disable 0618
         _scanFolderThread.Name = "FolderWatcher Scan";
#pragma warning restore 0618
         // The scan runs on a lowest-priority STA background thread, so it does not hold up
         // process exit.
         _scanFolderThread.SetApartmentState(ApartmentState.STA);
         _scanFolderThread.Start(new object[] { rootFolder, recursive });

         return true;
      }

      /// <summary>
      /// Starts scanning watch folders in the background for all the
      /// current watched folders {and subfolders, if the folders had been
      /// set 'recursive'.
      ///</summary>
      private bool ScanFoldersBackground()
      {
         // create new scanning thread
         return ScanFoldersBackground(null, false);
      }

      /// <summary>
      /// Scans all watch folders (used to start scanning in the background from a thread.)
      ///</summary>
      private void ScanFolders(object threadParams)
      {
         Dbg.FWTrace(String.Format("FolderWatcher[{0}] ScanFolders(): started thread {1}.", Name, Thread.CurrentThread.ManagedThreadId));

         object[] parameters = (object[])threadParams;
         string rootFolder = parameters[0] as string;
         // A null or empty root means a scan of every stored folder. A non-empty root scans only
         // that folder, with the recursion flag passed in.
         if (String.IsNullOrEmpty(rootFolder))
         {
            ScanFolders();
         }
         else
         {
            // is watched folder recursive?
            bool recursive = (bool)parameters[1];
            Dbg.FWTrace(String.Format("FolderWatcher[{0}] ScanFolders({1}, {2})", Name, rootFolder, (recursive ? "recursive" : "non-recursive")));
            this.ScanFolder(rootFolder, recursive);
         }

         // The stop request is removed when the thread ends, so a later thread that is given the
         // same managed id does not start out already stopped.
         ScanThreadEnded(Thread.CurrentThread.ManagedThreadId);

         Dbg.FWTrace(String.Format("FolderWatcher[{0}] ScanFolders(): thread {1} exiting.", Name, Thread.CurrentThread.ManagedThreadId));
      }

      /// <summary>Scans all watch folders.</summary>
      private void ScanFolders()
      {
         bool scanCompleted = false;
         while (!scanCompleted)
         {
            try
            {
               // If the folder list changes during enumeration, the pass starts over from the
               // first folder. Folders scanned before the change are imported again.
               foreach (FolderDescription folder in _storage.Folders)
               {
                  this.ScanFolder(folder.Folder, folder.Recursive);
                  // The stop check runs after each folder's scan. A stopped pass returns without
                  // reporting Completed.
                  if (IsScanThreadStopped)
                     return;
               }
               scanCompleted = true;
            }
            catch (InvalidOperationException ioe)
            {
               // Likely "Collection was modified" -- just restart enumeration.
               Dbg.FWTrace("ScanFolders() handled exception: " + ioe.Message);
            }
         }

         // Completed is reported only after every stored folder has been visited without a stop
         // request.
         this.NotifyActivity(AssetWatcherActivity.InitialUpdateCompleted, "");

         Dbg.FWTrace(String.Format("FolderWatcher[{0}] ScanFolders(): Completed.", Name));
      }

      /// <summary>
      /// Scans a specified watch folder and (optionally) its subfolders
      /// for files.
      /// </summary>
      /// <param name="folder">The watch folder to start scanning from.</param>
      /// <param name="recursive">Specifiy <c>true</c> to scan subfolders too, <c>false</c> otherwise.</param>
      private void ScanFolder(string folder, bool recursive)
      {
         List<DirectoryInfo> dirInfos = new List<DirectoryInfo>();
         DirectoryInfo dirInfo = new DirectoryInfo(folder);
         // A missing watch folder is skipped quietly. This lets a scan go on when a stored folder
         // is offline.
         if (!dirInfo.Exists)
            return;
         dirInfos.Add(dirInfo);
         if (recursive)
         {
            // Avoid deep scanning of Mac OS X partition/volumes that result in exceptions which take a lot of time.
            DirectoryInfo[] subDirInfos = GetSubDirectoriesRecursive(dirInfo);
            dirInfos.AddRange(subDirInfos);
         }

         foreach (DirectoryInfo subDirInfo in dirInfos)
         {
            if (IsScanThreadStopped)
               return;
            // The subfolder list is built once here, so each directory is handled without
            // recursion. A new list is never built inside AddFilesInDirectory.
            this.AddFilesInDirectory(subDirInfo.FullName, false);
         }
      }
#endregion

      /// <summary>
      /// Recursively adds all subdirectories in the specified root directory.
      /// </summary>
      /// <remarks>
      /// Recursively, recursively just does not end up to be as fast as 
      /// recursively. Recursively deep scanning of Mac OS X partition/volumes 
      /// results in exceptions which take a lot of time inside .NET framework.
      /// So, we rather perform recursive calculation of subfolders.
      /// See Video:57563 MediaManager: High CPU usage of AssetWatcherService while Unreal Asset Sync is Off
      /// </remarks>
      private DirectoryInfo[] GetSubDirectoriesRecursive(DirectoryInfo rootDir)
      {
         List<DirectoryInfo> subDirList = new List<DirectoryInfo>();
         this.AddSubDirectoriesRec(rootDir, subDirList);
         return subDirList.ToArray();
      }

      private void AddSubDirectoriesRec(DirectoryInfo rootDir, List<DirectoryInfo> subDirList)
      {
         // This check lets a stop request cut short a deep directory walk before the file phase
         // begins.
         if (IsScanThreadStopped)
            return;

         DirectoryInfo[] subDirs;
         try
         {
            subDirs = rootDir.GetDirectories();
         }
         catch (UnauthorizedAccessException /*uae*/)
         {
            return;
         }
         catch (DirectoryNotFoundException /*dnfe*/)
         {
            return;
         }
         catch (IOException /*ioe*/)
         {
            return;
         }

         foreach (DirectoryInfo subDir in subDirs)
         {
            try
            {
               // Hidden or system folders are left out together with everything below them, so the
               // walk never goes into them.
               if ((subDir.Attributes & (FileAttributes.Hidden | FileAttributes.System)) == 0)
               {
                  subDirList.Add(subDir);
                  // recursively go deep
                  this.AddSubDirectoriesRec(subDir, subDirList);
               }
               else
               {
                  Dbg.FWTrace("AddSubDirectoriesRec(): skipping hidden/system folder " + subDir.FullName);
               }
            }
            catch (UnauthorizedAccessException /*uae*/)
            {
               Dbg.FWTrace("AddSubDirectoriesRec(): skipping inaccessible folder " + subDir.FullName);
               continue;
            }
         }
      }

      /// <summary>Handy utility to generate an lxquery value (must be enclosed in quotes by the caller).</summary>
      private string MakePathQuery(string path)
      {
         // The CDATA section passes the path into the query without escaping its characters.
         string query = "<SELECT FIELD=\"File.Path\" CONDITION=\"CNT\"><![CDATA[";
         query += path;
         query += "]]></SELECT>";
         return query;
      }

      /// <summary>Stops the Watch Folder and reloads the configuration from persisted storage.</summary>
      /// <returns>Success or failure of the operation.</returns>
      public bool ReadFoldersFromStorage()
      {
         Stop();
         // Watching is stopped before the folder list is reloaded, because live watchers would
         // otherwise stay on folders from the old configuration.
         _storage.Read();
         return true;
      }

      /// <summary>Writes the version of the watch folder settings to persisted storage.</summary>
      public bool WriteFoldersToStorage()
      {
         _storage.Write();
         return true;
      }


      private string NormalizedPath(string path)
      {
         // calls to File.Exists are us wasted machine cycles, we don't care if
         // the file exists, we want a uniform string for full path comparisons.
         return Path.GetFullPath(path).ToLowerInvariant();
      }
      /// <summary>
      /// Adds a file to the list of files to ignore when received
      /// as events or during scanning the watch folder.
      ///</summary>
      public void AddToIgnoredFiles(string filePath)
      {
         lock (_ignoredFiles)
         {
            // Entries are stored normalized so that they match the key that IsWatchedFile builds.
            _ignoredFiles.Add(NormalizedPath(filePath));
         }
      }

      /// <summary>
      /// Removes a file from the list of ignored files.
      /// </summary>
      public bool RemoveFromIgnoredFiles(string filePath)
      {
         lock (_ignoredFiles)
         {
            return _ignoredFiles.Remove(NormalizedPath(filePath));
         }
      }

      /// <summary>
      /// Checks if the specified file is in a watch folder.
      /// </summary>
      protected virtual bool IsWatchedFile(string fileName)
      {
         string filePath = NormalizedPath(fileName);
         bool ignoreFile = false;
         lock (_ignoredFiles)
         {
            ignoreFile = _ignoredFiles.Contains(filePath);
         }
         if (ignoreFile)
         {
            return false;
         }

         // filePath is already full and lower-case, so fileFolder ends in a separator. For
         // example, "d:\media\clip.avi" gives "d:\media\".
         string fileFolder = Path.GetDirectoryName(filePath) + "\\";

         // match fileFolder with all watched folders, just in case
         // there are overlapping settings
         FolderWatcherOptions options = FolderWatcherOptions.WatchAllMediaFiles;
         foreach (FolderDescription folder in _storage.Folders)
         {
            if ((folder.Options & FolderWatcherOptions.Recursive) != 0)
            {
               // This is a plain prefix test, so a folder stored with a trailing separator only
               // matches paths below it.
               if (fileFolder.StartsWith(NormalizedPath(folder.Folder)))
               {
                  options = folder.Options;
               }
            }
            else
            {
               // For non-recursive folders the comparison is exact and includes the trailing
               // separator. A stored folder path must therefore end in one to match.
               if (fileFolder == NormalizedPath(folder.Folder))
               {
                  options = folder.Options;
               }
            }
         }

         // The original, not normalized, name is passed to the import layer. The normalized form
         // is used only for the ignore list and the folder matching.
         return _dbImport.IsSupportedMediaFile(fileName, options);
      }

      /// <summary>Synchronously updates braveren database to reflect a change/addition at the file level.</summary>
      /// <param name="filename">File to import.</param>
      /// <param name="alwaysUpdate">If <c>true</c>, a media with the same Unique Name as the pFile will be updated
      /// even if their contents differ. Otherwise it will be updated only if their contents are identical.</param>
      /// <param name="newDbRecord">Record of the imported file.</param>
      /// <returns>Success or failure of the operation.</returns>
      protected virtual bool ImportFile(string filename, bool alwaysUpdate, ref DbFileRecord newDbRecord)
      {
         // Do not hog the CPU while the user is actively working.
         if (this.Statistics.GetLastActivity(ActivityType.UserActivity)
            < USERACTIVITY_IMPORT_THRESHOLD_MS)
         {
            System.Threading.Thread.Sleep(USERACTIVITY_IMPORT_DELAY_MS);
         }

         ImportInfo importInfo = new ImportInfo();
         importInfo.MergeDuplicates = true;

         // Check if asset is coming from a content folder and update ImportInfo as required.
         foreach (string contentDir in _contentDirectories)
         {
            // Content directories were lowered once in the static constructor. The file name is
            // lowered here so that the prefix test ignores case. Empty or missing registry values
            // never match.
            if (!String.IsNullOrEmpty(contentDir) && filename.ToLower().StartsWith(contentDir))
            {
               importInfo.IsFactoryAsset = true;
            }
         }

         // The lock on this serializes imports from the timer thread, the scan thread and watcher
         // callbacks. _importingThreadId and the status-event subscription are therefore set for
         // exactly one import at a time.
         lock (this)
         {
            // The handler is attached only for the length of this call. The removal works because
            // delegates built from the same method and target compare equal.
            _dbImport.ImportStatusChanged += new EventHandler<ImportFileStatusEventArgs>(this.OnImportStatusChanged);
            _importingThreadId = Thread.CurrentThread.ManagedThreadId;
            bool result = _dbImport.ImportFile(filename, alwaysUpdate, importInfo, ref newDbRecord);
            _dbImport.ImportStatusChanged -= new EventHandler<ImportFileStatusEventArgs>(this.OnImportStatusChanged);
            return result;
         }
      }


      /// <summary>Handler for database import status changes.</summary>
      void OnImportStatusChanged(object sender, ImportFileStatusEventArgs e)
      {
         // Status events raised on any thread other than the one importing right now are dropped.
         if (_importingThreadId != Thread.CurrentThread.ManagedThreadId)
         {
            return;
         }

         if (e.Stage == ImportFileStage.Adding || e.Stage == ImportFileStage.Updating)
         {
            this.NotifyActivity(AssetWatcherActivity.ProcessingAsset, e.Record != null ? e.Record.FullPath : "");
         }
      }

      #endregion

      #region Data members
      /// <summary>Time to wait for more changes before processing new/changed files.</summary>
      protected const int USERACTIVITY_IMPORT_DELAY_MS = 1000;

      /// <summary>Time since the last user activity below which imports are delayed.</summary>
      protected const int USERACTIVITY_IMPORT_THRESHOLD_MS = 5000;

      Thread _scanFolderThread = null;
      bool _isRunning = false;
      bool _alwaysUpdate = false;
      WatchFolderStorage _storage;

      List<string /*asset path*/> _pendingAdds = new List<string>();
      /// <summary>Timer for periodic processing of pending adds.</summary>
      Timer _fileAddTimer = null;

      List<FileSystemWatcher> _watchers = new List<FileSystemWatcher>();
      /// <summary>List of files to ignore when detected in watch folders.</summary>
      List<string> _ignoredFiles = new List<string>();

      /// <summary>One of the components of IsWatchedFile() decisions; holds
      /// file system events options specified by the user.</summary>
      FolderWatcherEvents _trackedEvents = FolderWatcherEvents.All;

      /// <summary>Interface to the persistent database (used for querying and updating the database).</summary>
      protected IAssetWatcherDBAccess DbAccess { get { return _dbAccess; } }
      IAssetWatcherDBAccess _dbAccess = null;

      /// <summary>Interface to the application statistics.</summary>
      protected IStatistics Statistics { get; private set; }

      /// <summary>Interface to AssetDb import functions.</summary>
      protected IAssetDbImport _dbImport;

      /// <summary>Identifier of the importing thread; use to filter
      /// spurious status messages from other threads while importing files.</summary>
      int _importingThreadId = 0;

      /// <summary>Set of threads that scan requested to terminate</summary>
      private static HashSet<int> _stoppedScanThreads = new HashSet<int>();

      /// <summary>Folders which typically contain content</summary>
      private static string[] _contentDirectories;

      /// <summary>Initializes static members of the FolderWatcher class.</summary>
      static FolderWatcher()
      {
         // Content roots are read once per process. Changing the registry afterwards has no effect
         // until the service restarts.
         _contentDirectories = new string[2];

         _contentDirectories[0] = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Braveren\Content", "Main Path", "") as string; ;
         _contentDirectories[1] = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Pinnacle Systems\Content", "Main Path", "") as string; ;

         for (int i = 0; i < _contentDirectories.Length; i++)
         {
            if (!string.IsNullOrEmpty(_contentDirectories[i]))
            {
               _contentDirectories[i] = _contentDirectories[i].ToLower();
            }
         }
      }
      #endregion
   }
}
