// Stand-in for the native media engine, which is outside this code: the sorted query results
// that its asset database keeps for a caller (under the caller's results id), so that Locate can
// tell where a record falls in them as records change, come and go; the groups a record falls in
// when the library groups by a key; and the refresh of a database object handed out before.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Braveren.TaltaNia.AssetDb;

namespace EngineStandIn
{
    public partial class AssetDbQuery
    {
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
        /// out (giving where it was). -1 when the record is not in them, or no results are kept
        /// under the id.
        /// </summary>
        public int Locate(int queryResultsId, uint recordId, LocateAction action)
        {
            lock (_storedResults)
            {
                StoredResults stored;
                if (!_storedResults.TryGetValue(queryResultsId, out stored))
                    return -1;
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
            for (int level = 0; level < levels.Count; level++)
            {
                string path = string.Join("/", levels.Take(level + 1));
                if (isDate)
                {
                    DateTime start = level == 0 ? new DateTime(date.Year, 1, 1) : level == 1 ? new DateTime(date.Year, date.Month, 1) : date.Date;
                    DateTime end = (level == 0 ? start.AddYears(1) : level == 1 ? start.AddMonths(1) : start.AddDays(1)).AddTicks(-1);
                    ranges.Add(new GroupDateValueRange { RangeAsString = path, RangeStart = start, RangeEnd = end });
                }
                else
                {
                    ranges.Add(new GroupStringValueRange { RangeAsString = path, RangeStart = levels[level], RangeEnd = levels[level] });
                }
            }
            return ranges;
        }

        private List<string> GroupLevels(DbRecord record, DbRecordSortKey groupKey)
        {
            switch (groupKey)
            {
                case DbRecordSortKey.DisplayGroup:
                    DbSubRecord scene = record as DbSubRecord;
                    DbRecord master = scene == null ? null : Where(r => r.Guid == scene.SuperRecordId).FirstOrDefault();
                    DbFileRecord file = (master ?? record) as DbFileRecord;
                    string folder = file != null ? file.DirectoryName : record.DisplayGroupName;
                    return (folder ?? "").Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries).ToList();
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
