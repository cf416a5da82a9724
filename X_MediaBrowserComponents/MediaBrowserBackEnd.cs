/*
 * Keeps an ordered list of asset record ids that match the current filter, grouping and sorting,
 * and tells listeners through a CurrentView property-change notice whenever that list changes.
 * Full rebuilds come from the query service, either at once or through a one-shot timer that
 * merges bursts of requests. Single-record database events instead insert, move or remove ids in
 * place, using Locate to find each id's position in the query result stored under this instance's
 * hash code. Database change events reach this object only while IsUpdateViewEnabled is on, and
 * refresh requests are ignored while it is off. Record objects are fetched and cached through the
 * shared singleton back end, which StartUp and Shutdown notify.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;
using Braveren.TaltaNia.AssetWatcherService;
using Braveren.AppFramework;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    internal class MediaBrowserBackEnd : CommandEnabledModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised after an in-place update for changed, online or offline records and passes the
        /// database event on unchanged; it is not raised for additions or deletions, or when the
        /// event lists no ids.
        /// </summary>
        public event EventHandler<AssetDbChangedEventArgs> RecordChanged;

        public bool IsUpdateViewEnabled
        {
            get
            {
                return _isUpdateViewEnabled;
            }

            set
            {
                _isUpdateViewEnabled = value;

                // Turning on subscribes at most once, tracked by _dbChangeHandlerInstalled, so
                // setting true twice does not attach the handler twice; turning off unsubscribes
                // and clears the flag.
                if (_isUpdateViewEnabled)
                {
                    if (!_dbChangeHandlerInstalled)
                    {
                        _assetDbQuery.AssetDbChanged += OnAssetDbChanged;
                        _dbChangeHandlerInstalled = true;
                    }
                }
                else
                {
                    _assetDbQuery.AssetDbChanged -= OnAssetDbChanged;
                    _dbChangeHandlerInstalled = false;
                }
            }
        }

        /// <summary>
        /// Both services are looked up once here; nothing subscribes to database events until
        /// IsUpdateViewEnabled is set true.
        /// </summary>
        public MediaBrowserBackEnd()
        {
            _assetDbQuery = PublicInterface.Get<IAssetDbQuery>();
            _assetDb = PublicInterface.Get<IAssetDb>();
            _currentFilter = new AssetFilter();
        }

        public void StartUp()
        {
            MediaBrowserSharedBackEnd.Instance.BackEndStartingUp();
        }

        /// <summary>
        /// Unsubscribes and clears the flag so a later IsUpdateViewEnabled = true subscribes again,
        /// then tells the shared back end this instance is leaving.
        /// </summary>
        public override bool Shutdown()
        {
            base.Shutdown();
            _assetDbQuery.AssetDbChanged -= OnAssetDbChanged;
            _dbChangeHandlerInstalled = false;
            MediaBrowserSharedBackEnd.Instance.BackEndShuttingDown();
            return true;
        }

        public void RegisterPropertyChangeHandler(PropertyChangedEventHandler handler)
        {
            PropertyChanged += handler;
        }

        /// <summary>
        /// Query and every Locate call pass this id, so they all address the same stored result for
        /// this browser.
        /// </summary>
        private int BrowserViewQueryId
        {
            get { return GetHashCode(); }
        }

        /// <summary>
        /// Dispatches database events: a completed session rebuilds the view with reset, added and
        /// changed records are merged in place, deleted records are removed, and any other action
        /// is ignored.
        /// </summary>
        private void OnAssetDbChanged(object sender, AssetDbChangedEventArgs e)
        {
            if (e.Action == AssetDbChangedAction.StartSessionCompleted)
            {
                RefreshRecordView(true);
            }
            else if (e.Action == AssetDbChangedAction.RecordAdded)
            {
                if (e.RecordIds.Count > 0)
                {
                    AddRecordsToView(e.RecordIds);
                }
            }
            else if (e.Action == AssetDbChangedAction.RecordDeleted)
            {
                // Deletion does not check the count, so an empty id list still raises a
                // CurrentView notice.
                RemoveRecordsFromView(e.RecordIds);
            }
            else if (e.Action == AssetDbChangedAction.RecordChanged ||
                     e.Action == AssetDbChangedAction.RecordChanged ||
                     e.Action == AssetDbChangedAction.Online ||
                     e.Action == AssetDbChangedAction.Offline)
            {
                if (e.RecordIds.Count > 0)
                {
                    UpdateRecordsView(e.RecordIds);
                    if (RecordChanged != null)
                    {
                        RecordChanged(this, e);
                    }
                }
            }
        }

        /// <summary>
        /// Debounced: the first call starts a 100 ms one-shot timer, and later calls before it
        /// fires can only turn the pending reset flag on. Example: setting SortKey and then
        /// SortOrder within 100 ms runs one query, with reset true.
        /// </summary>
        public void RefreshRecordView(bool reset)
        {
            if (!IsUpdateViewEnabled)
                return;

            // Turning on the reset is very sticky... We don't want to throw away what the user sees and selects unless the filter 
            // actually changes.
            if (reset && !_refreshRecordViewReset)
            {
                _refreshRecordViewReset = true;
            }

            if (_refreshRecordViewTimer == null)
            {
                _refreshRecordViewTimer = new System.Threading.Timer(OnRefreshRecordViewTimerElapsed);
                // A period of -1 makes the timer fire once; its callback runs on a thread-pool
                // thread.
                _refreshRecordViewTimer.Change(100, -1);
            }
        }

        /// <summary>
        /// Rebuilds on the calling thread and returns whether the new view has any ids, or false
        /// when updates are disabled. A pending timer is left running, so a second rebuild may
        /// follow.
        /// </summary>
        public bool RefreshRecordViewImmediate(bool reset)
        {
            if (!IsUpdateViewEnabled)
                return false;

            // See comments above
            if (reset && !_refreshRecordViewReset)
            {
                _refreshRecordViewReset = true;
            }

            return DoRefreshRecordView();
        }

        private void OnRefreshRecordViewTimerElapsed(Object state)
        {
            // Clearing the field before querying lets a request that arrives during this rebuild
            // start a new timer, instead of being lost in a query that may already have run.
            _refreshRecordViewTimer.Dispose();
            _refreshRecordViewTimer = null;

            DoRefreshRecordView();
        }

        /// <summary>
        /// Refills the list in place under its lock, so a record added from another thread is
        /// located and inserted either before or after the query, never between. The reset flag
        /// is copied to NeedViewReset before notifying, then cleared, so a listener sees whether
        /// to discard selection for this refresh only.
        /// </summary>
        private bool DoRefreshRecordView()
        {
            List<UInt32> viewList;
            lock (_currentView)
            {
                // don't bother switching out the view and recreating it,
                // if we are in the middle of shutting down.
                if (false == _assetDbQuery.IsRunning)
                {
                    // An empty list still clears the view and raises the notice, so a stopped
                    // query service shows no records.
                    viewList = new List<UInt32>();
                }
                else
                {
                    // Passing BrowserViewQueryId lets later Locate calls find and change positions
                    // in this same result.
                    viewList = _assetDbQuery.Query(_currentFilter.XmlQuery, ToDbSortKey(_groupKey), ToDbSortOrder(_groupOrder),
                                               ToDbSortKey(_sortKey), ToDbSortOrder(_sortOrder), BrowserViewQueryId);
                }
                _currentView.Clear();
                _currentView.AddRange(viewList);
            }

            _needViewReset = _refreshRecordViewReset;
            OnPropertyChanged("CurrentView");
            _refreshRecordViewReset = false;
            return _currentView.Count > 0;
        }

        /// <summary>
        /// Maps the browser key to the database sort key. Unknown values fall back to the
        /// unsorted record order; a file's folder sorts by the display group, the folder of a
        /// record without a file (its effect group) by Folder.
        /// </summary>
        public static DbRecordSortKey ToDbSortKey(BrowserSortKey key)
        {
            switch (key)
            {
                default:
                case BrowserSortKey.None:
                    return DbRecordSortKey.Unsorted;
                case BrowserSortKey.FileName:
                    return DbRecordSortKey.DisplayName;
                case BrowserSortKey.DirectoryName:
                    return DbRecordSortKey.DisplayGroup;
                case BrowserSortKey.EffectGroup:
                    return DbRecordSortKey.Folder;
                case BrowserSortKey.Rating:
                    return DbRecordSortKey.Rating;
                case BrowserSortKey.FileSize:
                    return DbRecordSortKey.FileSize;
                case BrowserSortKey.CreationTime:
                // CreationTime and CreationDate both sort by the stored creation date, so the two
                // keys give the same order.
                case BrowserSortKey.CreationDate:
                    return DbRecordSortKey.CreationDate;
                case BrowserSortKey.ModifiedDate:
                    return DbRecordSortKey.ModifiedDate;
                case BrowserSortKey.Tags:
                    return DbRecordSortKey.Tags;
                case BrowserSortKey.Collections:
                    return DbRecordSortKey.SystemTags;
                case BrowserSortKey.AssetType:
                    return DbRecordSortKey.AssetType;
                case BrowserSortKey.FileExtension:
                    return DbRecordSortKey.FileExtension;
                case BrowserSortKey.Duration:
                    return DbRecordSortKey.Duration;
            }
        }

        /// <summary>
        /// Any value other than Descending, including an undefined cast value, sorts ascending.
        /// </summary>
        private DbRecordSortOrder ToDbSortOrder(ListSortDirection direction)
        {
            switch (direction)
            {
                case ListSortDirection.Ascending:
                    return DbRecordSortOrder.Ascending;
                case ListSortDirection.Descending:
                    return DbRecordSortOrder.Descending;
                default:
                    return DbRecordSortOrder.Ascending;
            }
        }

        /// <summary>
        /// Walks the sorted ids in lockstep with the matching subset that Qualify returns, and
        /// relies on that subset coming back in the same ascending order. Example: ids {3,5,8} with
        /// matches {5}: 3 does not match and is removed if shown; 5 matches, so the cursor moves
        /// past it and 5 is moved or added; 8 does not match and is removed if shown.
        /// </summary>
        public void UpdateRecordsView(IEnumerable<UInt32> recordIds)
        {
            Dbg.Traceln("UpdateRecordsView(MultipleRecords)");

            var recordIdList = new List<UInt32>(recordIds);
            // The lockstep walk below needs ascending ids; a match met out of order would never
            // equal the current id and would count as not matching.
            recordIdList.Sort();

            var matchingRecordIds = _assetDbQuery.Qualify(recordIdList, _currentFilter.XmlQuery);
            // A null result from Qualify counts as no matches, so every given id is taken out of
            // the view.
            if (matchingRecordIds == null)
            {
                RemoveRecordsFromView(recordIds);
                return;
            }

            using (var matchingRecordEnumerator = matchingRecordIds.GetEnumerator())
            {
                // DbRecord.InvalidId is the cursor value once the matches run out, after which the
                // remaining ids count as not matching.
                var matchingRecordId = matchingRecordEnumerator.MoveNext() ? matchingRecordEnumerator.Current : DbRecord.InvalidId;
                foreach (var recordId in recordIdList)
                {
                    var recordIdIsMatch = (recordId == matchingRecordId);
                    if (recordIdIsMatch)
                    {
                        matchingRecordId = matchingRecordEnumerator.MoveNext() ? matchingRecordEnumerator.Current : DbRecord.InvalidId;
                    }

                    // IndexOf runs outside the lock, so this index is a snapshot that
                    // MoveRecordInView compares against the position the query service reports.
                    var index = _currentView.IndexOf(recordId);
                    if (index >= 0)
                    {
                        if (!recordIdIsMatch)
                        {
                            RemoveRecordFromView(recordId);
                        }
                        else
                        {
                            MoveRecordInView(recordId, index);
                        }
                    }
                    else
                    {
                        if (recordIdIsMatch)
                        {
                            AddRecordToView(recordId, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Asks the query service where the record belongs now, without changing the stored result.
        /// If that differs from where it is shown, the record is removed from both lists and
        /// inserted again at its new place. Example: shown at 4 and located at 7, so it is re-added
        /// through Locate with AddToQueryResults.
        /// </summary>
        public void MoveRecordInView(UInt32 recordId, int currentRecordIndex)
        {
            Dbg.Traceln("MoveRecordInView(" + recordId + ")");
            int recordIndex = _assetDbQuery.Locate(BrowserViewQueryId, recordId, LocateAction.None);
            if (currentRecordIndex != recordIndex)
            {
                Dbg.Traceln("MoveRecordInView(" + recordId + "): moving");
                RemoveRecordFromView(recordId);
                AddRecordToView(recordId, true);
            }
        }

        /// <summary>
        /// With isQualified false the id is skipped if already shown and the filter is checked
        /// first; with true the filter check is bypassed, so the caller must ensure the id
        /// matches. An id that a query put in the view meanwhile is not added twice.
        /// </summary>
        public void AddRecordToView(UInt32 newRecordId, bool isQualified)
        {
            Dbg.Traceln("AddRecordToView(" + newRecordId + ")");

            // Make sure it's not already there
            if (!isQualified)
            {
                lock (_currentView)
                {
                    if (_currentView.Contains(newRecordId))
                    {
                        return;
                    }
                }
            }

            if (isQualified || _assetDbQuery.Qualify(newRecordId, _currentFilter.XmlQuery))
            {
                // Add it
                lock (_currentView)
                {
                    // A query run since the record came lists it already
                    if (_currentView.Contains(newRecordId))
                        return;
                    // Locate inserts the id into the stored result and returns its position, which
                    // is valid as an index here only while both lists stay aligned; for that
                    // reason each insert and removal here updates both.
                    int recordIndex = _assetDbQuery.Locate(BrowserViewQueryId, newRecordId, LocateAction.AddToQueryResults);
                    Dbg.Traceln("Adding record (id=" + newRecordId + ") to view");
                    _currentView.Insert(recordIndex, newRecordId);
                }

                // Raised only when an id was actually inserted, because a duplicate returns before
                // this point.
                OnPropertyChanged("CurrentView");
            }
        }

        /// <summary>
        /// Filters the whole batch with one Qualify call, then inserts each match with the filter
        /// check skipped; an id that is already shown is caught by the check inside the lock. A
        /// null result adds nothing.
        /// </summary>
        public void AddRecordsToView(IEnumerable<UInt32> recordIds)
        {
            Dbg.Traceln("AddRecordsToView(MultipleRecords)");
            var recordIdList = new List<UInt32>(recordIds);
            recordIdList.Sort();
            var matchingRecordIds = _assetDbQuery.Qualify(recordIdList, _currentFilter.XmlQuery);
            if (matchingRecordIds == null)
                return;

            foreach (var recordId in matchingRecordIds)
            {
                AddRecordToView(recordId, true);
            }
        }

        /// <summary>
        /// Takes the id out of the stored query result, the visible list and the shared object
        /// cache under one lock, then raises the notice even when the id was not shown.
        /// </summary>
        public void RemoveRecordFromView(UInt32 recordId)
        {
            lock (_currentView)
            {
                Dbg.Traceln("Removing record (id=" + recordId + ") from view");
                _assetDbQuery.Locate(BrowserViewQueryId, recordId, LocateAction.RemoveFromQueryResults);
                _currentView.Remove(recordId);
                MediaBrowserSharedBackEnd.Instance.DeleteDbObjectFromCache(recordId);
            }
            OnPropertyChanged("CurrentView");
        }

        /// <summary>
        /// Removes every id under a single lock and raises one CurrentView notice for the whole
        /// batch, instead of one per id as RemoveRecordFromView in a loop would.
        /// </summary>
        public void RemoveRecordsFromView(IEnumerable<UInt32> recordIds)
        {
            lock (_currentView)
            {
                foreach (var recordId in recordIds)
                {
                    Dbg.Traceln("Removing record (id=" + recordId + ") from view");
                    _assetDbQuery.Locate(BrowserViewQueryId, recordId, LocateAction.RemoveFromQueryResults);
                    _currentView.Remove(recordId);
                    MediaBrowserSharedBackEnd.Instance.DeleteDbObjectFromCache(recordId);
                }
            }
            OnPropertyChanged("CurrentView");
        }

        public void ClearCachedSubClips(Guid masterRecordGuid)
        {
            MediaBrowserSharedBackEnd.Instance.DeleteSubRecordsFromCache(masterRecordGuid);
        }

        public void CreateSubClips(DbRecord masterRecord)
        {
            // Recreates subclips in database and updates masterRecord timestamp, causing record update event
            // that will cause a sync with the client's view of subclips.

            // Invalidate cache, because we don't know how many subclips there were before this call.
            ClearCachedSubClips(masterRecord.Guid);
            _assetDb.CreateSubClips(masterRecord.Guid);
            _assetDb.UpdateRecord(masterRecord);
        }

        public IClipboardObject PushToClipboard(IList<uint> recordIds)
        {
            return _assetDb.PushToClipboard(recordIds);
        }

        /// <summary>
        /// Static and looks up the database itself, so it needs no back-end instance. Returns the
        /// new record's id, or DbRecord.InvalidId when the service is missing or RealizeRecord
        /// fails.
        /// </summary>
        public static uint CreateLibraryClip(IDbObject dbObject)
        {
            IAssetDb assetDb = PublicInterface.Get<IAssetDb>();
            if (assetDb == null)
            {
                return DbRecord.InvalidId;
            }
            DbRecord newDbRecord;
            if (assetDb.RealizeRecord(dbObject.Record, out newDbRecord))
            {
                return newDbRecord.Id;
            }
            else
            {
                return DbRecord.InvalidId;
            }
        }

        /// <summary>
        /// Returns the live list itself; the updating methods lock on this same object, so a reader
        /// on another thread can take that lock to get a consistent view.
        /// </summary>
        public List<uint> CurrentView
        {
            get { return _currentView; }
        }

        /// <summary>
        /// Set by each rebuild from the pending reset flag and left alone by in-place updates;
        /// listeners read it on the CurrentView notice to decide whether to keep the selection, and
        /// may clear it.
        /// </summary>
        public bool NeedViewReset
        {
            get { return _needViewReset; }
            set { _needViewReset = value; }
        }

        /// <summary>
        /// Reads a public property of the record by name through reflection; returns null when the
        /// record is not found, its type has no such property, or the value itself is null.
        /// </summary>
        public Object GetPropertyForRecord(UInt32 recordId, String propName)
        {
            IDbObject dbObject = GetDbObject(recordId);
            if (dbObject == null)
                return null;

            System.Reflection.PropertyInfo pInfo = dbObject.Record.GetType().GetProperty(propName);
            if (pInfo != null)
                return pInfo.GetValue(dbObject.Record, null);

            return null;
        }
        
        /// <summary>
        /// A subrecord reads its in and out points through its parent record id and sub-id path;
        /// any other record uses its Guid.
        /// </summary>
        public Boolean GetRecordClipInOut(DbRecord record, out MTime clipIn, out MTime clipOut)
        {
            DbSubRecord subRecord = record as DbSubRecord;
            if (subRecord != null)
                return GetSubRecordClipInOut(subRecord, out clipIn, out clipOut);

            return _assetDbQuery.GetRecordClipInOut(record.Guid, out clipIn, out clipOut);
        }

        public Boolean GetSubRecordClipInOut(DbSubRecord subRecord, out MTime clipIn, out MTime clipOut)
        {
            return _assetDbQuery.GetSubRecordClipInOut(subRecord.SuperRecordId, subRecord.SubIdPath, out clipIn, out clipOut);
        }

        public void RefreshRecord(UInt32 recordId)
        {
            MediaBrowserSharedBackEnd.Instance.RefreshRecord(recordId);
        }

        /// <summary>
        /// Commits through the command sequence instead of the database directly; an id with no
        /// cached object is ignored.
        /// </summary>
        public void CommitRecord(UInt32 recordId)
        {
            IDbObject dbObject = GetDbObject(recordId);
            if (dbObject == null)
                return;

            IAssetDbCommitRecordCmd cmd = CreateCommand<IAssetDbCommitRecordCmd>();
            cmd.Record = dbObject.Record;
            CommandSequence.Execute(cmd);
        }

        public IDbObject GetDbObject(UInt32 recordId)
        {
            return MediaBrowserSharedBackEnd.Instance.GetDbObject(recordId);
        }

        public IAssetFilter CurrentFilter
        {
            get
            {
                return _currentFilter;
            }
        }

        public BrowserSortKey SortKey
        {
            get
            {
                return _sortKey;
            }
            // Each of the four sort and group setters asks for a debounced refresh with reset only
            // when the value really changes, so assigning the same value keeps the user's
            // selection.
            set
            {
                if (_sortKey != value)
                {
                    _sortKey = value;
                    RefreshRecordView(true);
                }
            }
        }

        public ListSortDirection SortOrder
        {
            get
            {
                return _sortOrder;
            }
            set
            {
                if (_sortOrder != value)
                {
                    _sortOrder = value;
                    RefreshRecordView(true);
                }
            }
        }

        public BrowserSortKey GroupKey
        {
            get
            {
                return _groupKey;
            }
            set
            {
                if (_groupKey != value)
                {
                    _groupKey = value;
                    RefreshRecordView(true);
                }
            }
        }

        public ListSortDirection GroupOrder
        {
            get
            {
                return _groupOrder;
            }
            set
            {
                if (_groupOrder != value)
                {
                    _groupOrder = value;
                    RefreshRecordView(true);
                }
            }
        }

        /// <summary>
        /// Ids in display order. This list object is also the lock for every view update, so it is
        /// cleared and refilled rather than replaced.
        /// </summary>
        private List<uint> _currentView = new List<uint>();
        private List<uint> _currentViewPendingRecordIds = new List<uint>();
        private List<uint> _currentViewPendingRemoves = new List<uint>();
        private AssetFilter _currentFilter;
        private IAssetDbQuery _assetDbQuery;
        private IAssetDb _assetDb;
        /// <summary>
        /// Group and sort both start as file name, ascending.
        /// </summary>
        private BrowserSortKey _sortKey = BrowserSortKey.FileName; 
        private ListSortDirection _sortOrder = ListSortDirection.Ascending;
        private BrowserSortKey _groupKey = BrowserSortKey.FileName;
        private ListSortDirection _groupOrder = ListSortDirection.Ascending;
        private bool _needViewReset = false;
        /// <summary>
        /// Pending reset request: any refresh call with reset sets it, and only a finished rebuild
        /// clears it, so one reset survives until the debounced query runs.
        /// </summary>
        private bool _refreshRecordViewReset = false;
        /// <summary>
        /// Holds a timer only while a debounced refresh is pending; the callback sets it back to
        /// null.
        /// </summary>
        private Timer _refreshRecordViewTimer;
        private bool _isUpdateViewEnabled;
        private bool _dbChangeHandlerInstalled;
        private IList<uint> _selectedRecords = new List<uint>();
    }
}
