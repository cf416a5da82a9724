// Stand-in for the native media engine, which is outside this code: its document manager. It
// reads only the project files it wrote itself (DocumentFiles.cs: the engine's document formats
// are not in this code); it holds the documents made in memory, by document id (the smart
// collection documents, and the documents the smart generator makes), and what the code calls of
// it otherwise answers that no document is there. Of the asset records, a soundstage record (a
// song of a music provider) opens as the document of its variation, a video, audio or picture
// record as the document of its media (MediaDocument.cs); other records open no document. A
// soundstage variation is saved under a record of the library, or as a new variation (a
// sub-record) of the record's song; a media document's source (clip in/out, volume, scenes) under
// a record of its media file, or as a new variation (a sub-record) of the file. The manager keeps
// what was saved, by record, and the record opens with it. A title record or title project opens
// as a title document (TitleDocument.cs), an effect composition's record as the composition
// (EffectComposition.cs).
using System;
using System.Collections.Generic;
using System.Linq;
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

        /// <summary>
        /// The open document that holds the object; null when none does.
        /// </summary>
        public IDocument GetDocument(ID documentObjectID)
        {
            ObjectIdentifier id = documentObjectID as ObjectIdentifier;
            IDocument document = id == null ? null : GetDocument(id.DocumentId);
            return document != null && document.GetObject(id) != null ? document : null;
        }

        public uint NewSequenceDocumentHDSKU(VideoFormat videoFormat, AudioFormat audioFormat, string tempName) { throw new NotSupportedException(); }

        /// <summary>
        /// A new DVD project whose movie has one track.
        /// </summary>
        public uint NewDVDProjectDocumentHDSKU(VideoFormat videoFormat, AudioFormat audioFormat, string tempName)
        {
            return NewDVDProjectDocument(1, videoFormat, audioFormat, tempName);
        }

        /// <summary>
        /// A new title document, a copy of the title of the object (a title, or a title in a
        /// movie); uint.MaxValue when the object is no title.
        /// </summary>
        public uint NewObjectIDDocument(ID objectID)
        {
            Titler titler = Titles.Of(objectID);
            IObjectSnapshot title = titler == null ? null : GetDocument(objectID).GetObject(objectID);
            return title == null ? uint.MaxValue : Add(id => new TitleDocument(id, title.Name, Titler.Load(titler.Save()))).DocumentId;
        }

        /// <summary>
        /// A new effect composition of copies of the effects (EffectComposition.cs).
        /// </summary>
        public uint NewFXCollectionDocument(IList<IEffect> Effects)
        {
            return Add(id => new EffectCompositionDocument(id, null, EffectCompositionDocument.Of(Effects))).DocumentId;
        }

        public uint NewPlayableFXDocument(Guid engineGuid, Guid effectGuid, Guid uiGuid, int PresetID) { throw new NotSupportedException(); }

        public uint NewPlayableFXCollectionDocument(Guid dbFXCollection) { throw new NotSupportedException(); }

        /// <summary>
        /// The document of the record, as OpenDocument opens it; the manager does not keep it.
        /// Null when the record opens none.
        /// </summary>
        public IDocument OpenReadOnlyDocument(Guid dbRecord)
        {
            return ReadOnly(OpenDocument(dbRecord, false));
        }

        private IDocument ReadOnly(uint documentId)
        {
            IDocument document = GetDocument(documentId);
            CloseDocument(documentId);
            return document;
        }

        public IDocument OpenReadOnlyDocument(Guid superDbRecord, int[] subIdPath) { return ReadOnly(OpenDocument(superDbRecord, subIdPath)); }

        public IDocument OpenReadOnlyDocument(string filePath) { return ReadOnly(OpenDocument(filePath, false)); }

        /// <summary>
        /// The document of the record's sub-record of the path (a scene of a video), as the
        /// sub-record opens; uint.MaxValue when the library holds no such sub-record.
        /// </summary>
        public uint OpenDocument(Guid superDbRecord, int[] subIdPath)
        {
            Guid scene = SequenceInsertCommand.SceneOf(superDbRecord, subIdPath == null ? null : subIdPath.Select(n => (uint)n).ToArray());
            return scene == Guid.Empty ? uint.MaxValue : OpenDocument(scene, false);
        }

        /// <summary>
        /// A new document holding what the movie holds; uint.MaxValue for a document that is no
        /// movie.
        /// </summary>
        public uint CopyDocument(uint documentId)
        {
            SequenceDocument movie = GetDocument(documentId) as SequenceDocument;
            return movie == null ? uint.MaxValue : NewMovie(movie, movie.Name).DocumentId;
        }

        /// <summary>
        /// Whether a document of the file is open (a media document is of its media file).
        /// </summary>
        public bool IsDocumentOpen(string file ) { return OpenDocuments(file).Any(); }

        public bool IsDocumentEdited(string file) { return OpenDocuments(file).Any(d => d.Modified); }

        private static List<IDocument> OpenDocuments(string file)
        {
            lock (Documents)
            {
                return Documents.Values.Where(d => string.Equals(d.FileName, file, StringComparison.OrdinalIgnoreCase)).ToList();
            }
        }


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
            TitleDocument title = GetDocument(documentId) as TitleDocument;
            if (title != null)
                title.Close();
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
                TitleDocument title = TitleDocument.Open(dbRecord);
                uint composition = EffectCompositionDocument.Open(dbRecord);
                return title != null ? title.DocumentId : composition != uint.MaxValue ? composition : MediaDocument.Open(dbRecord);
            }
            return Add(id => new SoundstageVariationDocument(id, record, SavedState<VariationState>(dbRecord))).DocumentId;
        }

        private static readonly Dictionary<Guid, object> Saved = new Dictionary<Guid, object>();

        /// <summary>
        /// What was last saved under the record, if it is of the kind (a soundstage variation's
        /// VariationState, a media source's MediaState); null otherwise.
        /// </summary>
        internal static T SavedState<T>(Guid dbRecord) where T : class
        {
            lock (Saved)
            {
                object state;
                return Saved.TryGetValue(dbRecord, out state) ? state as T : null;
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
        /// Saves the variation of the document under the record, over what was saved there; a
        /// media document's source only under a record of its media file.
        /// </summary>
        public bool SaveVariation(uint documentId, Guid dbRecord, out Guid dbSubRecord)
        {
            dbSubRecord = dbRecord;
            IDocument document = GetDocument(documentId);
            SoundstageVariationDocument variation = document as SoundstageVariationDocument;
            MediaDocument media = document as MediaDocument;
            object state = variation != null ? (object)variation.State : media != null ? media.State : null;
            if (state == null || PublicInterface.Get<IAssetDbQuery>().GetDbObject(dbRecord) == null || (media != null && !media.IsOfFile(dbRecord)))
                return false;
            lock (Saved)
            {
                Saved[dbRecord] = state;
            }
            return true;
        }

        /// <summary>
        /// Saves the variation of the document as a new sub-record of the record's song, under the
        /// variation's name; a media document's source as a new sub-record of its media file (as
        /// long as the file), under the item's name.
        /// </summary>
        public bool SaveNewVariation(uint documentId, Guid dbRecord, out Guid dbSubRecord)
        {
            dbSubRecord = Guid.Empty;
            IDocument document = GetDocument(documentId);
            SoundstageVariationDocument variation = document as SoundstageVariationDocument;
            MediaDocument media = document as MediaDocument;
            IDbObject song = variation == null ? null : PublicInterface.Get<IAssetDbQuery>().GetDbObject(SongOf(dbRecord));
            DbRecord super = song != null ? song.Record : media != null && media.IsOfFile(dbRecord) ? MediaInfo.FileOf(media.Record) : null;
            if (super == null)
                return false;
            DbSubRecord record = new DbSubRecord(super.AssetType, super.Guid, new int[0]);
            record.DisplayName = variation != null ? variation.State.Name : media.Name;
            if (media != null)
            {
                record.Duration = super.Duration;
                record.FrameLength = super.FrameLength;
            }
            return PublicInterface.Get<IAssetDb>().AddRecord(record) && SaveVariation(documentId, record.Guid, out dbSubRecord);
        }
    }
}
