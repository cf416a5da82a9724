// Stand-in for the native media engine, which is outside this code: its document manager. It
// reads only the project files it wrote itself (DocumentFiles.cs: the engine's document formats
// are not in this code); it holds the documents made in memory, by document id (the smart
// collection documents, and the documents the smart generator makes), and what the code calls of
// it otherwise answers that no document is there. Of the asset records, a soundstage record (a
// song of a music provider) opens as the document of its variation, a video, audio or picture
// record as the document of its media (MediaDocument.cs); other records open no document. A
// variation is saved under a record of the library, or as a new variation (a sub-record) of the
// record's song; the manager keeps what was saved, by record, and the record opens with it.
using System;
using System.Collections.Generic;
using Braveren.AppFramework;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;

namespace EngineStandIn
{
    public partial class DocumentManager : IDocumentManager
    {
        public string Description
        {
            get { return "DocumentManager"; }
        }

        public IDocument GetDocument(ID documentObjectID) { throw new NotSupportedException(); }

        public uint NewSequenceDocumentHDSKU(VideoFormat videoFormat, AudioFormat audioFormat, string tempName) { throw new NotSupportedException(); }

        public uint NewDVDProjectDocumentHDSKU(VideoFormat videoFormat, AudioFormat audioFormat, string tempName) { throw new NotSupportedException(); }

        public uint NewObjectIDDocument(ID objectID) { throw new NotSupportedException(); }

        public uint NewFXCollectionDocument(IList<IEffect> Effects) { throw new NotSupportedException(); }

        public uint NewPlayableFXDocument(Guid engineGuid, Guid effectGuid, Guid uiGuid, int PresetID) { throw new NotSupportedException(); }

        public uint NewPlayableFXCollectionDocument(Guid dbFXCollection) { throw new NotSupportedException(); }

        /// <summary>
        /// The stand-in reads no project files and keeps no documents: a record opens none.
        /// </summary>
        public IDocument OpenReadOnlyDocument(Guid dbRecord)
        {
            return null;
        }

        public IDocument OpenReadOnlyDocument(Guid superDbRecord, int[] subIdPath) { throw new NotSupportedException(); }

        public IDocument OpenReadOnlyDocument(string filePath) { throw new NotSupportedException(); }

        public uint OpenDocument(Guid superDbRecord, int[] subIdPath) { throw new NotSupportedException(); }

        public uint CopyDocument(uint documentId) { throw new NotSupportedException(); }

        public bool IsDocumentOpen(string file ) { throw new NotSupportedException(); }

        public bool IsDocumentEdited(string file) { throw new NotSupportedException(); }

        public bool SaveNewVariationOfEmbeddedObject(uint documentId, ID objectID, out Guid dbSubRecord) { throw new NotSupportedException(); }

        public bool HasReplacement(Guid dbRecord) { throw new NotSupportedException(); }

        public bool RemoveReplacement(Guid dbRecord) { throw new NotSupportedException(); }

        private static readonly Dictionary<uint, IDocument> Documents = new Dictionary<uint, IDocument>();
        private static uint _lastDocumentId;

        /// <summary>
        /// Keeps a new document under a new id; make gives it its id.
        /// </summary>
        internal static T Add<T>(System.Func<uint, T> make) where T : IDocument
        {
            lock (Documents)
            {
                T document = make(++_lastDocumentId);
                Documents.Add(document.DocumentId, document);
                return document;
            }
        }

        public uint NewSmartCollectionDocument(uint listCount, string tempName)
        {
            return Add(id => new SmartCollectionDocument(id, listCount, tempName)).DocumentId;
        }

        /// <summary>
        /// The open document of the id; null when there is none.
        /// </summary>
        public IDocument GetDocument(uint documentId)
        {
            lock (Documents)
            {
                IDocument document;
                return Documents.TryGetValue(documentId, out document) ? document : null;
            }
        }

        public bool CloseDocument(uint documentId)
        {
            lock (Documents)
            {
                return Documents.Remove(documentId);
            }
        }

        /// <summary>
        /// The id of the new document of the record; uint.MaxValue when the record opens none.
        /// </summary>
        public uint OpenDocument(Guid dbRecord, bool bRecover)
        {
            IDbObject item = PublicInterface.Get<IAssetDbQuery>().GetDbObject(SongOf(dbRecord));    // a saved variation opens on its song
            DbFxRecord record = item == null ? null : item.Record as DbFxRecord;
            IAssetTypeRegistry types = PublicInterface.Get<IAssetTypeRegistry>();
            if (record == null || (record.AssetType != types.GetTypeIdByName("SoundStage") && record.AssetType != types.GetTypeIdByName("SoundStageExtUi")))
            {
                return MediaDocument.Open(dbRecord);
            }
            return Add(id => new SoundstageVariationDocument(id, record, SavedVariation(dbRecord))).DocumentId;
        }

        private static readonly Dictionary<Guid, VariationState> SavedVariations = new Dictionary<Guid, VariationState>();

        /// <summary>
        /// The variation last saved under the record; null when none is.
        /// </summary>
        internal static VariationState SavedVariation(Guid dbRecord)
        {
            lock (SavedVariations)
            {
                VariationState state;
                return SavedVariations.TryGetValue(dbRecord, out state) ? state : null;
            }
        }

        /// <summary>
        /// The song of a saved variation is its super record; a song is its own.
        /// </summary>
        internal static Guid SongOf(Guid dbRecord)
        {
            IDbObject item = PublicInterface.Get<IAssetDbQuery>().GetDbObject(dbRecord);
            DbSubRecord variation = item == null ? null : item.Record as DbSubRecord;
            return variation == null ? dbRecord : variation.SuperRecordId;
        }

        /// <summary>
        /// Saves the variation of the document under the record, over what was saved there.
        /// </summary>
        public bool SaveVariation(uint documentId, Guid dbRecord, out Guid dbSubRecord)
        {
            dbSubRecord = dbRecord;
            SoundstageVariationDocument document = GetDocument(documentId) as SoundstageVariationDocument;
            if (document == null || PublicInterface.Get<IAssetDbQuery>().GetDbObject(dbRecord) == null)
                return false;
            lock (SavedVariations)
            {
                SavedVariations[dbRecord] = document.State;
            }
            return true;
        }

        /// <summary>
        /// Saves the variation of the document as a new sub-record of the record's song, under the
        /// variation's name.
        /// </summary>
        public bool SaveNewVariation(uint documentId, Guid dbRecord, out Guid dbSubRecord)
        {
            dbSubRecord = Guid.Empty;
            SoundstageVariationDocument document = GetDocument(documentId) as SoundstageVariationDocument;
            IDbObject song = PublicInterface.Get<IAssetDbQuery>().GetDbObject(SongOf(dbRecord));
            if (document == null || song == null)
                return false;
            DbSubRecord record = new DbSubRecord(song.Record.AssetType, song.Record.Guid, new int[0]);
            record.DisplayName = document.State.Name;
            return PublicInterface.Get<IAssetDb>().AddRecord(record) && SaveVariation(documentId, record.Guid, out dbSubRecord);
        }
    }
}
