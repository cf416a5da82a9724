// Stand-in for the native media engine, which is outside this code: its media manager's answer
// for media known by their asset DB record.
using System;
using Braveren.AppFramework;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;

namespace EngineStandIn
{
    public partial class MediaManager
    {
        /// <summary>
        /// Whether the record's file (its super record's, for a sub-record) holds a stream of the
        /// category.
        /// </summary>
        public bool QueryMediaObject(Guid mediaGuid, SourceCategories category)
        {
            IDbObject dbObject = PublicInterface.Get<IAssetDbQuery>().GetDbObject(mediaGuid);
            DbRecord record = dbObject == null ? null : dbObject.Record;
            DbSubRecord sub = record as DbSubRecord;
            DbFileRecord file = (sub != null ? sub.SuperRecord : record) as DbFileRecord;
            return file != null && GetMediaObject(file.FullPath, category) != null;
        }
    }
}
