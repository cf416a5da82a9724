// Stand-in for the native media engine, which is outside this code: its commands that edit the
// asset database (part 012's command interfaces) as the media library uses them: tag, untag and
// rate records, add and delete tags. A record command keeps each record as it was before and
// after its edit, so that undo and redo put that state back.
using System;
using System.Collections.Generic;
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
                typeof(AddTagCommand), typeof(DeleteTagsCommand));
        }

        protected static AssetDb Db
        {
            get { return PublicInterface.Get<IAssetDb>() as AssetDb; }
        }

        public override bool CanDo() { return Db != null; }
    }

    /// <summary>
    /// A command that edits the records given in Records (or by RecordId).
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
            return base.CanDo() && (_records.Count > 0 || RecordId != 0);
        }

        /// <summary>
        /// Edits a copy of each record the database holds and writes it back.
        /// </summary>
        public override void Do()
        {
            AssetDb db = Db;
            IEnumerable<uint> ids = _records.Select(r => r.Id);
            if (RecordId != 0)
                ids = ids.Concat(new[] { RecordId });
            _recordIds.Clear();
            _recordIds.AddRange(ids.Distinct());
            lock (db.Lock)
                _before = _recordIds.Where(db.Records.ContainsKey).Select(id => AssetDb.Copy(db.Records[id])).ToList();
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
}
