// Stand-in for the native media engine, which is outside this code: the document of a soundstage
// variation (a song of a music provider), which its document manager opens from a soundstage asset
// record (DocumentManager.small.cs), and its command that sets the variation (part 004's
// ISetSoundstageVariationCommand). The document holds its variation in memory; a change reports
// the variation to Changed and to the next Refresh, and undo and redo put the state back.
using System;
using System.Collections.Generic;
using Braveren.AppFramework;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;

namespace EngineStandIn
{
    /// <summary>
    /// What a variation holds, as the document keeps it and the command carries it.
    /// </summary>
    [Serializable]
    public class VariationState
    {
        public Guid ProviderID;
        public string Name;
        public string Organization;
        public string SelectionCookie;
        public MTime DefaultDuration;
    }

    public class SoundstageVariationDocument : IDocument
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

        private readonly CommandContext _context;
        private readonly SoundstageVariation _root;
        private readonly List<ObjectChangedInfo> _pending = new List<ObjectChangedInfo>();
        private uint _version;

        /// <summary>
        /// The variation saved under the record (DocumentManager.soundstage.cs); without one, the
        /// record's: its provider is the record's effect, its name the record's.
        /// </summary>
        public SoundstageVariationDocument(uint documentId, DbFxRecord record, VariationState saved)
        {
            DocumentId = documentId;
            _context = new CommandContext(this);
            _root = new SoundstageVariation(this, new ObjectIdentifier(documentId, 1));
            State = saved ?? new VariationState
            {
                ProviderID = record.EffectGuid,
                Name = record.DisplayName,
                Organization = string.Empty,
                SelectionCookie = string.Empty,
                DefaultDuration = record.Duration,
            };
        }

        public event EventHandler<DocumentChangedEventArgs> Changed;
        public event EventHandler<DocumentStoredEventArgs> Stored { add { } remove { } }

        internal VariationState State { get; private set; }

        public uint DocumentId { get; private set; }
        public string Name { get { return State.Name; } }
        public string FileName { get { return State.Name; } }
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
        /// Makes the variation hold the state, and reports it changed.
        /// </summary>
        public void SetState(VariationState state)
        {
            ObjectChangedInfo[] changes = { new ObjectChangedInfo { ObjectId = _root.ObjectId, ChangeType = ObjectChangeType.Modified } };
            lock (_pending)
            {
                State = state;
                ++_version;
                _pending.AddRange(changes);
            }
            if (Changed != null)
            {
                Changed(this, new ChangedArgs(_version, changes));
            }
        }

        /// <summary>
        /// The changes since the last refresh; they are handed out once.
        /// </summary>
        public List<ObjectChangedInfo> Refresh()
        {
            lock (_pending)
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
    /// The variation, the root object of its document.
    /// </summary>
    public class SoundstageVariation : ISoundstageVariation
    {
        private readonly SoundstageVariationDocument _document;

        public SoundstageVariation(SoundstageVariationDocument document, ID id)
        {
            _document = document;
            ObjectId = id;
        }

        public ID ObjectId { get; private set; }
        public uint DocumentInstanceId { get { return _document.InstanceId; } }
        public bool Valid { get { return true; } }
        public string Name { get { return _document.State.Name; } }
        public Guid ProviderID { get { return _document.State.ProviderID; } }
        public string Organization { get { return _document.State.Organization; } }
        public string SelectionCookie { get { return _document.State.SelectionCookie; } }
        public MTime DefaultDuration { get { return _document.State.DefaultDuration; } }

        public T As<T>() { return this is T ? (T)(object)this : default(T); }
        public bool Is<T>() { return this is T; }

        /// <summary>
        /// A variation whose selection was never set.
        /// </summary>
        public bool IsNewVariation { get { return string.IsNullOrEmpty(SelectionCookie); } }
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

    /// <summary>
    /// Sets the selection, name and default duration of a variation; undo puts the old ones back.
    /// </summary>
    [Serializable]
    public class SetSoundstageVariationCommand : ISetSoundstageVariationCommand, ICommandControl, ICommandContextOperator, ICommandInfo
    {
        private ObjectIdentifier _variation;
        private VariationState _before;
        private VariationState _after;
        private bool _success;

        public ID VariationId { set { _variation = value as ObjectIdentifier; } }
        public string VariationName { private get; set; }
        public string Organization { private get; set; }
        public string SelectionCookie { private get; set; }
        public MTime DefaultDuration { private get; set; }

        public Type CommandType { get { return typeof(ISetSoundstageVariationCommand); } }
        public string Name { get { return CommandType.Name; } }
        public string UniqueName { get { return Name; } }
        public string Description { get { return Name; } }
        public bool Simulate { get; set; }
        public double TriggerTime { get; set; }
        public ICommandInfo CustomCommandInfo { get { return this; } }
        public ICommand CancelSimulationCommand { get { return null; } }
        public bool IsPurged { get { return false; } }
        public bool SubCommand { get { return false; } }
        public bool IsWindable { get { return true; } }
        public bool ProvidesProgress { get { return false; } }
        public bool Success { get { return _success; } }
        public CommandExecutionMode ExecutionMode { get { return CommandExecutionMode.Execute; } }

        [field: NonSerialized]
        public event EventHandler<CommandExecutionProgressedEventArgs> Progress;

        /// <summary>
        /// Registers the command with the published command registry.
        /// </summary>
        public static void Register()
        {
            ICommandRegistry registry = PublicInterface.Get<ICommandRegistry>();
            if (registry != null)
                registry.RegisterCommandClass(typeof(SetSoundstageVariationCommand));
        }

        public CommandContext OperationContext
        {
            get { return Document == null ? CommandContext.Empty : Document.Context; }
        }

        private SoundstageVariationDocument Document
        {
            get
            {
                return _variation == null ? null
                    : PublicInterface.Get<IDocumentManager>().GetDocument(_variation.DocumentId) as SoundstageVariationDocument;
            }
        }

        public bool CanDo()
        {
            return Document != null && Document.GetObject(_variation) != null;
        }

        public void Do()
        {
            SoundstageVariationDocument document = Document;
            _before = document.State;
            _after = new VariationState
            {
                ProviderID = _before.ProviderID,
                Name = VariationName,
                Organization = Organization,
                SelectionCookie = SelectionCookie,
                DefaultDuration = DefaultDuration,
            };
            document.SetState(_after);
            _success = true;
        }

        public void Undo()
        {
            Document.SetState(_before);
        }

        public void Redo()
        {
            Document.SetState(_after);
        }

        public bool QuerySuccess() { return _success; }
        public ICommandError GetExecutionError() { return null; }
        public Dictionary<Type, object> GetAttachments() { return new Dictionary<Type, object>(); }
        public void Prologue() { }
        public void Epilogue() { }
        public bool CalculateCRC(out uint crc) { crc = 0; return false; }
    }
}
