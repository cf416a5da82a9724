/*
 * Exposes a media library model's current view and selection by row index, giving item counts,
 * selecting and deselecting rows of the view, and both lists as database objects. It holds no
 * state besides the model, so every call reads the model's current view.
 */
using System.Collections.Generic;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    public class TAUMediaLibraryInfo
    {
        internal TAUMediaLibraryInfo(IMediaLibraryModel model)
        {
            _model = model;
        }
        public int CurrentViewItemCount 
        {
            get
            {
                return _model.AssetRecordView.Count;
            }
        }

        public int CurrentViewSelectedItemCount
        {
            get
            {
                return _model.SelectedRecords.Count;
            }
        }

        public void SelectItem(int itemIndex) 
        {
            // Out-of-range indexes are ignored; with 10 items in the view, index 10 or -1 does
            // nothing.
            if ((itemIndex < 0) || (itemIndex >= _model.AssetRecordView.Count)) return;
            // The Contains check keeps a record from being selected twice.
            if (!_model.SelectedRecords.Contains(_model.AssetRecordView[itemIndex]))
            {
                _model.SelectedRecords.Add(_model.AssetRecordView[itemIndex]);
            }
        }

        public void DeselectItem(int itemIndex)
        {
            if ((itemIndex < 0) || (itemIndex >= _model.AssetRecordView.Count)) return;
            _model.SelectedRecords.Remove(_model.AssetRecordView[itemIndex]);
        }

        public void DeselectAll()
        {
            _model.SelectedRecords.Clear();
        }

        public IList<IDbObject> SelectedItems
        {
            get
            {
                return _model.SelectedDbObjects;
            }
        }

        public IList<IDbObject> Items
        {
            get
            {
                // A new list is built on every get, turning each record of the view into a
                // database object in view order; changing the returned list does not affect the
                // model.
                List<IDbObject> retVal = new List<IDbObject>();
                foreach (uint rec in _model.AssetRecordView)
                {
                    retVal.Add(_model.GetDbObject(rec));
                }
                return retVal;
            }
        }
        private IMediaLibraryModel _model;
    }
}
