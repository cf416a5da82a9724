/*
 * Event-argument types for the asset browser: selection changes, item execution with a text hint,
 * a single tapped item, and an item identified by its unsigned record ID. Each stores its
 * constructor arguments and exposes them read-only.
 */
using System;
using System.Collections.Generic;
using BraverenAssetDb = Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.Api
{
    public class BrowserSelectionChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The list is kept by reference, not copied, so later changes by the raiser show through
        /// SelectedDbObjects.
        /// </summary>
        public BrowserSelectionChangedEventArgs(IList<BraverenAssetDb.IDbObject> objects)
        {
            _dbObjects = objects;
        }

        public IList<BraverenAssetDb.IDbObject> SelectedDbObjects
        {
            get
            {
                return _dbObjects;
            }
        }

		private IList<BraverenAssetDb.IDbObject> _dbObjects;
    }

    public class BrowserItemExecuteEventArgs : EventArgs
    {
        /// <summary>
        /// As with selection, the list is stored as given; the hint is passed through unchecked and
        /// may be null.
        /// </summary>
        public BrowserItemExecuteEventArgs(IList<BraverenAssetDb.IDbObject> objects, string hint)
        {
            _dbObjects = objects;
            _hint = hint;
        }

        public IList<BraverenAssetDb.IDbObject> ExecutedDbObjects
        {
            get
            {
                return _dbObjects;
            }
        }

        public string Hint
        {
            get
            {
                return _hint;
            }
        }

		private IList<BraverenAssetDb.IDbObject> _dbObjects;        
        private string _hint;
    }

    public class BrowserItemTappedEventArgs : EventArgs
    {
        public BrowserItemTappedEventArgs(BraverenAssetDb.IDbObject dbObject)
        {
            _dbObject = dbObject;
        }

        public BraverenAssetDb.IDbObject TappedDbObject
        {
            get
            {
                return _dbObject;
            }
        }

		private BraverenAssetDb.IDbObject _dbObject;        
    }

    public class BrowserItemEventArgs : EventArgs
    {
        /// <summary>
        /// Identifies the item by record ID only, without the database object itself.
        /// </summary>
        public BrowserItemEventArgs(uint recordId)
        {
            RecordId = recordId;
        }

        public uint RecordId
        {
            get;
            private set;
        }
    }
}
