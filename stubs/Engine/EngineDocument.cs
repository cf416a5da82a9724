// Stand-in for the native media engine, which is outside this code: what its documents share (the
// movie, smart collection, export collection and soundstage variation documents): the document's
// id, context, root object and version, and each change reported to Changed and to the next
// Refresh; the versions it keeps for undo, each with what the document held in it as far as the
// document keeps that (a movie: where its clips lie, which the trim previews measure against); the
// root and protected ones stay when the versions between two are purged; the media its clips use;
// and what the objects of a document share. A document is modified when it changed since it was
// last saved. A document whose project file is read-only refuses every edit (the commands'
// DocumentReadOnlyError, EngineCommand.cs). Members that no code calls throw
// NotSupportedException.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Braveren.AppFramework;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;

namespace EngineStandIn
{
    public abstract class EngineDocument : IDocument
    {
        private class ChangedArgs : DocumentChangedEventArgs
        {
            private readonly DocumentChangeType _type;
            private readonly uint _version;
            private readonly IList<ObjectChangedInfo> _changes;

            public ChangedArgs(DocumentChangeType type, uint version, IList<ObjectChangedInfo> changes)
            {
                _type = type;
                _version = version;
                _changes = changes;
            }

            public override DocumentChangeType ChangeType { get { return _type; } }
            public override uint DocumentVersion { get { return _version; } }
            public override IList<ObjectChangedInfo> ChangedObjectIds { get { return _changes; } }
        }

        internal readonly object Lock = new object();
        private readonly List<ObjectChangedInfo> _pending = new List<ObjectChangedInfo>();
        private uint _savedVersion;
        private readonly DocumentVersions _versions = new DocumentVersions();
        private static readonly ConditionalWeakTable<CommandContext, EngineDocument> Contexts = new ConditionalWeakTable<CommandContext, EngineDocument>();

        protected EngineDocument(uint documentId)
        {
            DocumentId = documentId;
            Context = new CommandContext(this);
            Contexts.Add(Context, this);
        }

        /// <summary>
        /// The document whose commands run in the context; null for a context of no document.
        /// </summary>
        internal static EngineDocument Of(CommandContext context)
        {
            EngineDocument document;
            return context != null && Contexts.TryGetValue(context, out document) ? document : null;
        }

        public event EventHandler<DocumentChangedEventArgs> Changed;
        public event EventHandler<DocumentStoredEventArgs> Stored { add { } remove { } }

        public uint DocumentId { get; private set; }
        public abstract string Name { get; }
        public abstract string FileName { get; }
        public CommandContext Context { get; private set; }
        public uint DocumentVersion { get { return _versions.Current; } }
        public uint InstanceId { get { return DocumentId; } }
        public ID RootObjectId { get { return RootObject.ObjectId; } }
        public bool Modified { get { return _versions.Current > _savedVersion; } }

        /// <summary>
        /// The document is saved as it is now: it is no longer modified.
        /// </summary>
        internal void Saved() { _savedVersion = _versions.Current; }

        /// <summary>
        /// A document kept in a project file that is read-only can't be edited.
        /// </summary>
        public bool IsReadOnly
        {
            get { return ProjectFile != null && File.Exists(ProjectFile) && (File.GetAttributes(ProjectFile) & FileAttributes.ReadOnly) != 0; }
        }

        /// <summary>
        /// The project file the document is kept in; null for a document of no project file.
        /// </summary>
        protected virtual string ProjectFile { get { return null; } }

        protected IObjectSnapshot RootObject { get; set; }

        /// <summary>
        /// The root object; a document of more objects finds the others too.
        /// </summary>
        public virtual IObjectSnapshot GetObject(ID objectId)
        {
            return RootObject.ObjectId.Equals(objectId) ? RootObject : null;
        }

        /// <summary>
        /// Makes the change (if any) under the document's lock, and reports the changes (as the
        /// change leaves them) in a new version; when there are none, nothing is reported.
        /// </summary>
        protected void Report(DocumentChangeType type, List<ObjectChangedInfo> changes, Action change)
        {
            lock (Lock)
            {
                if (change != null)
                    change();
                if (changes.Count == 0)
                    return;
                _versions.Add(Content);
                _pending.AddRange(changes);
            }
            if (Changed != null)
            {
                Changed(this, new ChangedArgs(type, _versions.Current, changes));
            }
        }

        protected static ObjectChangedInfo Change(ID id, ObjectChangeType type)
        {
            return new ObjectChangedInfo { ObjectId = id, ChangeType = type };
        }

        /// <summary>
        /// A new version, keeping what the document holds, of a change that the document that
        /// holds this one reports (a DVD project's, of its movie); its number.
        /// </summary>
        internal uint AddVersion()
        {
            lock (Lock)
            {
                _versions.Add(Content);
                return _versions.Current;
            }
        }

        /// <summary>
        /// The changes since the last refresh; they are handed out once.
        /// </summary>
        public List<ObjectChangedInfo> Refresh()
        {
            lock (Lock)
            {
                List<ObjectChangedInfo> changes = new List<ObjectChangedInfo>(_pending);
                _pending.Clear();
                return changes;
            }
        }

        public bool IsChangedFromVersion(uint version) { return _versions.Current > version; }
        public bool HasLockedContent() { return false; }

        public bool SetVersionProtection(uint version, bool bProtected) { return _versions.SetProtection(version, bProtected); }
        public uint GetPreviousVersion() { return _versions.Previous(); }
        public bool PurgeBetween(uint purgeAfterVersion, uint purgeBeforeVersion) { return _versions.PurgeBetween(purgeAfterVersion, purgeBeforeVersion); }

        /// <summary>
        /// What the document holds now, as a version keeps it; null: the document's versions keep
        /// no content.
        /// </summary>
        protected virtual object Content { get { return null; } }

        /// <summary>
        /// The current version keeps what the document holds now (once it is made).
        /// </summary>
        protected void KeepContent()
        {
            _versions.Keep(Content);
        }

        /// <summary>
        /// What the document held in the version; null when the version is not kept.
        /// </summary>
        protected object ContentAt(uint version)
        {
            return _versions.At(version);
        }

        /// <summary>
        /// The media the document's clips use, each with the parts of it they play.
        /// </summary>
        public IMediaContainer GetUsedMedia()
        {
            lock (Lock)
            {
                return new UsedMedia(UsedRanges());
            }
        }

        /// <summary>
        /// The records and the parts of their media that the document plays; a document of no
        /// clips plays none.
        /// </summary>
        protected virtual IEnumerable<UsedMedia.Range> UsedRanges()
        {
            return Enumerable.Empty<UsedMedia.Range>();
        }

        public int OwningThreadId { get { throw new NotSupportedException(); } }
    }

    /// <summary>
    /// The versions a document keeps for undo, each with what the document held in it (null: the
    /// document keeps nothing of it); the root and protected ones stay when the versions between
    /// two are purged.
    /// </summary>
    public class DocumentVersions
    {
        private readonly SortedDictionary<uint, object> _kept = new SortedDictionary<uint, object> { { 0, null } };
        private readonly HashSet<uint> _protected = new HashSet<uint> { 0 };

        public uint Current { get; private set; }

        /// <summary>
        /// A new version, which keeps the content.
        /// </summary>
        public void Add(object content)
        {
            lock (_kept)
                _kept.Add(++Current, content);
        }

        /// <summary>
        /// The current version keeps the content.
        /// </summary>
        public void Keep(object content)
        {
            lock (_kept)
                _kept[Current] = content;
        }

        /// <summary>
        /// What the version keeps; null when the version is not kept.
        /// </summary>
        public object At(uint version)
        {
            lock (_kept)
            {
                object content;
                return _kept.TryGetValue(version, out content) ? content : null;
            }
        }

        /// <summary>
        /// Protects a kept version from being purged, or lets it go again (the root stays
        /// protected); false for a version that is not kept.
        /// </summary>
        public bool SetProtection(uint version, bool bProtected)
        {
            lock (_kept)
            {
                if (!_kept.ContainsKey(version))
                    return false;
                if (bProtected)
                    _protected.Add(version);
                else if (version != 0)
                    _protected.Remove(version);
                return true;
            }
        }

        /// <summary>
        /// The kept version before the current one (the root's is the root).
        /// </summary>
        public uint Previous()
        {
            lock (_kept)
                return _kept.Keys.Where(v => v < Current).DefaultIfEmpty(Current).Max();
        }

        /// <summary>
        /// Lets go of the versions between the two, but the current, the root and protected ones.
        /// </summary>
        public bool PurgeBetween(uint purgeAfterVersion, uint purgeBeforeVersion)
        {
            lock (_kept)
            {
                foreach (uint version in _kept.Keys.Where(v => v > purgeAfterVersion && v < purgeBeforeVersion && v != Current && !_protected.Contains(v)).ToList())
                    _kept.Remove(version);
                return true;
            }
        }
    }

    /// <summary>
    /// The media a document uses: library records, each with the parts of its media played (a
    /// clip of a sub-record counts for its file too).
    /// </summary>
    public class UsedMedia : IMediaContainer
    {
        public class Range
        {
            public Guid Record;
            public MTime In;
            public MTime Out;
        }

        private readonly List<Range> _ranges;

        public UsedMedia(IEnumerable<Range> ranges)
        {
            _ranges = ranges.ToList();
            foreach (Range range in _ranges.ToList())
            {
                DbFileRecord file = MediaInfo.RecordOf(range.Record) == null ? null : MediaInfo.FileOf(MediaInfo.RecordOf(range.Record));
                if (file != null && file.Guid != range.Record)
                    _ranges.Add(new Range { Record = file.Guid, In = range.In, Out = range.Out });
            }
        }

        public bool HasMedia { get { return _ranges.Count > 0; } }
        public IList<Guid> GetMediaList() { return _ranges.Select(r => r.Record).Distinct().ToList(); }
        public bool Contains(Guid guid) { return _ranges.Any(r => r.Record == guid); }

        /// <summary>
        /// Whether a played part of the record's media overlaps the range.
        /// </summary>
        public bool Contains(Guid guid, MTime clipIn, MTime clipOut)
        {
            return _ranges.Any(r => r.Record == guid && r.In < clipOut && clipIn < r.Out);
        }
    }

    /// <summary>
    /// An object of a document.
    /// </summary>
    public abstract class EngineObject<TDocument> : IObjectSnapshot where TDocument : IDocument
    {
        protected EngineObject(TDocument document, ID id)
        {
            Document = document;
            ObjectId = id;
        }

        protected TDocument Document { get; private set; }
        public ID ObjectId { get; private set; }
        public uint DocumentInstanceId { get { return Document.InstanceId; } }
        public bool Valid { get { return true; } }
        public virtual string Name { get { return string.Empty; } }

        public T As<T>() { return this is T ? (T)(object)this : default(T); }
        public bool Is<T>() { return this is T; }

        /// <summary>
        /// What the object carries beside its media (its markers among them); null: none.
        /// </summary>
        protected virtual SourceExtras Extras { get { return null; } }

        public uint GetNumberOfMarkers() { return Extras == null ? 0 : (uint)Extras.Markers.Count; }
        public MTime GetMarkerPosition(uint index) { return Markers.Marker(index).Position; }
        public MTime GetMarkerDuration(uint index) { return Markers.Marker(index).Duration; }
        public string GetMarkerProperty(uint index, string tagName) { return Markers.MarkerProperty(index, tagName); }
        private SourceExtras Markers { get { return Extras ?? new SourceExtras(); } }

        public bool IsVersioned { get { throw new NotSupportedException(); } }
        public ChangeCount ObjectVersion { get { throw new NotSupportedException(); } }
        public int OwningThreadId { get { throw new NotSupportedException(); } }
        public virtual ObjectType ObjectType { get { return ObjectType.NGObject; } }    // an object of no clip kind (a collection)
        public string GetMetadata(string tagName) { throw new NotSupportedException(); }
    }
}
