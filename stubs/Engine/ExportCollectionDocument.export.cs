// Stand-in for the native media engine, which is outside this code: its export collection
// documents. An export collection document holds the settings of one export of a source
// document: the format (transformer), the preset, the settings' values and the range that is
// exported. It keeps them in memory; every edit reports the changed collection to Changed and to
// the next Refresh.
using System;
using System.Collections.Generic;
using Braveren.AppFramework;
using Braveren.TaltaNia;

namespace EngineStandIn
{
    /// <summary>
    /// Everything an export collection document holds, as commands and undo carry it.
    /// </summary>
    [Serializable]
    public class ExportState
    {
        public OperatorId Transformer;
        public int PresetId = -1;
        public ExportParameterSet Parameters;
        public MTime MarkIn;
        public MTime MarkOut;

        public ExportState Copy()
        {
            ExportState copy = (ExportState)MemberwiseClone();
            copy.Parameters = Parameters == null ? null : Parameters.Copy();
            return copy;
        }
    }

    public class ExportCollectionDocument : IDocument
    {
        private class ChangedArgs : DocumentChangedEventArgs
        {
            private readonly uint _version;
            private readonly IList<ObjectChangedInfo> _changes;

            public ChangedArgs(uint version, IList<ObjectChangedInfo> changes)
            {
                _version = version;
                _changes = changes;
            }

            public override DocumentChangeType ChangeType { get { return DocumentChangeType.Modified; } }
            public override uint DocumentVersion { get { return _version; } }
            public override IList<ObjectChangedInfo> ChangedObjectIds { get { return _changes; } }
        }

        private readonly object _lock = new object();
        private readonly string _name;
        private readonly CommandContext _context;
        private readonly ExportCollection _root;
        private readonly List<ObjectChangedInfo> _pending = new List<ObjectChangedInfo>();
        private ExportState _state = new ExportState { MarkIn = MTime.Zero, MarkOut = MTime.Zero };
        private uint _version;

        public ExportCollectionDocument(uint documentId, uint sourceDocumentId, string name)
        {
            DocumentId = documentId;
            SourceDocumentId = sourceDocumentId;
            _name = name;
            _context = new CommandContext(this);
            _root = new ExportCollection(this, new ObjectIdentifier(documentId, 1));
        }

        public event EventHandler<DocumentChangedEventArgs> Changed;
        public event EventHandler<DocumentStoredEventArgs> Stored { add { } remove { } }

        public uint DocumentId { get; private set; }
        public uint SourceDocumentId { get; private set; }
        public string Name { get { return _name; } }
        public string FileName { get { return null; } }
        public CommandContext Context { get { return _context; } }
        public uint DocumentVersion { get { return _version; } }
        public uint InstanceId { get { return DocumentId; } }
        public ID RootObjectId { get { return _root.ObjectId; } }
        public bool Modified { get { return _version > 0; } }
        public bool IsReadOnly { get { return false; } }

        public IObjectSnapshot GetObject(ID objectId)
        {
            return _root.ObjectId.Equals(objectId) ? _root : null;
        }

        /// <summary>
        /// The state the document holds now; an edit replaces it (SetState) and leaves it as it
        /// was, so a snapshot reads it.
        /// </summary>
        internal ExportState Current
        {
            get
            {
                lock (_lock)
                {
                    return _state;
                }
            }
        }

        public ExportState TakeState()
        {
            lock (_lock)
            {
                return _state.Copy();
            }
        }

        /// <summary>
        /// Makes the document hold the state, and reports the change.
        /// </summary>
        public void SetState(ExportState state)
        {
            List<ObjectChangedInfo> changes = new List<ObjectChangedInfo> { new ObjectChangedInfo { ObjectId = _root.ObjectId, ChangeType = ObjectChangeType.Modified } };
            lock (_lock)
            {
                _state = state.Copy();
                ++_version;
                _pending.AddRange(changes);
            }
            if (Changed != null)
            {
                Changed(this, new ChangedArgs(_version, changes));
            }
        }

        public List<ObjectChangedInfo> Refresh()
        {
            lock (_lock)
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
    /// The root of an export collection document: the export's settings. The collection lists
    /// no objects of its own: the export reads its source document.
    /// </summary>
    public class ExportCollection : IExportCollection
    {
        private readonly ExportCollectionDocument _document;

        public ExportCollection(ExportCollectionDocument document, ID id)
        {
            _document = document;
            ObjectId = id;
        }

        public ID ObjectId { get; private set; }
        public uint DocumentInstanceId { get { return _document.InstanceId; } }
        public bool Valid { get { return true; } }
        public string Name { get { return _document.Name; } }
        public uint Count { get { return 0; } }
        public uint SourceDocumentId { get { return _document.SourceDocumentId; } }

        public OperatorId Transformer { get { return _document.Current.Transformer; } }
        public IOperatorProperty ParameterSet { get { return _document.Current.Parameters; } }
        public MTime MarkIn { get { return _document.Current.MarkIn; } }
        public MTime MarkOut { get { return _document.Current.MarkOut; } }

        /// <summary>
        /// The format's preset the settings were taken from; null when none is.
        /// </summary>
        public IOperatorPreset Preset
        {
            get
            {
                ExportState state = _document.Current;
                ExportFormat format = ExportFormats.Find(state.Transformer);
                IList<IOperatorPreset> presets = format == null ? new List<IOperatorPreset>() : ((IOperatorEditorDescription)format).Presets;
                foreach (IOperatorPreset preset in presets)
                {
                    if (preset.PresetID == state.PresetId)
                        return preset;
                }
                return null;
            }
        }

        public IOperatorProperty GetDefaultParameterSet(OperatorId transformer)
        {
            ExportFormat format = ExportFormats.Find(transformer);
            return format == null ? null : format.DefaultParameters.Copy();
        }

        public T As<T>() { return this is T ? (T)(object)this : default(T); }
        public bool Is<T>() { return this is T; }

        public ID GetObjectID(uint index) { throw new NotSupportedException(); }
        public IObjectSnapshot GetObject(uint index) { throw new NotSupportedException(); }
        public ID GetObjectID(CollectionIDPath path) { throw new NotSupportedException(); }
        public IObjectSnapshot GetObject(CollectionIDPath path) { throw new NotSupportedException(); }
        public uint GetObjectCollectionID(uint index) { throw new NotSupportedException(); }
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

    public partial class DocumentManager
    {
        public uint NewExportCollectionDocument(uint sourceDocumentId, string tempName)
        {
            return Add(id => new ExportCollectionDocument(id, sourceDocumentId, tempName)).DocumentId;
        }
    }
}
