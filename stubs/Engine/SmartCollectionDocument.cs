// Stand-in for the native media engine, which is outside this code: its smart collection
// documents. A smart collection document holds, under its root collection, sub-collections of
// clips (the smart project: its media and its music), made from asset DB records, and the theme's
// settings (TransformerService.ThemeSettings). It keeps its state in memory; every edit reports the changed objects (the changed collection, then its
// removed and added clips, a moved clip being both) to Changed and to the next Refresh.
using System;
using System.Collections.Generic;
using System.Linq;
using Braveren.AppFramework;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;

namespace EngineStandIn
{
    /// <summary>
    /// An object of a stand-in document: the document's id and the object's number in it.
    /// </summary>
    [Serializable]
    public class ObjectIdentifier : ID
    {
        public ObjectIdentifier(uint documentId, uint number)
        {
            DocumentId = documentId;
            Number = number;
        }

        public uint DocumentId { get; private set; }
        public uint Number { get; private set; }

        public override bool IsInvalid() { return false; }

        public override bool Equals(object obj)
        {
            ObjectIdentifier other = obj as ObjectIdentifier;
            return other != null && other.DocumentId == DocumentId && other.Number == Number;
        }

        public override int GetHashCode() { return (int)(DocumentId * 7919 + Number); }
    }

    /// <summary>
    /// A clip as a document keeps it, and as commands and undo carry it.
    /// </summary>
    [Serializable]
    public class ClipState
    {
        public uint Number;
        public string Path;
        public SourceCategories Categories;
        public double ClipIn;
        public double Duration;
        public uint PrimaryDbRecordId;
        public uint[] SubIdPath;
        public string Name;

        public ClipState Copy(uint number)
        {
            ClipState copy = (ClipState)MemberwiseClone();
            copy.Number = number;
            return copy;
        }
    }

    /// <summary>
    /// Everything a smart collection document holds: the theme and its settings, the video
    /// settings and each sub-collection's clips.
    /// </summary>
    [Serializable]
    public class SmartState
    {
        public OperatorId Theme;
        public EffectProperty Parameters;
        public VideoFormat VideoSettings;
        public List<List<ClipState>> Lists;
    }

    public class SmartCollectionDocument : EngineDocument
    {
        private readonly string _name;
        private readonly List<SmartCollection> _lists = new List<SmartCollection>();
        private uint _nextNumber;

        public SmartCollectionDocument(uint documentId, uint listCount, string name)
            : base(documentId)
        {
            _name = name;
            RootObject = Root = new SmartCollection(this, NewId(), null);
            for (uint i = 0; i < listCount; ++i)
            {
                _lists.Add(new SmartCollection(this, NewId(), new List<SmartClip>()));
            }
        }

        public override string Name { get { return _name; } }
        public override string FileName { get { return _name; } }

        internal SmartCollection Root { get; private set; }
        internal IList<SmartCollection> Lists { get { return _lists; } }
        internal OperatorId Theme { get; private set; }
        internal EffectProperty Parameters { get; private set; }
        internal VideoFormat VideoSettings { get; private set; }

        internal ObjectIdentifier NewId()
        {
            return new ObjectIdentifier(DocumentId, ++_nextNumber);
        }

        public override IObjectSnapshot GetObject(ID objectId)
        {
            lock (Lock)
            {
                if (Root.ObjectId == objectId)
                    return Root;
                foreach (SmartCollection list in _lists)
                {
                    if (list.ObjectId == objectId)
                        return list;
                    SmartClip clip = list.Clips.FirstOrDefault(c => c.ObjectId == objectId);
                    if (clip != null)
                        return clip;
                }
                return null;
            }
        }

        public SmartState TakeState()
        {
            lock (Lock)
            {
                return new SmartState
                {
                    Theme = Theme,
                    Parameters = Parts.Copy(Parameters),
                    VideoSettings = VideoSettings,
                    Lists = _lists.Select(l => l.Clips.Select(c => c.State).ToList()).ToList(),
                };
            }
        }

        /// <summary>
        /// Makes the document hold the state, and reports what that changed.
        /// </summary>
        public void SetState(SmartState state)
        {
            List<ObjectChangedInfo> changes = new List<ObjectChangedInfo>();
            Report(DocumentChangeType.Modified, changes, () =>
            {
                bool sameSettings = state.Parameters == null ? Parameters == null : state.Parameters.Equals(Parameters);
                if (!Theme.Equals(state.Theme) || !VideoSettings.Equals(state.VideoSettings) || !sameSettings)
                {
                    Theme = state.Theme;
                    Parameters = Parts.Copy(state.Parameters);
                    VideoSettings = state.VideoSettings;
                    changes.Add(Change(Root.ObjectId, ObjectChangeType.Modified));
                }
                for (int i = 0; i < _lists.Count; ++i)
                {
                    List<uint> before = _lists[i].Clips.Select(c => c.State.Number).ToList();
                    List<uint> after = state.Lists[i].Select(c => c.Number).ToList();
                    if (before.SequenceEqual(after))
                        continue;
                    changes.Add(Change(_lists[i].ObjectId, ObjectChangeType.Modified));
                    // A clip that left the list is removed, one that came is added, and one that
                    // moved among the others (is out of their longest common order) is both.
                    HashSet<uint> kept = InOrder(before.Where(after.Contains).ToList(), after.Where(before.Contains).ToList());
                    foreach (uint number in before.Where(n => !kept.Contains(n)))
                        changes.Add(Change(new ObjectIdentifier(DocumentId, number), ObjectChangeType.Deleted));
                    foreach (uint number in after.Where(n => !kept.Contains(n)))
                        changes.Add(Change(new ObjectIdentifier(DocumentId, number), ObjectChangeType.Added));
                    _lists[i].Clips = state.Lists[i].Select(c => new SmartClip(this, c)).ToList();
                }
            });
        }

        /// <summary>
        /// The clips of a longest sequence that both orders share.
        /// </summary>
        private static HashSet<uint> InOrder(List<uint> first, List<uint> second)
        {
            int[,] length = new int[first.Count + 1, second.Count + 1];
            for (int i = first.Count - 1; i >= 0; --i)
                for (int j = second.Count - 1; j >= 0; --j)
                    length[i, j] = first[i] == second[j] ? length[i + 1, j + 1] + 1 : Math.Max(length[i + 1, j], length[i, j + 1]);
            HashSet<uint> shared = new HashSet<uint>();
            for (int i = 0, j = 0; i < first.Count && j < second.Count; )
            {
                if (first[i] == second[j])
                {
                    shared.Add(first[i]);
                    ++i;
                    ++j;
                }
                else if (length[i + 1, j] >= length[i, j + 1])
                    ++i;
                else
                    ++j;
            }
            return shared;
        }

        /// <summary>
        /// A clip of the record: its file, what its file holds, and its length (a picture has no
        /// end of its own); null for a record that is no file.
        /// </summary>
        public ClipState NewClip(DbRecord record, uint[] subIdPath, MTime markIn, MTime duration)
        {
            DbFileRecord file = record as DbFileRecord;
            DbSubRecord sub = record as DbSubRecord;
            if (file == null && sub != null)
                file = sub.SuperRecord as DbFileRecord;
            if (file == null)
                return null;
            SourceCategories categories = PublicInterface.Get<IMediaManager>().QueryFilename(file.FullPath);
            bool still = categories == SourceCategories.Video;
            MTime length = duration.IsAssigned ? duration : record.Duration;
            lock (Lock)
            {
                return new ClipState
                {
                    Number = NewId().Number,
                    Path = file.FullPath,
                    Categories = categories,
                    ClipIn = markIn.IsAssigned ? markIn.Seconds : 0,
                    Duration = still ? double.PositiveInfinity : (length.IsAssigned ? length.Seconds : 0),
                    PrimaryDbRecordId = file.Id,
                    SubIdPath = subIdPath ?? new uint[0],
                    Name = record.DisplayName,
                };
            }
        }

        /// <summary>
        /// A copy of a clip, as a new clip of this document.
        /// </summary>
        public ClipState NewClip(ClipState clip)
        {
            lock (Lock)
            {
                return clip.Copy(NewId().Number);
            }
        }
    }

    /// <summary>
    /// A collection: the root one holds the document's sub-collections, the others its clips.
    /// </summary>
    public class SmartCollection : EngineObject<SmartCollectionDocument>, ISmartCollection
    {
        private List<SmartClip> _clips;

        public SmartCollection(SmartCollectionDocument document, ID id, List<SmartClip> clips)
            : base(document, id)
        {
            _clips = clips;
        }

        internal List<SmartClip> Clips
        {
            get { return _clips; }
            set { _clips = value; }
        }

        private IList<IObjectSnapshot> Items
        {
            get { return _clips == null ? Document.Lists.Cast<IObjectSnapshot>().ToList() : _clips.Cast<IObjectSnapshot>().ToList(); }
        }

        public uint Count
        {
            get { lock (Document.Lock) return (uint)Items.Count; }
        }

        public OperatorId Theme { get { return Document.Theme; } }
        public VideoFormat VideoSettings { get { return Document.VideoSettings; } }

        /// <summary>
        /// The theme's settings as the document holds them (null: no theme's yet).
        /// </summary>
        public IOperatorProperty ParameterSet { get { lock (Document.Lock) return Parts.Copy(Document.Parameters); } }

        public IObjectSnapshot GetObject(uint index)
        {
            lock (Document.Lock)
            {
                IList<IObjectSnapshot> items = Items;
                return index < items.Count ? items[(int)index] : null;
            }
        }

        public ID GetObjectID(uint index)
        {
            IObjectSnapshot item = GetObject(index);
            return item == null ? ID.InvalidId : item.ObjectId;
        }

        /// <summary>
        /// The clip's record; 0 for an index past the end.
        /// </summary>
        public uint GetPrimaryDbRecordId(uint index)
        {
            SmartClip clip = GetObject(index) as SmartClip;
            return clip == null ? 0 : clip.State.PrimaryDbRecordId;
        }

        public uint[] GetSubIdPath(uint index)
        {
            SmartClip clip = GetObject(index) as SmartClip;
            return clip == null ? null : clip.State.SubIdPath;
        }

        public ID GetObjectID(CollectionIDPath path) { throw new NotSupportedException(); }
        public IObjectSnapshot GetObject(CollectionIDPath path) { throw new NotSupportedException(); }
        public uint GetObjectCollectionID(uint index) { throw new NotSupportedException(); }
    }

    /// <summary>
    /// A clip of a media file.
    /// </summary>
    public class SmartClip : EngineObject<SmartCollectionDocument>, IBaseClip, ICategories, IMediaExtern
    {
        public SmartClip(SmartCollectionDocument document, ClipState state)
            : base(document, new ObjectIdentifier(document.DocumentId, state.Number))
        {
            State = state;
        }

        internal ClipState State { get; private set; }

        public override string Name { get { return State.Name; } }
        public override ObjectType ObjectType { get { return MediaInfo.ClipTypeOf(Categories); } }
        public SourceCategories Categories { get { return State.Categories; } }
        public MTime ClipIn { get { return new MTime(State.ClipIn); } }
        public MTime ClipDuration { get { return new MTime(State.Duration); } }
        public MTime ClipOut { get { return new MTime(State.ClipIn + State.Duration); } }

        public IMediaObject GetMediaObject(SourceCategories category)
        {
            return PublicInterface.Get<IMediaManager>().GetMediaObject(State.Path, category);
        }

        public Guid MediaGuid { get { throw new NotSupportedException(); } }
        public IMediaObject GetMediaObject(SourceCategories category, uint stream) { throw new NotSupportedException(); }
        public IMediaObject GetMediaObject(SourceCategories category, uint stream, uint index) { throw new NotSupportedException(); }
    }
}
