/*
 * Carries the asset-database object being played together with a play mode. The object is fixed at
 * construction, while Mode has a public setter, so a handler can change it after the event is
 * raised.
 */
using System;
using BraverenAssetDb = Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.Api
{
    public class BrowserItemPlayEventArgs : EventArgs
    {
        public BrowserItemPlayEventArgs(BraverenAssetDb.IDbObject dbObject, BrowserItemPlayMode mode)
        {
            _dbObject = dbObject;
            Mode = mode;
        }

        public BraverenAssetDb.IDbObject PlayingDbObject
        {
            get
            {
                return _dbObject;
            }
        }

        public BrowserItemPlayMode Mode { get; set; }

        private BraverenAssetDb.IDbObject _dbObject;
    }
}
