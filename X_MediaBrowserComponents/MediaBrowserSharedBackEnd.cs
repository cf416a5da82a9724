/*
 * Keeps one process-wide cache of asset database objects shared by media browser back ends.
 * Lookups go through GetDbObject, which serves objects still alive in a weak cache keyed by record
 * id or fetches them from the database query, while a bounded queue keeps strong references to
 * recent results so they are not collected at once. Back ends must pair BackEndStartingUp with
 * BackEndShuttingDown: the first start subscribes to database change events, and the last shutdown
 * unsubscribes and empties both collections. Change events evict stale entries and recheck updated
 * records for damage.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using FS3=Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    class MediaBrowserSharedBackEnd
    {
        /// <summary>
        /// Bound on the recent-use queue; it counts lookups, not distinct objects, so one object
        /// fetched often can fill several slots.
        /// </summary>
        const int _maxCachedDbUsageCount = 1000;
        static MediaBrowserSharedBackEnd _instance = null;

        public static MediaBrowserSharedBackEnd Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new MediaBrowserSharedBackEnd();
                return _instance; 
            }
        }

        /// <summary>
        /// Weak references let objects be collected once no caller or queue slot holds them; a dead
        /// entry stays here until overwritten or removed.
        /// </summary>
        private Dictionary<uint, WeakReference> _dbObjectCache = new Dictionary<uint,WeakReference>();
        private Queue<FS3.IDbObject> _dbObjectMruList = new Queue<FS3.IDbObject>();
        private FS3.IAssetDbQuery _assetDbQuery;
        private IErrorHandler _errorHandler;
        /// <summary>
        /// Number of back ends currently started; the event subscription exists only while it is
        /// above zero.
        /// </summary>
        int _backEndRefCount;

        private MediaBrowserSharedBackEnd()
        {
            _errorHandler = PublicInterface.Get<IErrorHandler>();
            _assetDbQuery = PublicInterface.Get<FS3.IAssetDbQuery>();
        }

        public void BackEndStartingUp()
        {
            if (_backEndRefCount == 0)
                StartUp();
            _backEndRefCount++;
        }

        public void BackEndShuttingDown()
        {
            _backEndRefCount--;
            if (_backEndRefCount == 0)
                Shutdown();
        }

        private void StartUp()
        {
            _assetDbQuery.AssetDbChanged += OnAssetDbChanged;
        }

        private void Shutdown()
        {
            ClearDbObjectCache();
            _assetDbQuery.AssetDbChanged -= OnAssetDbChanged;
        }

        private void OnAssetDbChanged(object sender, FS3.AssetDbChangedEventArgs e)
        {
            // For changed records, each listed id is evicted; an event that lists no ids clears
            // the whole cache and queue.
            if (e.Action == FS3.AssetDbChangedAction.RecordChanged ||
                e.Action == FS3.AssetDbChangedAction.RecordChanged ||
                e.Action == FS3.AssetDbChangedAction.RecordChanged ||
                e.Action == FS3.AssetDbChangedAction.RecordChanged)
            {
                if (e.RecordIds.Count > 0)
                {
                    foreach (var recordId in e.RecordIds)
                        DeleteDbObjectFromCache(recordId);
                }
                else
                {
                    ClearDbObjectCache();
                }
            }

            // The evicted ids are fetched again here, so the damage check sees the freshly loaded
            // record.
            if (e.Action == FS3.AssetDbChangedAction.RecordChanged)
            {
                foreach (var recordId in e.RecordIds)
                {
                    var dbObject = GetDbObject(recordId);
                    if (dbObject != null)
                    {
                        var dbRecord = dbObject.Record;
                        if (dbRecord != null)
                            CheckUpdatedRecordLogErrors(dbRecord);
                    }
                }
            }
        }

        private void CheckUpdatedRecordLogErrors(FS3.DbRecord record)
        {
            // Warns only for records flagged Damaged that have not been viewed, and only when an
            // error handler was found.
            if ((record.StatusFlags & FS3.DbRecordStatusFlags.Damaged) != 0 &&
                (record.StatusFlags & FS3.DbRecordStatusFlags.HasBeenViewed) == 0 &&
                _errorHandler != null)
            {
                var fileName = record.DisplayName;
                var fileRecord = record as FS3.DbFileRecord;
                // File records log their full path instead of the display name; the user-facing
                // warning itself stays generic.
                if (fileRecord != null)
                    fileName = fileRecord.FullPath;

                _errorHandler.ReportWarning("Library", StringTranslator.GetString("MediaBrowserBackEnd.dbImportFileDamagedStringGeneric"),
                    StringTranslator.GetString("mainLibraryNameString"));
                _errorHandler.LogInfo("Library", string.Format(StringTranslator.GetString("MediaBrowserBackEnd.dbImportFileDamagedStringDetail"), fileName));
            }
        }

        private FS3.IDbObject GetCachedDbObject(uint recordId)
        {
            lock (_dbObjectCache)
            {
                WeakReference weakRef;
                if (_dbObjectCache.TryGetValue(recordId, out weakRef))
                {
                    if (weakRef.IsAlive)
                        return weakRef.Target as FS3.IDbObject;
                }
            }
            return null;
        }

        public FS3.IDbObject GetDbObject(uint recordId)
        {
            FS3.IDbObject result = GetCachedDbObject(recordId);
            if (result == null)
            {
                result = _assetDbQuery.GetDbObject(recordId);
                if (result == null)
                    return null;
                lock (_dbObjectCache)
                    _dbObjectCache[recordId] = new WeakReference(result);
            }
            // Every successful lookup, cached or not, is queued; e.g. after 1001 lookups the
            // oldest entry is dropped, possibly releasing its object for collection.
            lock (_dbObjectMruList)
            {
                _dbObjectMruList.Enqueue(result);
                if (_dbObjectMruList.Count > _maxCachedDbUsageCount)
                    _dbObjectMruList.Dequeue();
            }
            return result;
        }

        private void ClearDbObjectCache()
        {
            lock (_dbObjectCache)
            {
                _dbObjectCache.Clear();
                // Locks are nested cache first, then queue.
                lock (_dbObjectMruList)
                    _dbObjectMruList.Clear();
            }
        }

        internal void DeleteDbObjectFromCache(uint recordId)
        {
            lock (_dbObjectCache)
            {
                _dbObjectCache.Remove(recordId);
            }
        }

        internal void DeleteSubRecordsFromCache(Guid masterRecordGuid)
        {
            // Matching ids are collected first and removed afterwards, since a Dictionary cannot
            // be changed while its keys are enumerated; GetCachedDbObject re-enters the same lock,
            // which Monitor allows.
            var recordsToRemove = new List<uint>();
            lock (_dbObjectCache)
            foreach (var recordId in _dbObjectCache.Keys)
            {
                var dbObject = GetCachedDbObject(recordId);
                if (dbObject != null)
                {
                    var subRecord = dbObject.Record as FS3.DbSubRecord;
                    if (subRecord != null &&
                        subRecord.SuperRecordId == masterRecordGuid)
                    {
                        recordsToRemove.Add(subRecord.Id);
                    }
                }
            }
            lock (_dbObjectCache)
            {
                foreach (var recordId in recordsToRemove)
                    _dbObjectCache.Remove(recordId);
            }
        }

        public void RefreshRecord(uint recordId)
        {
            WeakReference weakRef;
            FS3.IDbObject dbObject = null;
            lock (_dbObjectCache)
            {
                if (_dbObjectCache.TryGetValue(recordId, out weakRef))
                {
                    if (weakRef.IsAlive)
                        dbObject = weakRef.Target as FS3.IDbObject;
                }
            }
            // Only objects still cached and alive are refreshed, outside the lock; an uncached
            // record is not loaded.
            if (dbObject != null)
                _assetDbQuery.RefreshDbObject(dbObject);
        }
    }
}
