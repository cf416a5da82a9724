/*
 * Keeps asset database records in step with the files and effects they describe. On start it runs
 * a low-priority background scan that clears lock flags on effect records whose effect is no
 * longer locked, and marks file records online, offline or removed; it then raises an
 * InitialUpdateCompleted activity. It also listens for database change events, repairing file
 * records whose asset type is zero and refreshing the offline status of changed offline files.
 * Connect must supply the database access before Start, because both the scan thread and the
 * change handler use it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using Braveren.AppFramework;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.TaltaNia.AssetWatcherService
{
    /// <summary>
    /// Start runs only once until Stop clears _isRunning, so Stop and Start can alternate.
    /// </summary>
    public class DbEntryWatcher : IDbEntryWatcher
    {
        #region IAssetWatcher Members

        /// <summary>
        /// Raised on whichever thread calls NotifyActivity: WatcherStarted comes on the caller of
        /// Start, while scan results come on the background scan thread, so handlers cannot assume
        /// a particular thread.
        /// </summary>
        public event EventHandler<AssetWatcherActivityEventArgs> Activity;

        public string Name { get; set; }

        /// <summary>
        /// The accessor is used for every record read, update and removal, and is dereferenced
        /// without a null check by the scan thread and the change handler.
        /// </summary>
        public void Connect(IAssetWatcherDBAccess dbAccess)
        {
            _dbAccess = dbAccess;
        }

        /// <summary>
        /// The startup mode argument is not read here; a second Start while running returns at once
        /// without launching another scan.
        /// </summary>
        public void Start(AssetWatcherStartupMode startupMode)
        {
            ResDebug.wPrintf(6u, 20u, "DbEntryWatcher.Start()\n");

            if(_isRunning)
                return;

            // Fetched before the scan thread starts because UpdateFileStatusAndType and
            // FixInvalidAssetType read it; while it is null, lock flags on files stay set and
            // asset types are not repaired.
            _assetDbImport = PublicInterface.Get<IAssetDbImport>();
            NotifyActivity(AssetWatcherActivity.WatcherStarted, "");

            // Thread to check status of records
            StartScanThread(true);

            // Monitor DB record changes
            _assetDbQuery = PublicInterface.Get<IAssetDbQuery>();
            // The handler stays attached until Stop removes it; removing it with a new delegate
            // works because delegates to the same method on the same instance compare equal.
            _assetDbQuery.AssetDbChanged += new EventHandler<AssetDbChangedEventArgs>(OnAssetDbChanged);

            _isRunning = true;
        }

        /// <summary>
        /// Restarts the full record scan: a running scan gets up to one second to finish before it
        /// is aborted, then a fresh scan thread starts.
        /// </summary>
        public void UpdateDbRecordStatus()
        {
            StopScanThread();
            StartScanThread(false);
        }

        /// <summary>
        /// Each call creates a new thread; as a background thread it does not keep the process
        /// alive, and lowest priority keeps the scan, which probes the disk for every file record,
        /// from competing with foreground work.
        /// </summary>
        private void StartScanThread(bool raiseNotifications)
        {
            _raiseNotifications = raiseNotifications;
            _scanDbThread = new Thread(ScanDataBase);
            _scanDbThread.IsBackground = true;
            _scanDbThread.Priority = ThreadPriority.Lowest;
            _scanDbThread.Start();
        }

        private void StopScanThread()
        {
            if (_scanDbThread != null && _scanDbThread.IsAlive)
            {
                // Join waits at most 1000 ms; a scan still running after that is aborted rather
                // than allowed to finish.
                if (!_scanDbThread.Join(1000))
                    _scanDbThread.Abort();
            }
        }

        // Update record status when DB record changes
        private void OnAssetDbChanged(object sender, AssetDbChangedEventArgs e)
        {
            if (e.RecordIds.Count <= 0)
                return;

            foreach (UInt32 recordId in e.RecordIds)
            {
                IDbObject dbObj = _dbAccess.GetDbObject(recordId);
                if (dbObj == null)
                    continue;

                DbRecord rec = dbObj.Record;
                if (rec == null)
                    continue;

                // This should not happen, but it has been observed the the asset type is corrupted
                // Here, we try to fix it again and hope that it works this time.
                if (rec.AssetType == 0)
                {
                    // A record with asset type zero gets its type recomputed from the file path
                    // and its offline status refreshed, and is written back; non-file records with
                    // type zero are skipped.
                    DbFileRecord fileRec = rec as DbFileRecord;
                    if (fileRec != null)
                    {
                        FixInvalidAssetType(fileRec);
                        fileRec.UpdateOfflineStatus();
                        _dbAccess.UpdateRecord(fileRec);
                    }
                }
                // Update offline status of changed file records that are offline
                else if (e.Action == AssetDbChangedAction.RecordChanged)
                {
                    // Only RecordChanged actions refresh the offline status, and only for records
                    // already flagged offline; this branch does not write the record back.
                    DbFileRecord fileRec = rec as DbFileRecord;
                    if (fileRec != null && (fileRec.StatusFlags & DbRecordStatusFlags.Offline) == DbRecordStatusFlags.Offline)
                    {
                        fileRec.UpdateOfflineStatus();
                    }
                }
            }
        }

        /// <summary>
        /// The scan thread is waited on or aborted before the handler is detached, and _isRunning
        /// is cleared so a later Start can run again.
        /// </summary>
        public void Stop()
        {
            ResDebug.wPrintf(6u, 20u, "DbEntryWatcher.Stop()\n");
            StopScanThread();

            if (_assetDbQuery != null)
            {
                _assetDbQuery.AssetDbChanged -= new EventHandler<AssetDbChangedEventArgs>(OnAssetDbChanged);
            }
            _isRunning = false;
        }

        public void Shutdown()
        {
        }

        public void Remove()
        {
        }
        #endregion

        /// <summary>
        /// Runs on the scan thread. Effect records are checked first, then file records;
        /// _missingDrives is cleared before the file pass so each scan probes every drive root
        /// again.
        /// </summary>
        private void ScanDataBase()
        {
            ResDebug.wPrintf(6u, 20u, "DbEntryWatcher.ScanDataBase()\n");
            IEffectManager fxMan = PublicInterface.Get<IEffectManager>();
            IEnumerable<IDbObject> dbObjects;

            // Check effect records
            dbObjects = _dbAccess.GetDbObjects(new DbFxRecordKeyPattern(Guid.Empty, Guid.Empty, Guid.Empty));
            // Without an effect manager or any returned records, the effect pass is skipped
            // entirely.
            if (fxMan != null && dbObjects != null)
            {
                foreach (IDbObject dbObject in dbObjects)
                    UpdateFXStatus(fxMan, dbObject);
            }

            // Check file records
            {
                _missingDrives.Clear();
                dbObjects = _dbAccess.GetDbObjects(new DbFileRecordKeyPattern(""));
                if (dbObjects != null)
                {
                    foreach (IDbObject dbObject in dbObjects)
                        UpdateFileStatusAndType(dbObject);
                }
                // InitialUpdateCompleted is raised after every scan, including reruns; missing
                // roots are joined with commas, so C:\ and E:\ give "C:\, E:\", and are reported
                // with RootPathsMissing.
                if (_missingDrives.Count == 0)
                    NotifyActivity(AssetWatcherActivity.InitialUpdateCompleted, "");
                else
                {
                    string drives = string.Join(", ", _missingDrives.ToArray());
                    NotifyActivity(AssetWatcherActivity.InitialUpdateCompleted, AssetWatcherError.RootPathsMissing, drives);
                }
            }
        }

        /// <summary>
        /// Only effect records flagged ContentLocked with non-empty effect and UI GUIDs are
        /// examined; once the effect manager reports the operator unlocked, the flag is cleared on
        /// the record and on each of its sub-records, each saved separately.
        /// </summary>
        private void UpdateFXStatus(IEffectManager fxMan, IDbObject dbObject)
        {
            DbRecord dbRecord = dbObject.Record;
            DbFxRecord dbFxRecord = dbRecord as DbFxRecord;
            if (dbFxRecord == null || (dbFxRecord.StatusFlags & DbRecordStatusFlags.ContentLocked) == 0)
                return;

            if (dbFxRecord.EffectGuid == Guid.Empty || dbFxRecord.UIGuid == Guid.Empty)
                return;

            // Get effect and update it's lock status
            if (fxMan.IsLocked(new OperatorId(dbFxRecord.EngineGuid, dbFxRecord.EffectGuid, dbFxRecord.UIGuid)))
                return;

            UpdateRecordLockedState(dbFxRecord, false);

            // Clear all sub record lock status for this record
            IEnumerable<IDbObject> dbObjectsSub = _dbAccess.GetSubDbObjects(dbObject);
            if (dbObjectsSub == null)
                return;

            foreach (IDbObject dbObjectSub in dbObjectsSub)
            {
                if (dbObjectSub != null && dbObjectSub.Record is DbSubRecord)
                {
                    UpdateRecordLockedState(dbObjectSub.Record, false);
                }
            }
        }

        private void UpdateRecordLockedState(DbRecord record, bool locked)
        {
            // Sets or clears only the ContentLocked bit, leaving the other status flags intact,
            // and writes the record in either case.
            if (locked)
                record.StatusFlags |= DbRecordStatusFlags.ContentLocked;
            else
                record.StatusFlags &= ~DbRecordStatusFlags.ContentLocked;
            _dbAccess.UpdateRecord(record);
        }

        /// <summary>
        /// Online files lose Offline and, unless the import service reports the file
        /// feature-locked, ContentLocked. Missing files flagged Live are deleted from the database,
        /// and other missing files gain Offline.
        /// </summary>
        private void UpdateFileStatusAndType(IDbObject dbObject)
        {
            DbFileRecord dbFileRecord = dbObject.Record as DbFileRecord;
            if (dbFileRecord == null)
                return;

            // Snapshot of the flags before any change, used to test Live and to detect whether
            // anything needs saving.
            DbRecordStatusFlags statusFlags = dbFileRecord.StatusFlags;

            string fullpath = dbFileRecord.FullPath;
            string rootPath = System.IO.Path.GetPathRoot(fullpath);

            // check if media is offline
            bool isOnline = false;
            // A root already found missing marks the file offline without touching the disk, so
            // 500 records on an unplugged drive cost a single Directory.Exists call.
            if (!_missingDrives.Contains(rootPath)) // Optimizing: if we already know that the drive is offline -> skip it
            {
                if (!Directory.Exists(rootPath)) // if drive is missing we add it to the drive _notfound list -> no need to check with FileInfo.Exits which takes a long time
                    _missingDrives.Add(rootPath);
                else if (File.Exists(fullpath))
                    isOnline = true;
            }

            bool removed = false;
            // check if online
            if (isOnline)
            {
                dbFileRecord.StatusFlags &= ~DbRecordStatusFlags.Offline;

                // if file is locked and now comes online and is not blocked by a recording or media import -> remove lock flag
                if ((dbFileRecord.StatusFlags & DbRecordStatusFlags.ContentLocked) != 0 && _assetDbImport != null && !_assetDbImport.IsMediaFileFeatureLocked(fullpath))
                    dbFileRecord.StatusFlags &= ~DbRecordStatusFlags.ContentLocked;
            }
            else if ((statusFlags & DbRecordStatusFlags.Live) != 0)
            {
                // A missing Live record is deleted instead of being flagged offline; setting
                // removed stops the update below from saving a record that no longer exists.
                _dbAccess.RemoveRecord(dbFileRecord.Id);
                removed = true;
            }
            else
            {
                dbFileRecord.StatusFlags |= DbRecordStatusFlags.Offline;
            }

            // save status if not removed and changed
            if (!removed && statusFlags != dbFileRecord.StatusFlags)
                _dbAccess.UpdateRecord(dbFileRecord);
        }

        private void FixInvalidAssetType(DbFileRecord rec)
        {
            // Only the in-memory record changes here; the caller is responsible for writing it.
            if (_assetDbImport != null && rec.AssetType == 0)
            {
                rec.AssetType = _assetDbImport.GetAssetTypeForFile(rec.FullPath);
                ResDebug.wPrintf(6u, 20u, "DbEntryWatcher: Set asset type " + rec.AssetType + " for file record '" + rec.FullPath + "'\n");
            }
        }

        private void NotifyActivity(AssetWatcherActivity activity, String description)
        {
            // Both overloads raise Activity synchronously, and do nothing when there are no
            // subscribers.
            if (Activity != null)
                Activity(this, new AssetWatcherActivityEventArgs(this, activity, description));
        }

        private void NotifyActivity(AssetWatcherActivity activity, AssetWatcherError error, String description)
        {
            if (Activity != null)
                Activity(this, new AssetWatcherActivityEventArgs(this, activity, error, description));
        }

        public DbEntryWatcher()
        {
            this.Name = "DbEntryWatcher";
        }

        private IAssetWatcherDBAccess _dbAccess;
        private IAssetDbImport _assetDbImport;
        private IAssetDbQuery _assetDbQuery;

        private Thread _scanDbThread;
        private bool _isRunning;
        private bool _raiseNotifications;

        /// <summary>
        /// Drive roots found missing during the current file pass, filled by
        /// UpdateFileStatusAndType and reset at the start of each pass.
        /// </summary>
        private List<String> _missingDrives = new List<String>();

    }
}
