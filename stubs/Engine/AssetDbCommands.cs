// Stand-in for the native media engine, which is outside this code: its commands that edit the
// asset database (part 012's command interfaces) as the media library uses them: tag, untag, rate,
// title, comment, commit and remove records, add, rename and delete tags, split a scene of a video
// and combine its scenes. A record command keeps each record as it was before and after its edit,
// so that undo and redo put that state back; a scene command keeps the video's scene starts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Braveren.AppFramework;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;

namespace EngineStandIn
{
    [Serializable]
    public abstract class AssetDbCommand : EngineCommand
    {
        public static void Register()
        {
            Register(typeof(RecordAddTagsCommand), typeof(RecordRemoveTagsCommand), typeof(RecordSetRatingCommand),
                typeof(AddTagCommand), typeof(DeleteTagsCommand), typeof(RecordSetTitleCommand), typeof(RecordSetCommentCommand),
                typeof(RecordReplaceTagCommand), typeof(RenameTagCommand), typeof(AddTagPathCommand), typeof(CommitRecordCommand),
                typeof(RemoveRecordCommand), typeof(SplitSubClipCommand), typeof(CombineSubClipsCommand));
        }

        protected static AssetDb Db
        {
            get { return PublicInterface.Get<IAssetDb>() as AssetDb; }
        }

        public override bool CanDo() { return Db != null; }
    }

    /// <summary>
    /// A command that edits the records given in Records (or by RecordIds or RecordId).
    /// </summary>
    [Serializable]
    public abstract class RecordCommand : AssetDbCommand, IAssetDbRecordBaseCmd
    {
        private readonly List<DbRecord> _records = new List<DbRecord>();
        private readonly List<uint> _recordIds = new List<uint>();
        private List<DbRecord> _before = new List<DbRecord>();
        private List<DbRecord> _after = new List<DbRecord>();

        public IList<uint> RecordIds { get { return _recordIds; } }
        public uint RecordId { get; set; }
        public IList<DbRecord> Records { get { return _records; } }
        public DbRecord Record { set { _records.Add(value); } }

        public override bool CanDo()
        {
            return base.CanDo() && (_records.Count > 0 || _recordIds.Count > 0 || RecordId != 0);
        }

        /// <summary>
        /// Gathers the ids of the records to edit into RecordIds, and gives a copy of each record
        /// the database holds.
        /// </summary>
        protected List<DbRecord> Gather()
        {
            AssetDb db = Db;
            List<uint> ids = _recordIds.Concat(_records.Select(r => r.Id)).ToList();
            if (RecordId != 0)
                ids.Add(RecordId);
            _recordIds.Clear();
            _recordIds.AddRange(ids.Distinct());
            lock (db.Lock)
                return _recordIds.Where(db.Records.ContainsKey).Select(id => AssetDb.Copy(db.Records[id])).ToList();
        }

        /// <summary>
        /// Edits a copy of each record the database holds and writes it back.
        /// </summary>
        public override void Do()
        {
            _before = Gather();
            _after = _before.Select(AssetDb.Copy).ToList();
            foreach (DbRecord record in _after)
                Edit(record);
            Write(_after);
            Success = _after.Count > 0;
        }

        public override void Undo()
        {
            Write(_before);
        }

        public override void Redo()
        {
            Write(_after);
        }

        protected abstract void Edit(DbRecord record);

        private static void Write(IEnumerable<DbRecord> records)
        {
            foreach (DbRecord record in records)
                Db.UpdateRecord(AssetDb.Copy(record));
        }

        protected static IList<string> TagsOf(DbRecord record, string systemTagClassId)
        {
            return systemTagClassId == null ? record.TagList : record.GetSystemTagList(systemTagClassId);
        }
    }

    /// <summary>
    /// Adds the tags to the records (a tag a record carries already stays once), and to the
    /// database's tags of the class.
    /// </summary>
    [Serializable]
    public class RecordAddTagsCommand : RecordCommand, IAssetDbRecordAddTagsCmd
    {
        public override Type CommandType { get { return typeof(IAssetDbRecordAddTagsCmd); } }
        public string SysTagClassId { get; set; }
        public IList<string> Tags { get; set; }

        public override void Do()
        {
            foreach (string tag in Tags)
                Db.AddSystemTag(SysTagClassId, tag);
            base.Do();
        }

        protected override void Edit(DbRecord record)
        {
            IList<string> tags = TagsOf(record, SysTagClassId);
            foreach (string tag in Tags)
                if (!tags.Contains(tag, StringComparer.OrdinalIgnoreCase))
                    tags.Add(tag);
        }
    }

    /// <summary>
    /// Takes the tags from the records; the database keeps the tags.
    /// </summary>
    [Serializable]
    public class RecordRemoveTagsCommand : RecordCommand, IAssetDbRecordRemoveTagsCmd
    {
        public override Type CommandType { get { return typeof(IAssetDbRecordRemoveTagsCmd); } }
        public string SysTagClassId { get; set; }
        public IList<string> Tags { get; set; }

        protected override void Edit(DbRecord record)
        {
            IList<string> tags = TagsOf(record, SysTagClassId);
            foreach (string tag in tags.Where(t => Tags.Contains(t, StringComparer.OrdinalIgnoreCase)).ToList())
                tags.Remove(tag);
        }
    }

    /// <summary>
    /// Replaces the tag on the records that carry it with the new tag, which joins the database's
    /// tags of the class.
    /// </summary>
    [Serializable]
    public class RecordReplaceTagCommand : RecordCommand, IAssetDbRecordReplaceTagCmd
    {
        public override Type CommandType { get { return typeof(IAssetDbRecordReplaceTagCmd); } }
        public string SysTagClassId { get; set; }
        public string Tag { get; set; }
        public string NewTag { get; set; }

        public override void Do()
        {
            Db.AddSystemTag(SysTagClassId, NewTag);
            base.Do();
        }

        protected override void Edit(DbRecord record)
        {
            IList<string> tags = TagsOf(record, SysTagClassId);
            string tag = tags.FirstOrDefault(t => string.Equals(t, Tag, StringComparison.OrdinalIgnoreCase));
            if (tag == null)
                return;
            tags.Remove(tag);
            if (!tags.Contains(NewTag, StringComparer.OrdinalIgnoreCase))
                tags.Add(NewTag);
        }
    }

    [Serializable]
    public class RecordSetRatingCommand : RecordCommand, IAssetDbRecordSetRatingCmd
    {
        private int _rating;

        public override Type CommandType { get { return typeof(IAssetDbRecordSetRatingCmd); } }
        public int Rating { set { _rating = value; } }

        protected override void Edit(DbRecord record)
        {
            record.Rating = _rating;
        }
    }

    [Serializable]
    public class RecordSetTitleCommand : RecordCommand, IAssetDbRecordSetTitleCmd
    {
        private string _title;

        public override Type CommandType { get { return typeof(IAssetDbRecordSetTitleCmd); } }
        public string Title { set { _title = value; } }

        protected override void Edit(DbRecord record)
        {
            record.DisplayName = _title;
        }
    }

    [Serializable]
    public class RecordSetCommentCommand : RecordCommand, IAssetDbRecordSetCommentCmd
    {
        private string _comment;

        public override Type CommandType { get { return typeof(IAssetDbRecordSetCommentCmd); } }
        public string Comment { set { _comment = value; } }

        protected override void Edit(DbRecord record)
        {
            record.Comment = _comment;
        }
    }

    /// <summary>
    /// Writes the record as the caller changed it into the database; undo puts back the record
    /// the database held.
    /// </summary>
    [Serializable]
    public class CommitRecordCommand : AssetDbCommand, IAssetDbCommitRecordCmd
    {
        private DbRecord _before;
        private DbRecord _after;

        public override Type CommandType { get { return typeof(IAssetDbCommitRecordCmd); } }
        public DbRecord Record { get; set; }

        public override bool CanDo() { return base.CanDo() && Record != null; }

        public override void Do()
        {
            AssetDb db = Db;
            lock (db.Lock)
            {
                DbRecord stored;
                _before = db.Records.TryGetValue(Record.Id, out stored) ? AssetDb.Copy(stored) : null;
            }
            _after = AssetDb.Copy(Record);
            Success = _before != null && db.UpdateRecord(Record);
        }

        public override void Undo() { if (Success) Db.UpdateRecord(AssetDb.Copy(_before)); }
        public override void Redo() { if (Success) Db.UpdateRecord(AssetDb.Copy(_after)); }
    }

    /// <summary>
    /// Removes the records from the database, with their files when DeleteFiles is set: a record
    /// whose file can't be deleted stays, and its file is named in NotDeletedFiles. Undo puts the
    /// records back (not the deleted files).
    /// </summary>
    [Serializable]
    public class RemoveRecordCommand : RecordCommand, IAssetDbRemoveRecordCmd, IAssetDbRemoveRecordCommandInfo
    {
        private List<DbRecord> _removed = new List<DbRecord>();
        private readonly List<string> _notDeletedFiles = new List<string>();

        public override Type CommandType { get { return typeof(IAssetDbRemoveRecordCmd); } }
        public bool DeleteFiles { get; set; }
        public string[] NotDeletedFiles { get { return _notDeletedFiles.ToArray(); } }
        public string CurrentRecordName { get; private set; }
        public bool IsCanceled { get; set; }

        public override void Do()
        {
            _removed = Gather().Where(record => !DeleteFiles || DeleteFile(record)).ToList();
            Redo();
            Success = true;
        }

        private bool DeleteFile(DbRecord record)
        {
            DbFileRecord file = record as DbFileRecord;
            CurrentRecordName = file != null ? file.FullPath : record.DisplayName;
            try
            {
                if (file != null && File.Exists(file.FullPath))
                    File.Delete(file.FullPath);
                return true;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                _notDeletedFiles.Add(file.FullPath);
                return false;
            }
        }

        public override void Undo()
        {
            foreach (DbRecord record in _removed)
                Db.RestoreRecord(AssetDb.Copy(record));
        }

        public override void Redo()
        {
            foreach (DbRecord record in _removed)
                Db.RemoveRecord(record.Id);
        }

        protected override void Edit(DbRecord record) { throw new NotSupportedException(); }
    }

    /// <summary>
    /// Adds a tag to the database's tags of its class; undo takes it away again.
    /// </summary>
    [Serializable]
    public class AddTagCommand : AssetDbCommand, IAssetDbAddTagCmd
    {
        public override Type CommandType { get { return typeof(IAssetDbAddTagCmd); } }
        public string SysTagClassId { get; set; }
        public string Tag { get; set; }

        public override void Do() { Success = Db.AddSystemTag(SysTagClassId, Tag); }
        public override void Undo() { if (Success) Db.DeleteSystemTag(SysTagClassId, Tag); }
        public override void Redo() { if (Success) Db.AddSystemTag(SysTagClassId, Tag); }
    }

    /// <summary>
    /// Adds the tag path to the database's tags of its class: each path up to a separator, then
    /// the whole; undo takes away those that were not there.
    /// </summary>
    [Serializable]
    public class AddTagPathCommand : AssetDbCommand, IAssetDbAddTagPathCmd
    {
        private char _separator;
        private List<string> _added = new List<string>();

        public override Type CommandType { get { return typeof(IAssetDbAddTagPathCmd); } }
        public string SysTagClassId { get; set; }
        public string Tag { get; set; }
        public char PathSeparator { set { _separator = value; } }

        public override void Do()
        {
            IEnumerable<string> paths = Tag.Select((c, i) => c == _separator && i > 0 ? Tag.Substring(0, i) : null)
                .Where(p => p != null).Concat(new[] { Tag });
            _added = paths.Where(p => Db.AddSystemTag(SysTagClassId, p)).ToList();
            Success = _added.Count > 0;
        }

        public override void Undo()
        {
            foreach (string tag in Enumerable.Reverse(_added))
                Db.DeleteSystemTag(SysTagClassId, tag);
        }

        public override void Redo()
        {
            foreach (string tag in _added)
                Db.AddSystemTag(SysTagClassId, tag);
        }
    }

    /// <summary>
    /// Renames the tag in the database's tags of its class and on every record that carries it.
    /// </summary>
    [Serializable]
    public class RenameTagCommand : AssetDbCommand, IAssetDbRenameTagCmd
    {
        private readonly RecordReplaceTagCommand _replace = new RecordReplaceTagCommand();
        private bool _merged;

        public override Type CommandType { get { return typeof(IAssetDbRenameTagCmd); } }
        public string SysTagClassId { get; set; }
        public string Tag { get; set; }
        public string NewTag { get; set; }

        public override void Do()
        {
            AssetDb db = Db;
            _replace.SysTagClassId = SysTagClassId;
            _replace.Tag = Tag;
            _replace.NewTag = NewTag;
            lock (db.Lock)
            {
                _merged = !string.Equals(Tag, NewTag, StringComparison.OrdinalIgnoreCase) && db.TagsOf(SysTagClassId).Contains(NewTag);
                foreach (DbRecord record in db.Records.Values.Where(r => (SysTagClassId == null ? r.Tags : r.GetSystemTags(SysTagClassId))
                                                                     .Contains(Tag, StringComparer.OrdinalIgnoreCase)))
                    _replace.Records.Add(record);
            }
            Success = db.RenameSystemTag(SysTagClassId, Tag, NewTag);
            if (_replace.Records.Count > 0)
                _replace.Do();
        }

        public override void Undo()
        {
            if (_replace.Records.Count > 0)
                _replace.Undo();
            if (!Success)
                return;
            if (_merged)
                Db.AddSystemTag(SysTagClassId, Tag);
            else
                Db.RenameSystemTag(SysTagClassId, NewTag, Tag);
        }

        public override void Redo()
        {
            if (Success)
                Db.RenameSystemTag(SysTagClassId, Tag, NewTag);
            if (_replace.Records.Count > 0)
                _replace.Redo();
        }
    }

    /// <summary>
    /// Deletes the tags from the database's tags of their class and from every record that carries
    /// them; undo gives both back.
    /// </summary>
    [Serializable]
    public class DeleteTagsCommand : AssetDbCommand, IAssetDbDeleteTagsCmd
    {
        private readonly RecordRemoveTagsCommand _untag = new RecordRemoveTagsCommand();
        private List<string> _deleted = new List<string>();

        public override Type CommandType { get { return typeof(IAssetDbDeleteTagsCmd); } }
        public string SysTagClassId { get; set; }
        public IList<string> Tags { get; set; }

        public override void Do()
        {
            AssetDb db = Db;
            _untag.SysTagClassId = SysTagClassId;
            _untag.Tags = Tags;
            lock (db.Lock)
                foreach (DbRecord record in db.Records.Values.Where(r => (SysTagClassId == null ? r.Tags : r.GetSystemTags(SysTagClassId))
                                                                     .Any(t => Tags.Contains(t, StringComparer.OrdinalIgnoreCase))))
                    _untag.Records.Add(record);
            if (_untag.Records.Count > 0)
                _untag.Do();
            _deleted = Tags.Where(t => db.DeleteSystemTag(SysTagClassId, t)).ToList();
            Success = true;
        }

        public override void Undo()
        {
            foreach (string tag in _deleted)
                Db.AddSystemTag(SysTagClassId, tag);
            if (_untag.Records.Count > 0)
                _untag.Undo();
        }

        public override void Redo()
        {
            if (_untag.Records.Count > 0)
                _untag.Redo();
            foreach (string tag in _deleted)
                Db.DeleteSystemTag(SysTagClassId, tag);
        }
    }

    /// <summary>
    /// Edits the scene starts of the video whose scenes the command is given, and makes its scene
    /// records match them; undo puts the starts (and so the records) back.
    /// </summary>
    [Serializable]
    public abstract class SceneCommand : RecordCommand
    {
        private List<double> _before, _after;

        /// <summary>
        /// The video whose scenes were edited.
        /// </summary>
        protected Guid Video { get; private set; }

        /// <summary>
        /// The scenes given (all of one video: the first's), each with its index.
        /// </summary>
        protected List<Tuple<int, DbSubRecord>> Scenes(out Guid video, out List<double> starts)
        {
            List<DbSubRecord> scenes = Gather().OfType<DbSubRecord>().Where(r => (r.StatusFlags & DbRecordStatusFlags.Scene) != 0).ToList();
            video = scenes.Count > 0 ? scenes[0].SuperRecordId : Guid.Empty;
            lock (Db.Lock)
                starts = Db.SceneStarts.TryGetValue(video, out starts) ? starts.ToList() : new List<double>();
            Guid of = video;
            return scenes.Where(r => r.SuperRecordId == of).Select(r => Tuple.Create(r.SubIdPath[0], r)).ToList();
        }

        /// <summary>
        /// The scene starts of the video after the edit; null when the scenes given can't be edited.
        /// </summary>
        protected abstract List<double> Edit(List<Tuple<int, DbSubRecord>> scenes, List<double> starts);

        public override bool CanDo()
        {
            Guid video;
            List<double> starts;
            return base.CanDo() && Edit(Scenes(out video, out starts), starts) != null;
        }

        public override void Do()
        {
            Guid video;
            List<Tuple<int, DbSubRecord>> scenes = Scenes(out video, out _before);
            Video = video;
            _after = Edit(scenes, _before.ToList());
            Success = _after != null;
            if (Success)
                Redo();
        }

        public override void Undo() { if (Success) Write(_before); }
        public override void Redo() { if (Success) Write(_after); }

        private void Write(List<double> starts)
        {
            lock (Db.Lock)
                Db.SceneStarts[Video] = starts.ToList();
            Db.CreateSubClips(Video);
        }

        protected override void Edit(DbRecord record) { throw new NotSupportedException(); }
    }

    /// <summary>
    /// Splits the scene at the time (in its video), strictly inside it; the second part is a new
    /// scene record (NewRecord).
    /// </summary>
    [Serializable]
    public class SplitSubClipCommand : SceneCommand, IAssetDbSplitSubClipCmd
    {
        private double _time;

        public override Type CommandType { get { return typeof(IAssetDbSplitSubClipCmd); } }
        public MTime SplitTime { set { _time = value; } }

        public DbSubRecord NewRecord
        {
            get
            {
                if (!Success)
                    return null;
                uint id;
                IAssetDbQuery query = PublicInterface.Get<IAssetDbQuery>();
                IDbObject video = query.GetDbObject(Video);
                return video != null && query.FindRecord(new DbSubClipKeyPattern { SuperRecordId = video.Record.Id, Offset = _time }, out id)
                    ? (DbSubRecord)query.GetDbObject(id).Record : null;
            }
        }

        protected override List<double> Edit(List<Tuple<int, DbSubRecord>> scenes, List<double> starts)
        {
            if (scenes.Count != 1 || scenes[0].Item1 >= starts.Count)
                return null;
            int index = scenes[0].Item1;
            double end = index + 1 < starts.Count ? starts[index + 1] : (double)scenes[0].Item2.Duration + starts[index];
            if (_time <= starts[index] || _time >= end)
                return null;
            starts.Insert(index + 1, _time);
            return starts;
        }
    }

    /// <summary>
    /// Combines adjacent scenes of one video into the first of them.
    /// </summary>
    [Serializable]
    public class CombineSubClipsCommand : SceneCommand, IAssetDbCombineSubClipsCmd
    {
        public override Type CommandType { get { return typeof(IAssetDbCombineSubClipsCmd); } }

        protected override List<double> Edit(List<Tuple<int, DbSubRecord>> scenes, List<double> starts)
        {
            List<int> indexes = scenes.Select(s => s.Item1).Distinct().OrderBy(i => i).ToList();
            if (indexes.Count < 2 || scenes.Count != RecordIds.Count || indexes.Last() >= starts.Count || indexes.Last() - indexes[0] != indexes.Count - 1)
                return null;
            starts.RemoveRange(indexes[0] + 1, indexes.Count - 1);
            return starts;
        }
    }
}
