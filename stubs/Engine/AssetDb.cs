// Stand-in for the native media engine, which is outside this code: its asset database. It keeps
// the records in memory, each as a copy of the record it was given (made with the record's copy
// constructor), gives a new record the next id from 1 and a Guid, and tells of every change
// through the AssetDbChanged event of the query service (AssetDbQuery).
using System;
using System.Collections.Generic;
using System.Linq;
using Braveren.TaltaNia.AssetDb;

namespace EngineStandIn
{
    public class AssetDb : IAssetDb
    {
        /// <summary>
        /// The change event the engine raises.
        /// </summary>
        private class ChangedEventArgs : AssetDbChangedEventArgs
        {
            public ChangedEventArgs(AssetDbChangedAction action, IList<uint> recordIds, string tagName, string tagSysClassId, string oldTagName)
                : base(action, recordIds, tagName, tagSysClassId, oldTagName, oldTagName == null ? null : tagSysClassId)
            {
            }
        }

        internal readonly object Lock = new object();
        internal readonly SortedDictionary<uint, DbRecord> Records = new SortedDictionary<uint, DbRecord>();
        /// <summary>
        /// The quick checksum of each file record's file, taken when the record is written while
        /// its file is there; it stays when the file goes.
        /// </summary>
        internal readonly Dictionary<uint, Guid> QuickCrcs = new Dictionary<uint, Guid>();
        internal readonly HashSet<string> Tags = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        internal readonly Dictionary<string, HashSet<string>> SystemTags = new Dictionary<string, HashSet<string>>();
        internal bool IsRunning;
        internal EventHandler<AssetDbChangedEventArgs> Changed;
        private uint _lastId;

        public string Description
        {
            get { return "AssetDb"; }
        }

        public void StartUp()
        {
            IsRunning = true;
            Raise(AssetDbChangedAction.StartSessionCompleted, null);
        }

        public void StartUp(string directory)
        {
            throw new NotSupportedException();
        }

        public void ShutDown()
        {
            IsRunning = false;
            Raise(AssetDbChangedAction.EndSessionCompleted, null);
        }

        /// <summary>
        /// Gives the record its id (and a Guid when it has none) and keeps a copy; false when a
        /// record with its Guid is there already.
        /// </summary>
        public bool AddRecord(DbRecord record)
        {
            lock (Lock)
            {
                if (record.Guid != Guid.Empty && Records.Values.Any(r => r.Guid == record.Guid))
                    return false;
                record.Id = ++_lastId;
                if (record.Guid == Guid.Empty)
                    record.Guid = Guid.NewGuid();
                Store(record);
            }
            Raise(AssetDbChangedAction.RecordAdded, new List<uint> { record.Id });
            return true;
        }

        /// <summary>
        /// Replaces the record of the same id; false when there is none.
        /// </summary>
        public bool UpdateRecord(DbRecord record)
        {
            lock (Lock)
            {
                if (!Records.ContainsKey(record.Id))
                    return false;
                Store(record);
            }
            Raise(AssetDbChangedAction.RecordChanged, new List<uint> { record.Id });
            return true;
        }

        public bool RealizeRecord(DbRecord record, out DbRecord realizedRecord)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Removes every record that the query selects.
        /// </summary>
        public void RemoveRecords(string query)
        {
            Func<DbRecord, bool> test = QueryExpression.Parse(query);
            List<uint> ids;
            lock (Lock)
            {
                ids = Records.Values.Where(test).Select(r => r.Id).ToList();
                foreach (uint id in ids)
                    Remove(id);
            }
            if (ids.Count > 0)
                Raise(AssetDbChangedAction.RecordDeleted, ids);
        }

        public bool RemoveRecord(uint recordId)
        {
            lock (Lock)
            {
                if (!Remove(recordId))
                    return false;
            }
            Raise(AssetDbChangedAction.RecordDeleted, new List<uint> { recordId });
            return true;
        }

        public void Purge()
        {
            throw new NotSupportedException();
        }

        public bool AddTag(string tag)
        {
            return AddSystemTag(null, tag);
        }

        /// <summary>
        /// Adds the tag to the tags of its class (a null class: the filter tags); false when it is there.
        /// </summary>
        public bool AddSystemTag(string systemTagClassId, string tag)
        {
            lock (Lock)
            {
                if (!TagsOf(systemTagClassId).Add(tag))
                    return false;
            }
            Raise(AssetDbChangedAction.TagAdded, null, tag, systemTagClassId);
            return true;
        }

        public bool DeleteTag(string tag)
        {
            return DeleteSystemTag(null, tag);
        }

        /// <summary>
        /// Deletes the tag from the tags of its class; the records that carry it keep it.
        /// </summary>
        public bool DeleteSystemTag(string systemTagClassId, string tag)
        {
            lock (Lock)
            {
                if (!TagsOf(systemTagClassId).Remove(tag))
                    return false;
            }
            Raise(AssetDbChangedAction.TagDeleted, null, tag, systemTagClassId);
            return true;
        }

        public bool RenameTag(string tag, string newTag)
        {
            return RenameSystemTag(null, tag, newTag);
        }

        /// <summary>
        /// Renames the tag in the tags of its class (onto a tag that is there, the two become one);
        /// the records that carry it keep it. False when the class has no such tag.
        /// </summary>
        public bool RenameSystemTag(string systemTagClassId, string tag, string newTag)
        {
            lock (Lock)
            {
                HashSet<string> tags = TagsOf(systemTagClassId);
                if (!tags.Remove(tag))
                    return false;
                tags.Add(newTag);
            }
            Raise(AssetDbChangedAction.TagRenamed, null, newTag, systemTagClassId, tag);
            return true;
        }

        public void CreateSubClips(Guid masterRecordGuid)
        {
            throw new NotSupportedException();
        }

        public Braveren.TaltaNia.IClipboardObject PushToClipboard(IList<uint> recordIds)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Puts back a removed record under its id.
        /// </summary>
        internal void RestoreRecord(DbRecord record)
        {
            lock (Lock)
                Store(record);
            Raise(AssetDbChangedAction.RecordAdded, new List<uint> { record.Id });
        }

        /// <summary>
        /// A copy of the record, taken apart from the one the caller holds.
        /// </summary>
        internal static DbRecord Copy(DbRecord record)
        {
            DbRecord copy = (DbRecord)Activator.CreateInstance(record.GetType(), record);
            copy.MarkClean();
            return copy;
        }

        /// <summary>
        /// The tags of the class; a null class gives the filter tags. Called under Lock.
        /// </summary>
        internal HashSet<string> TagsOf(string systemTagClassId)
        {
            if (systemTagClassId == null)
                return Tags;
            HashSet<string> tags;
            if (!SystemTags.TryGetValue(systemTagClassId, out tags))
                SystemTags[systemTagClassId] = tags = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            return tags;
        }

        private void Store(DbRecord record)
        {
            record.MarkClean();
            Records[record.Id] = Copy(record);
            DbFileRecord file = record as DbFileRecord;
            if (file != null && System.IO.File.Exists(file.FullPath))
                QuickCrcs[record.Id] = MediaManager.QuickCrc(file.FullPath);
        }

        private bool Remove(uint recordId)
        {
            QuickCrcs.Remove(recordId);
            return Records.Remove(recordId);
        }

        private void Raise(AssetDbChangedAction action, IList<uint> recordIds, string tagName = null, string tagSysClassId = null, string oldTagName = null)
        {
            EventHandler<AssetDbChangedEventArgs> changed = Changed;
            if (changed != null)
                changed(this, new ChangedEventArgs(action, recordIds, tagName, tagSysClassId, oldTagName));
        }
    }
}
