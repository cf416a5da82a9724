// Stand-in for the native media engine, which is outside this code: the document of a soundstage
// variation (a song of a music provider), which its document manager opens from a soundstage asset
// record (DocumentManager.cs), and its command that sets the variation (part 004's
// ISetSoundstageVariationCommand). The document holds its variation in memory; a change reports
// the variation to Changed and to the next Refresh, and undo and redo put the state back. The
// variation is also what a song clip of a movie holds (ContentClips.cs).
using System;
using System.Collections.Generic;
using Braveren.AppFramework;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;

namespace EngineStandIn
{
    /// <summary>
    /// What a variation holds, as the document keeps it, the command carries it and a song clip
    /// holds it.
    /// </summary>
    [Serializable]
    public class VariationState : ClipContent
    {
        public Guid ProviderID;
        public string Name;
        public string Organization;
        public string SelectionCookie;
        public MTime DefaultDuration;

        internal override ContentClip NewClip(StandInClip plain)
        {
            return new SoundstageClip(plain, this);
        }
    }

    public class SoundstageVariationDocument : EngineDocument
    {
        /// <summary>
        /// The variation saved under the record (DocumentManager.cs); without one, the
        /// record's: its provider is the record's effect; it has no name of its own until a choice
        /// is set (the editors then name it after the chosen song).
        /// </summary>
        public SoundstageVariationDocument(uint documentId, DbFxRecord record, VariationState saved)
            : base(documentId)
        {
            RootObject = new SoundstageVariation(this, new ObjectIdentifier(documentId, 1));
            RecordGuid = record.Guid;
            State = saved ?? new VariationState
            {
                ProviderID = record.EffectGuid,
                Name = string.Empty,
                Organization = string.Empty,
                SelectionCookie = string.Empty,
                DefaultDuration = record.Duration,
            };
        }

        internal VariationState State { get; private set; }

        /// <summary>
        /// The library's record of the song.
        /// </summary>
        internal Guid RecordGuid { get; private set; }

        public override string Name { get { return State.Name; } }
        public override string FileName { get { return State.Name; } }

        /// <summary>
        /// Makes the variation hold the state, and reports it changed.
        /// </summary>
        public void SetState(VariationState state)
        {
            Report(DocumentChangeType.Modified, new List<ObjectChangedInfo> { Change(RootObjectId, ObjectChangeType.Modified) }, () => State = state);
        }
    }

    /// <summary>
    /// The variation, the root object of its document.
    /// </summary>
    public class SoundstageVariation : EngineObject<SoundstageVariationDocument>, ISoundstageVariation
    {
        public SoundstageVariation(SoundstageVariationDocument document, ID id)
            : base(document, id)
        {
        }

        public override string Name { get { return Document.State.Name; } }
        public override ObjectType ObjectType { get { return ObjectType.Soundstage; } }
        public Guid ProviderID { get { return Document.State.ProviderID; } }
        public string Organization { get { return Document.State.Organization; } }
        public string SelectionCookie { get { return Document.State.SelectionCookie; } }
        public MTime DefaultDuration { get { return Document.State.DefaultDuration; } }

        /// <summary>
        /// A variation whose selection was never set.
        /// </summary>
        public bool IsNewVariation { get { return string.IsNullOrEmpty(SelectionCookie); } }
    }

    /// <summary>
    /// Sets the selection, name and default duration of a variation; undo puts the old ones back.
    /// </summary>
    [Serializable]
    public class SetSoundstageVariationCommand : EngineCommand, ISetSoundstageVariationCommand
    {
        private ObjectIdentifier _variation;
        private VariationState _before;
        private VariationState _after;

        public ID VariationId { set { _variation = value as ObjectIdentifier; } }
        public string VariationName { private get; set; }
        public string Organization { private get; set; }
        public string SelectionCookie { private get; set; }
        public MTime DefaultDuration { private get; set; }

        public override Type CommandType { get { return typeof(ISetSoundstageVariationCommand); } }

        public static void Register()
        {
            Register(typeof(SetSoundstageVariationCommand));
        }

        public override CommandContext OperationContext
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

        public override bool CanDo()
        {
            return Document != null && Document.GetObject(_variation) != null;
        }

        public override void Do()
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
            Success = true;
        }

        public override void Undo()
        {
            Document.SetState(_before);
        }

        public override void Redo()
        {
            Document.SetState(_after);
        }
    }
}
