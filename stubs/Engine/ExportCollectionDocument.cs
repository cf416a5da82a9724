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

    public class ExportCollectionDocument : EngineDocument
    {
        private readonly string _name;
        private ExportState _state = new ExportState { MarkIn = MTime.Zero, MarkOut = MTime.Zero };

        public ExportCollectionDocument(uint documentId, uint sourceDocumentId, string name)
            : base(documentId)
        {
            SourceDocumentId = sourceDocumentId;
            _name = name;
            RootObject = new ExportCollection(this, new ObjectIdentifier(documentId, 1));
        }

        public uint SourceDocumentId { get; private set; }
        public override string Name { get { return _name; } }
        public override string FileName { get { return null; } }

        /// <summary>
        /// The state the document holds now; an edit replaces it (SetState) and leaves it as it
        /// was, so a snapshot reads it.
        /// </summary>
        internal ExportState Current
        {
            get
            {
                lock (Lock)
                {
                    return _state;
                }
            }
        }

        public ExportState TakeState()
        {
            lock (Lock)
            {
                return _state.Copy();
            }
        }

        /// <summary>
        /// Makes the document hold the state, and reports the change.
        /// </summary>
        public void SetState(ExportState state)
        {
            Report(DocumentChangeType.Modified, new List<ObjectChangedInfo> { Change(RootObjectId, ObjectChangeType.Modified) }, () => _state = state.Copy());
        }
    }

    /// <summary>
    /// The root of an export collection document: the export's settings. The collection lists
    /// no objects of its own: the export reads its source document.
    /// </summary>
    public class ExportCollection : EngineObject<ExportCollectionDocument>, IExportCollection
    {
        public ExportCollection(ExportCollectionDocument document, ID id)
            : base(document, id)
        {
        }

        public override string Name { get { return Document.Name; } }
        public uint Count { get { return 0; } }
        public uint SourceDocumentId { get { return Document.SourceDocumentId; } }

        public OperatorId Transformer { get { return Document.Current.Transformer; } }
        public IOperatorProperty ParameterSet { get { return Document.Current.Parameters; } }
        public MTime MarkIn { get { return Document.Current.MarkIn; } }
        public MTime MarkOut { get { return Document.Current.MarkOut; } }

        /// <summary>
        /// The format's preset the settings were taken from; null when none is.
        /// </summary>
        public IOperatorPreset Preset
        {
            get
            {
                ExportState state = Document.Current;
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

        public ID GetObjectID(uint index) { throw new NotSupportedException(); }
        public IObjectSnapshot GetObject(uint index) { throw new NotSupportedException(); }
        public ID GetObjectID(CollectionIDPath path) { throw new NotSupportedException(); }
        public IObjectSnapshot GetObject(CollectionIDPath path) { throw new NotSupportedException(); }
        public uint GetObjectCollectionID(uint index) { throw new NotSupportedException(); }
    }

    public partial class DocumentManager
    {
        public uint NewExportCollectionDocument(uint sourceDocumentId, string tempName)
        {
            return Add(id => new ExportCollectionDocument(id, sourceDocumentId, tempName)).DocumentId;
        }
    }
}
