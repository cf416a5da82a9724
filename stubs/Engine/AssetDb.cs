// Stand-in for the native media engine, which is outside this code: its asset database. It keeps
// the records in memory, each as a copy of the record it was given (made with the record's copy
// constructor), gives a new record the next id from 1 and a Guid, and tells of every change
// through the AssetDbChanged event of the query service (AssetDbQuery). The tags a written record
// carries join the database's tags of their class, which remember the order they were added in;
// a system tag (a collection) that is deleted is taken off the records that carry it. It keeps the scene starts that the scene detector (VideoSceneDetector.cs) found in a video, and
// makes a scene sub-record of the video for each scene (CreateSubClips); a video whose scene
// information is taken away loses its scenes.
using System;
using System.Collections.Generic;
using System.Linq;
using Braveren.TaltaNia;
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
        /// <summary>
        /// The tags of each class (the filter tags under ""), the one added last first.
        /// </summary>
        internal readonly Dictionary<string, List<string>> RecentTags = new Dictionary<string, List<string>>();
        /// <summary>
        /// The scene starts (seconds, the first at 0) of each video, by the video's Guid.
        /// </summary>
        internal readonly Dictionary<Guid, List<double>> SceneStarts = new Dictionary<Guid, List<double>>();
        /// <summary>
        /// The scene starts that each video's scene records were made from (a record's sub-id is
        /// its index in them).
        /// </summary>
        private readonly Dictionary<Guid, List<double>> _recordedSceneStarts = new Dictionary<Guid, List<double>>();
        internal bool IsRunning;
        internal EventHandler<AssetDbChangedEventArgs> Changed;
        private uint _lastId;
        /// <summary>
        /// The tags (class, tag) that written records brought in, reported after the records.
        /// </summary>
        private readonly List<Tuple<string, string>> _newTags = new List<Tuple<string, string>>();

        public string Description
        {
            get { return "AssetDb"; }
        }

        /// <summary>
        /// Opens the database empty: no records, tags, scenes or listeners of an earlier start; the
        /// ids go on from there, as the code keeps records by their ids.
        /// </summary>
        public void StartUp()
        {
            lock (Lock)
            {
                Records.Clear();
                QuickCrcs.Clear();
                Tags.Clear();
                SystemTags.Clear();
                RecentTags.Clear();
                SceneStarts.Clear();
                _recordedSceneStarts.Clear();
                _newTags.Clear();
                Changed = null;
            }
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
        /// <summary>
        /// Replaces the record of the same id; false when there is none. A record whose Offline
        /// flag changes is reported Online or Offline too; a video that loses its scene
        /// information loses its scenes.
        /// </summary>
        public bool UpdateRecord(DbRecord record)
        {
            DbRecord before;
            lock (Lock)
            {
                if (!Records.TryGetValue(record.Id, out before))
                    return false;
                Store(record);
            }
            Raise(AssetDbChangedAction.RecordChanged, new List<uint> { record.Id });
            DbRecordStatusFlags changed = before.StatusFlags ^ record.StatusFlags;
            if ((changed & DbRecordStatusFlags.Offline) != 0)
                Raise((record.StatusFlags & DbRecordStatusFlags.Offline) != 0 ? AssetDbChangedAction.Offline : AssetDbChangedAction.Online, new List<uint> { record.Id });
            if ((changed & before.StatusFlags & DbRecordStatusFlags.HasSceneInformation) != 0)
            {
                lock (Lock)
                    SceneStarts.Remove(record.Guid);
                CreateSubClips(record.Guid);
            }
            return true;
        }

        /// <summary>
        /// Writes the record: a record the database holds is updated, another one is added.
        /// </summary>
        public bool RealizeRecord(DbRecord record, out DbRecord realizedRecord)
        {
            bool held;
            lock (Lock)
                held = Records.ContainsKey(record.Id);
            realizedRecord = record;
            return held ? UpdateRecord(record) : AddRecord(record);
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
                RecentTagsOf(systemTagClassId).Insert(0, tag);
            }
            Raise(AssetDbChangedAction.TagAdded, null, tag, systemTagClassId);
            return true;
        }

        public bool DeleteTag(string tag)
        {
            return DeleteSystemTag(null, tag);
        }

        /// <summary>
        /// Deletes the tag from the tags of its class; the records that carry a system tag (a
        /// collection) lose it, while those that carry a filter tag (null class) keep it.
        /// </summary>
        public bool DeleteSystemTag(string systemTagClassId, string tag)
        {
            List<DbRecord> tagged;
            lock (Lock)
            {
                if (!TagsOf(systemTagClassId).Remove(tag))
                    return false;
                RecentTagsOf(systemTagClassId).RemoveAll(t => string.Equals(t, tag, StringComparison.OrdinalIgnoreCase));
                tagged = Records.Values.Where(r => systemTagClassId != null && r.GetSystemTags(systemTagClassId).Contains(tag, StringComparer.OrdinalIgnoreCase)).Select(Copy).ToList();
            }
            foreach (DbRecord record in tagged)
            {
                IList<string> tags = record.GetSystemTagList(systemTagClassId);
                tags.Remove(tags.First(t => string.Equals(t, tag, StringComparison.OrdinalIgnoreCase)));
                UpdateRecord(record);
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
                List<string> recent = RecentTagsOf(systemTagClassId);
                recent.RemoveAll(t => string.Equals(t, newTag, StringComparison.OrdinalIgnoreCase));
                int index = recent.FindIndex(t => string.Equals(t, tag, StringComparison.OrdinalIgnoreCase));
                if (tags.Add(newTag) && index >= 0)
                    recent[index] = newTag;
                else if (index >= 0)
                    recent.RemoveAt(index);
            }
            Raise(AssetDbChangedAction.TagRenamed, null, newTag, systemTagClassId, tag);
            return true;
        }

        /// <summary>
        /// Makes the video's scene sub-records match its scene starts: a scene whose start is kept
        /// keeps its record, a new start gets a new record, the records of starts that went are
        /// removed. A video with one scene or none has no scene records.
        /// </summary>
        public void CreateSubClips(Guid masterRecordGuid)
        {
            List<uint> added = new List<uint>(), changed = new List<uint>(), removed = new List<uint>();
            lock (Lock)
            {
                DbRecord master = Records.Values.FirstOrDefault(r => r.Guid == masterRecordGuid);
                List<double> starts;
                if (master == null || !SceneStarts.TryGetValue(masterRecordGuid, out starts) || starts.Count < 2)
                    starts = new List<double>();
                Dictionary<double, DbSubRecord> kept = new Dictionary<double, DbSubRecord>();
                foreach (DbSubRecord scene in ScenesOf(masterRecordGuid))
                {
                    MTime clipIn, clipOut;
                    if (SceneClipInOut(masterRecordGuid, scene.SubIdPath, out clipIn, out clipOut) && starts.Contains(clipIn) && !kept.ContainsKey(clipIn))
                        kept[clipIn] = (DbSubRecord)Copy(scene);
                    else if (Remove(scene.Id))
                        removed.Add(scene.Id);
                }
                _recordedSceneStarts[masterRecordGuid] = starts.ToList();
                for (int i = 0; i < starts.Count; i++)
                {
                    DbSubRecord scene;
                    bool isNew = !kept.TryGetValue(starts[i], out scene);
                    if (isNew)
                    {
                        scene = new DbSubRecord(master.AssetType, masterRecordGuid, new[] { i });
                        scene.Id = ++_lastId;
                        scene.Guid = Guid.NewGuid();
                        scene.DisplayName = master.DisplayName;
                        scene.DisplayGroupName = master.DisplayGroupName;
                        scene.FrameLength = master.FrameLength;
                        scene.CreationTime = master.CreationTime.AddSeconds(starts[i]);
                        scene.ModificationTime = master.ModificationTime;
                        scene.StatusFlags = DbRecordStatusFlags.Scene | DbRecordStatusFlags.Substantive;
                    }
                    MTime end = i + 1 < starts.Count ? (MTime)starts[i + 1] : master.Duration;
                    MTime duration = end - starts[i];
                    if (!isNew && scene.SubIdPath[0] == i && scene.Duration == duration)
                        continue;
                    scene.SubIdPath = new[] { i };
                    scene.Duration = duration;
                    Store(scene);
                    (isNew ? added : changed).Add(scene.Id);
                }
            }
            if (removed.Count > 0)
                Raise(AssetDbChangedAction.RecordDeleted, removed);
            if (added.Count > 0)
                Raise(AssetDbChangedAction.RecordAdded, added);
            if (changed.Count > 0)
                Raise(AssetDbChangedAction.RecordChanged, changed);
        }

        /// <summary>
        /// The records of the ids that the database holds, as copies, on a clipboard object.
        /// </summary>
        public Braveren.TaltaNia.IClipboardObject PushToClipboard(IList<uint> recordIds)
        {
            lock (Lock)
                return new RecordClipboard { Records = recordIds.Where(Records.ContainsKey).Select(id => Copy(Records[id])).ToList() };
        }

        /// <summary>
        /// Records copied to the clipboard.
        /// </summary>
        [Serializable]
        public class RecordClipboard : Braveren.TaltaNia.IClipboardObject
        {
            public List<DbRecord> Records;
        }

        /// <summary>
        /// The scene sub-records of the video. Called under Lock.
        /// </summary>
        internal IEnumerable<DbSubRecord> ScenesOf(Guid masterRecordGuid)
        {
            return Records.Values.OfType<DbSubRecord>().Where(r => r.SuperRecordId == masterRecordGuid && (r.StatusFlags & DbRecordStatusFlags.Scene) != 0).ToList();
        }

        /// <summary>
        /// Where the scene of the sub-id path begins and ends in its video; false when the video
        /// has no such scene. Called under Lock.
        /// </summary>
        internal bool SceneClipInOut(Guid masterRecordGuid, int[] subIdPath, out MTime clipIn, out MTime clipOut)
        {
            clipIn = clipOut = MTime.Unassigned;
            List<double> starts;
            DbRecord master = Records.Values.FirstOrDefault(r => r.Guid == masterRecordGuid);
            if (master == null || subIdPath == null || subIdPath.Length != 1 || !_recordedSceneStarts.TryGetValue(masterRecordGuid, out starts)
                || subIdPath[0] < 0 || subIdPath[0] >= starts.Count)
                return false;
            clipIn = starts[subIdPath[0]];
            clipOut = subIdPath[0] + 1 < starts.Count ? (MTime)starts[subIdPath[0] + 1] : master.Duration;
            return true;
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
        /// The tags of the class, the one added last first. Called under Lock.
        /// </summary>
        internal List<string> RecentTagsOf(string systemTagClassId)
        {
            List<string> tags;
            if (!RecentTags.TryGetValue(systemTagClassId ?? "", out tags))
                RecentTags[systemTagClassId ?? ""] = tags = new List<string>();
            return tags;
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

        /// <summary>
        /// Keeps a copy of the record; the tags it carries join the tags of their class (reported
        /// after the record). Called under Lock.
        /// </summary>
        private void Store(DbRecord record)
        {
            record.MarkClean();
            Records[record.Id] = Copy(record);
            foreach (string classId in new string[] { null }.Concat(record.SystemTagClassIds.ToList()))
                foreach (string tag in classId == null ? record.Tags : record.GetSystemTags(classId))
                    if (TagsOf(classId).Add(tag))
                    {
                        RecentTagsOf(classId).Insert(0, tag);
                        _newTags.Add(Tuple.Create(classId, tag));
                    }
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
            if (recordIds == null)
                return;
            List<Tuple<string, string>> newTags;
            lock (Lock)
            {
                newTags = _newTags.ToList();
                _newTags.Clear();
            }
            foreach (Tuple<string, string> tag in newTags)
                Raise(AssetDbChangedAction.TagAdded, null, tag.Item2, tag.Item1);
        }
    }
}
