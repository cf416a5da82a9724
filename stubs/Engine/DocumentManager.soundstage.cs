// Stand-in for the native media engine, which is outside this code: its document manager's saves
// of soundstage variations into the asset database. A variation is saved under a record of the
// library, or as a new variation (a sub-record) of the record's song; the manager keeps what was
// saved, by record, and the record opens with it (DocumentManager.small.cs).
using System;
using System.Collections.Generic;
using Braveren.AppFramework;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;

namespace EngineStandIn
{
    public partial class DocumentManager
    {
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
