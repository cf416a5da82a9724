// Stand-in for the native media engine, which is outside this code: the documents its document
// manager opens from asset records. A soundstage record (a song of a music provider) opens as the
// document of its variation; other records open no document.
using System;
using Braveren.AppFramework;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;

namespace EngineStandIn
{
    public partial class DocumentManager
    {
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
                return uint.MaxValue;
            }
            return Add(id => new SoundstageVariationDocument(id, record, SavedVariation(dbRecord))).DocumentId;
        }
    }
}
