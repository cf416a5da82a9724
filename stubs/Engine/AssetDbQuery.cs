// Stand-in for the native media engine, which is outside this code: the query service of its asset
// database. It answers from the records that AssetDb holds; the XML queries are read by
// QueryExpression. A record is handed out as a copy in a database object, whose images the
// thumbnail cache (ThumbnailCache.cs) makes.
// It keeps the sorted query results for a caller (under the caller's results id), so that Locate
// can tell where a record falls in them as records change, come and go; it gives the groups a
// record falls in when the library groups by a key, and refreshes a database object handed out
// before.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Braveren.AppFramework;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;

namespace EngineStandIn
{
    public class AssetDbQuery : IAssetDbQuery
    {
        /// <summary>
        /// A record handed out by the database.
        /// </summary>
        private class DbObject : IDbObject
        {
            public DbObject(DbRecord record)
            {
                Record = record;
            }

            public DbRecord Record { get; set; }

            /// <summary>
            /// The size of the image and whether it keeps the record's aspect.
            /// </summary>
            public ImageParameterUsageFlags[] SupportedParameterUsages
            {
                get { return MediaInfo.ImageUsages; }
            }

            /// <summary>
            /// The record's thumbnail from the published thumbnail cache, of the size asked for.
            /// </summary>
            public ICacheRequest GetImage(ICacheDataTarget target, ImageParameters parameters, ThumbnailRequestOptions options, object state)
            {
                ThumbnailCache cache = PublicInterface.Get<ICache>() as ThumbnailCache;
                return cache == null ? null : cache.RequestThumbnail(Record, target, (int)parameters.Width, (int)parameters.Height,
                    !parameters.DontKeepAspect, (options & ThumbnailRequestOptions.GetCachedOnly) != 0, state);
            }
        }

        private readonly AssetDb _db;

        public AssetDbQuery(AssetDb db)
        {
            _db = db;
        }

        public string Description
        {
            get { return "AssetDbQuery"; }
        }

        public event EventHandler<AssetDbChangedEventArgs> AssetDbChanged
        {
            add { lock (_db.Lock) _db.Changed += value; }
            remove { lock (_db.Lock) _db.Changed -= value; }
        }

        public bool IsRunning
        {
            get { return _db.IsRunning; }
        }

        public void WaitStartUp()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// A file pattern finds the record of the checksum, or else of the path (ignoring case and
        /// the kind of slash); an effect pattern the record of its three ids.
        /// </summary>
        public bool FindRecord(DbRecordKeyPattern pattern, out uint recordId)
        {
            Func<DbRecord, bool> match;
            DbFileRecordKeyPattern file = pattern as DbFileRecordKeyPattern;
            DbFxRecordKeyPattern fx = pattern as DbFxRecordKeyPattern;
            DbSubClipKeyPattern scene = pattern as DbSubClipKeyPattern;
            if (scene != null)
                return FindScene(scene, out recordId);
            if (file != null && file.Crc != Guid.Empty)
                match = r => r is DbFileRecord && r.Crc == file.Crc;
            else if (file != null)
                match = r => r is DbFileRecord && string.Equals(Slashed(((DbFileRecord)r).FullPath), Slashed(file.Pattern), StringComparison.OrdinalIgnoreCase);
            else if (fx != null)
                match = r => r is DbFxRecord && ((DbFxRecord)r).EngineGuid == fx.EngineId && ((DbFxRecord)r).EffectGuid == fx.OperatorId && ((DbFxRecord)r).UIGuid == fx.UIId;
            else
                throw new NotSupportedException();
            DbRecord found = Where(match).FirstOrDefault();
            recordId = found == null ? DbRecord.InvalidId : found.Id;
            return found != null;
        }

        public bool FindRecord(DbRecordKeyPattern pattern, out Guid recordGuid)
        {
            uint recordId;
            bool found = FindRecord(pattern, out recordId);
            recordGuid = found ? Get(recordId).Guid : Guid.Empty;
            return found;
        }

        public List<uint> FindSubRecords(uint superRecordId)
        {
            DbRecord super = Get(superRecordId);
            if (super == null)
                return new List<uint>();
            return Ids(r => r is DbSubRecord && ((DbSubRecord)r).SuperRecordId == super.Guid);
        }

        public List<uint> FindRecordsMatchingQuickCrc(Guid quickCrc)
        {
            lock (_db.Lock)
                return _db.QuickCrcs.Where(p => p.Value == quickCrc).Select(p => p.Key).OrderBy(id => id).ToList();
        }

        public uint FindRecordMatchingCrc(Guid crc)
        {
            DbRecord found = Where(r => r is DbFileRecord && r.Crc == crc).FirstOrDefault();
            return found == null ? DbRecord.InvalidId : found.Id;
        }

        /// <summary>
        /// The id of the record whose Guid the sub record names; InvalidId when there is none.
        /// </summary>
        public uint GetSuperRecord(DbSubRecord subRecord)
        {
            DbRecord found = subRecord == null ? null : Where(r => r.Guid == subRecord.SuperRecordId).FirstOrDefault();
            return found == null ? DbRecord.InvalidId : found.Id;
        }

        public List<uint> Query(string queryExpression)
        {
            return Ids(QueryExpression.Parse(queryExpression));
        }

        public List<uint> QueryStoreResults(string queryExpression, int storedResultsId)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Sorts by the first key, then by the second; Unsorted keeps the order. Ids of no record are left out.
        /// A creation date first sorts by the day it groups a record in, so the second key orders the day.
        /// </summary>
        public List<uint> Sort(IEnumerable<uint> recordIds, DbRecordSortKey level1SortKey, DbRecordSortOrder level1SortOrder,
                               DbRecordSortKey level2SortKey, DbRecordSortOrder level2SortOrder)
        {
            IEnumerable<DbRecord> records = recordIds.Select(Get).Where(r => r != null).ToList();
            IOrderedEnumerable<DbRecord> sorted = records.OrderBy(r => 0);
            foreach (var level in new[] { Tuple.Create(level1SortKey == DbRecordSortKey.CreationDate ? r => GetGroupNameForRecord(r, level1SortKey) : SortKey(level1SortKey), level1SortOrder),
                                          Tuple.Create(SortKey(level2SortKey), level2SortOrder) })
            {
                Func<DbRecord, IComparable> key = level.Item1;
                if (key != null)
                    sorted = level.Item2 == DbRecordSortOrder.Descending ? sorted.ThenByDescending(key) : sorted.ThenBy(key);
            }
            return sorted.Select(r => r.Id).ToList();
        }

        public bool Qualify(uint recordId, string queryExpression)
        {
            return Qualify(new List<uint> { recordId }, queryExpression).Count > 0;
        }

        public IList<uint> Qualify(IList<uint> recordIds, string queryExpression)
        {
            Func<DbRecord, bool> test = QueryExpression.Parse(queryExpression);
            return recordIds.Where(id => { DbRecord r = Get(id); return r != null && test(r); }).ToList();
        }

        public bool RecordExists(uint recordId)
        {
            return Get(recordId) != null;
        }

        /// <summary>
        /// A database object of a copy of the record; null when there is none.
        /// </summary>
        public IDbObject GetDbObject(uint recordId)
        {
            DbRecord record = Get(recordId);
            return record == null ? null : new DbObject(record);
        }

        public IDbObject GetDbObject(Guid recordGuid)
        {
            DbRecord found = Where(r => r.Guid == recordGuid).FirstOrDefault();
            return found == null ? null : new DbObject(found);
        }

        public string GetRecordDocumentFileName(uint recordId)
        {
            throw new NotSupportedException();
        }

        public IEnumerable<string> Tags
        {
            get { return GetSystemTags(null); }
        }

        public IEnumerable<string> RecentlyAddedTags
        {
            get { return GetRecentlyAddedSystemTags(null); }
        }

        public IEnumerable<string> GetSystemTags(string systemTagId)
        {
            lock (_db.Lock)
                return _db.TagsOf(systemTagId).ToList();
        }

        /// <summary>
        /// The tags of the class, the one added last first.
        /// </summary>
        public IEnumerable<string> GetRecentlyAddedSystemTags(string systemTagId)
        {
            lock (_db.Lock)
                return _db.RecentTagsOf(systemTagId).ToList();
        }

        public bool QueryTag(string tag)
        {
            return QuerySystemTag(null, tag);
        }

        public bool QuerySystemTag(string systemTagId, string tag)
        {
            lock (_db.Lock)
                return _db.TagsOf(systemTagId).Contains(tag);
        }

        /// <summary>
        /// The id of the virtual clip (a record with no file of its own) of the guid; InvalidId
        /// when there is none.
        /// </summary>
        public uint VirtualIdForGuid(Guid recordGuid)
        {
            DbRecord found = Where(r => r.Guid == recordGuid && (r.StatusFlags & DbRecordStatusFlags.VirtualClip) != 0).FirstOrDefault();
            return found == null ? DbRecord.InvalidId : found.Id;
        }

        /// <summary>
        /// The virtual clip of the id; null when the id is of none.
        /// </summary>
        public DbRecord GetVirtualRecord(uint recordId)
        {
            DbRecord record = Get(recordId);
            return record != null && (record.StatusFlags & DbRecordStatusFlags.VirtualClip) != 0 ? record : null;
        }

        /// <summary>
        /// The part of its media that the record stands for: a scene's part of its video, all of
        /// another record's media. False when there is no such record.
        /// </summary>
        public bool GetRecordClipInOut(Guid recordGuid, out MTime clipIn, out MTime clipOut)
        {
            DbRecord record = Where(r => r.Guid == recordGuid).FirstOrDefault();
            DbSubRecord scene = record as DbSubRecord;
            if (scene != null)
                return GetSubRecordClipInOut(scene.SuperRecordId, scene.SubIdPath, out clipIn, out clipOut);
            clipIn = record == null ? MTime.Unassigned : MTime.Zero;
            clipOut = record == null ? MTime.Unassigned : record.Duration;
            return record != null;
        }

        public bool GetSubRecordClipInOut(Guid masterGuid, int[] subIdPath, out MTime clipIn, out MTime clipOut)
        {
            lock (_db.Lock)
                return _db.SceneClipInOut(masterGuid, subIdPath, out clipIn, out clipOut);
        }

        /// <summary>
        /// The scene of the video (by its record id) that holds the offset; with no offset, the
        /// first.
        /// </summary>
        private bool FindScene(DbSubClipKeyPattern pattern, out uint recordId)
        {
            recordId = DbRecord.InvalidId;
            DbRecord master = Get(pattern.SuperRecordId);
            if (master == null)
                return false;
            lock (_db.Lock)
                foreach (DbSubRecord scene in _db.ScenesOf(master.Guid).OrderBy(r => r.SubIdPath[0]))
                {
                    MTime clipIn, clipOut;
                    if (_db.SceneClipInOut(master.Guid, scene.SubIdPath, out clipIn, out clipOut)
                        && (!pattern.Offset.IsAssigned || (pattern.Offset >= clipIn && pattern.Offset < clipOut)))
                    {
                        recordId = scene.Id;
                        return true;
                    }
                }
            return false;
        }

        public bool IsRecordLocked(Guid recordGuid)
        {
            throw new NotSupportedException();
        }

        private static Func<DbRecord, IComparable> SortKey(DbRecordSortKey key)
        {
            switch (key)
            {
                case DbRecordSortKey.Unsorted: return null;
                case DbRecordSortKey.DisplayGroup:
                case DbRecordSortKey.Folder: return r => r.DisplayGroupName ?? "";
                case DbRecordSortKey.DisplayName: return r => r.DisplayName ?? "";
                case DbRecordSortKey.Rating: return r => r.Rating;
                case DbRecordSortKey.CreationDate: return r => r.CreationTime;
                case DbRecordSortKey.ModifiedDate: return r => r.ModificationTime;
                case DbRecordSortKey.FileSize: return r => r is DbFileRecord ? ((DbFileRecord)r).FileSize : 0;
                case DbRecordSortKey.AssetType: return r => r.AssetType;
                case DbRecordSortKey.FileExtension: return r => QueryExpression.FilePart(r, 2).FirstOrDefault() ?? "";
                case DbRecordSortKey.Duration: return r => r.Duration.IsAssigned ? r.Duration.Seconds : -1;
                case DbRecordSortKey.Tags: return r => r.Tags.FirstOrDefault() ?? "";
                case DbRecordSortKey.SystemTags: return r => r.SystemTagClassIds.SelectMany(r.GetSystemTags).FirstOrDefault() ?? "";
            }
            throw new NotSupportedException();
        }

        private static string Slashed(string path)
        {
            return path == null ? null : path.Replace('\\', '/');
        }

        /// <summary>
        /// A copy of the record of the id; null when there is none.
        /// </summary>
        private DbRecord Get(uint recordId)
        {
            lock (_db.Lock)
            {
                DbRecord record;
                return _db.Records.TryGetValue(recordId, out record) ? AssetDb.Copy(record) : null;
            }
        }

        /// <summary>
        /// Copies of the records that match, in the order of their ids.
        /// </summary>
        private List<DbRecord> Where(Func<DbRecord, bool> match)
        {
            lock (_db.Lock)
                return _db.Records.Values.Where(match).Select(AssetDb.Copy).ToList();
        }

        private List<uint> Ids(Func<DbRecord, bool> match)
        {
            lock (_db.Lock)
                return _db.Records.Values.Where(match).Select(r => r.Id).ToList();
        }

        /// <summary>
        /// The results kept for one id, with the order they are sorted in.
        /// </summary>
        private class StoredResults
        {
            public List<uint> Ids;
            public DbRecordSortKey Key1, Key2;
            public DbRecordSortOrder Order1, Order2;
        }

        private readonly Dictionary<int, StoredResults> _storedResults = new Dictionary<int, StoredResults>();

        /// <summary>
        /// The records of the query, sorted; kept under the results id for Locate.
        /// </summary>
        public List<uint> Query(string queryExpression, DbRecordSortKey level1SortKey, DbRecordSortOrder level1SortOrder,
                                DbRecordSortKey level2SortKey, DbRecordSortOrder level2SortOrder, int queryResultsId)
        {
            List<uint> ids = Sort(Query(queryExpression), level1SortKey, level1SortOrder, level2SortKey, level2SortOrder);
            lock (_storedResults)
                _storedResults[queryResultsId] = new StoredResults
                {
                    Ids = new List<uint>(ids), Key1 = level1SortKey, Order1 = level1SortOrder, Key2 = level2SortKey, Order2 = level2SortOrder
                };
            return ids;
        }

        /// <summary>
        /// Where the record falls in the kept results, sorted by the records as they are now: None
        /// only looks, AddToQueryResults takes the record in first, RemoveFromQueryResults takes it
        /// out (giving where it was). -1 when the record is not in them. An id that no query kept
        /// results under yet has none, so AddToQueryResults starts them with the record.
        /// </summary>
        public int Locate(int queryResultsId, uint recordId, LocateAction action)
        {
            lock (_storedResults)
            {
                StoredResults stored;
                if (!_storedResults.TryGetValue(queryResultsId, out stored))
                    _storedResults[queryResultsId] = stored = new StoredResults { Ids = new List<uint>() };
                if (action == LocateAction.AddToQueryResults && !stored.Ids.Contains(recordId))
                    stored.Ids.Add(recordId);
                stored.Ids = Sort(stored.Ids, stored.Key1, stored.Order1, stored.Key2, stored.Order2);
                int index = stored.Ids.IndexOf(recordId);
                if (action == LocateAction.RemoveFromQueryResults && index >= 0)
                    stored.Ids.RemoveAt(index);
                return index;
            }
        }

        /// <summary>
        /// Gives the object the record as the database holds it now.
        /// </summary>
        public void RefreshDbObject(IDbObject dbObject)
        {
            DbObject own = dbObject as DbObject;
            DbRecord current = own == null ? null : Get(own.Record.Id);
            if (current != null)
                own.Record = current;
        }

        public void RefreshDbObject(IDbObject dbObject, AssetDbChangedEventArgs e)
        {
            RefreshDbObject(dbObject);
        }

        public string GetGroupNameForRecord(uint recordId, DbRecordSortKey groupKey)
        {
            DbRecord record = Get(recordId);
            return record == null ? null : GetGroupNameForRecord(record, groupKey);
        }

        /// <summary>
        /// The path of the record's group, its levels joined by '/': the folder of a file (of a
        /// scene: of its master's file), year/month/day of a date, or the one value of the key.
        /// </summary>
        public string GetGroupNameForRecord(DbRecord record, DbRecordSortKey groupKey)
        {
            return string.Join("/", GroupLevels(record, groupKey));
        }

        /// <summary>
        /// One range for each level of the record's group path, named by the path up to that level;
        /// date levels give the year, month or day they span.
        /// </summary>
        public IList<GroupValueRange> GetGroupValueRangeForRecord(uint recordId, DbRecordSortKey groupKey)
        {
            DbRecord record = Get(recordId);
            if (record == null)
                return null;
            List<string> levels = GroupLevels(record, groupKey);
            List<GroupValueRange> ranges = new List<GroupValueRange>();
            bool isDate = groupKey == DbRecordSortKey.CreationDate || groupKey == DbRecordSortKey.ModifiedDate;
            DateTime date = groupKey == DbRecordSortKey.ModifiedDate ? record.ModificationTime : record.CreationTime;
            // A key of whole numbers (the rating, the asset type) groups by its one value.
            bool isFolder = groupKey == DbRecordSortKey.DisplayGroup || groupKey == DbRecordSortKey.Folder;
            Func<DbRecord, IComparable> key = isDate || isFolder ? null : SortKey(groupKey);
            object number = key == null ? null : key(record);
            // A folder level starts with the folder up to it, as File.Path gives it (with the
            // slashes that the folder begins with).
            string folder = isFolder ? GroupFolder(record) : null;
            string root = folder == null ? "" : folder.Substring(0, folder.Length - folder.TrimStart('/').Length);
            for (int level = 0; level < levels.Count; level++)
            {
                string path = string.Join("/", levels.Take(level + 1));
                if (isDate)
                {
                    DateTime start = level == 0 ? new DateTime(date.Year, 1, 1) : level == 1 ? new DateTime(date.Year, date.Month, 1) : date.Date;
                    DateTime end = (level == 0 ? start.AddYears(1) : level == 1 ? start.AddMonths(1) : start.AddDays(1)).AddTicks(-1);
                    ranges.Add(new GroupDateValueRange { RangeAsString = path, RangeStart = start, RangeEnd = end });
                }
                else if (number is int || number is uint)
                {
                    int value = Convert.ToInt32(number, CultureInfo.InvariantCulture);
                    ranges.Add(new GroupIntValueRange { RangeAsString = path, RangeStart = value, RangeEnd = value });
                }
                else
                {
                    string start = folder == null ? levels[level] : root + path;
                    ranges.Add(new GroupStringValueRange { RangeAsString = path, RangeStart = start, RangeEnd = start });
                }
            }
            return ranges;
        }

        /// <summary>
        /// The folder of a file record (of a scene: of its master's file), or the effect group of
        /// another record, with '/' between its levels.
        /// </summary>
        private string GroupFolder(DbRecord record)
        {
            DbSubRecord scene = record as DbSubRecord;
            DbRecord master = scene == null ? null : Where(r => r.Guid == scene.SuperRecordId).FirstOrDefault();
            DbFileRecord file = (master ?? record) as DbFileRecord;
            return Slashed(file != null ? file.DirectoryName : record.DisplayGroupName) ?? "";
        }

        private List<string> GroupLevels(DbRecord record, DbRecordSortKey groupKey)
        {
            switch (groupKey)
            {
                case DbRecordSortKey.DisplayGroup:
                case DbRecordSortKey.Folder:
                    return GroupFolder(record).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                case DbRecordSortKey.CreationDate:
                case DbRecordSortKey.ModifiedDate:
                    DateTime date = groupKey == DbRecordSortKey.ModifiedDate ? record.ModificationTime : record.CreationTime;
                    return new List<string> { date.ToString("yyyy", CultureInfo.InvariantCulture), date.ToString("MM", CultureInfo.InvariantCulture), date.ToString("dd", CultureInfo.InvariantCulture) };
                case DbRecordSortKey.Unsorted:
                    return new List<string> { "" };
            }
            Func<DbRecord, IComparable> key = SortKey(groupKey);
            return new List<string> { key == null ? "" : Convert.ToString(key(record), CultureInfo.InvariantCulture) };
        }
    }
}
