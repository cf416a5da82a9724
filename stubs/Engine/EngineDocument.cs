// Stand-in for the native media engine, which is outside this code: what its documents share (the
// movie, smart collection, export collection and soundstage variation documents): the document's
// id, context, root object and version, and each change reported to Changed and to the next
// Refresh; and what the objects of a document share. Members that no code calls throw
// NotSupportedException.
using System;
using System.Collections.Generic;
using Braveren.AppFramework;
using Braveren.TaltaNia;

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
        private uint _version;

        protected EngineDocument(uint documentId)
        {
            DocumentId = documentId;
            Context = new CommandContext(this);
        }

        public event EventHandler<DocumentChangedEventArgs> Changed;
        public event EventHandler<DocumentStoredEventArgs> Stored { add { } remove { } }

        public uint DocumentId { get; private set; }
        public abstract string Name { get; }
        public abstract string FileName { get; }
        public CommandContext Context { get; private set; }
        public uint DocumentVersion { get { return _version; } }
        public uint InstanceId { get { return DocumentId; } }
        public ID RootObjectId { get { return RootObject.ObjectId; } }
        public bool Modified { get { return _version > 0; } }
        public bool IsReadOnly { get { return false; } }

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
                ++_version;
                _pending.AddRange(changes);
            }
            if (Changed != null)
            {
                Changed(this, new ChangedArgs(type, _version, changes));
            }
        }

        protected static ObjectChangedInfo Change(ID id, ObjectChangeType type)
        {
            return new ObjectChangedInfo { ObjectId = id, ChangeType = type };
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

        public bool IsChangedFromVersion(uint version) { return _version > version; }
        public bool HasLockedContent() { return false; }
        public bool SetVersionProtection(uint version, bool bProtected) { throw new NotSupportedException(); }
        public uint GetPreviousVersion() { throw new NotSupportedException(); }
        public bool PurgeBetween(uint purgeAfterVersion, uint purgeBeforeVersion) { throw new NotSupportedException(); }
        public int OwningThreadId { get { throw new NotSupportedException(); } }
        public IMediaContainer GetUsedMedia() { throw new NotSupportedException(); }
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

        public bool IsVersioned { get { throw new NotSupportedException(); } }
        public ChangeCount ObjectVersion { get { throw new NotSupportedException(); } }
        public int OwningThreadId { get { throw new NotSupportedException(); } }
        public ObjectType ObjectType { get { throw new NotSupportedException(); } }
        public string GetMetadata(string tagName) { throw new NotSupportedException(); }
        public uint GetNumberOfMarkers() { throw new NotSupportedException(); }
        public MTime GetMarkerPosition(uint index) { throw new NotSupportedException(); }
        public MTime GetMarkerDuration(uint index) { throw new NotSupportedException(); }
        public string GetMarkerProperty(uint index, string tagName) { throw new NotSupportedException(); }
    }
}
