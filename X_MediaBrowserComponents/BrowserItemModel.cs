/*
 * Wraps one asset-DB record of the library list as an item model that caches the record's DB
 * object and copies the library's selection state into three flags. The constructor fetches the
 * object and computes the flags, then subscribes to the selection model and to the library's
 * record changes. Each selection event recomputes all three flags and raises PropertyChanged only
 * for the ones that flip. A record change naming this id refetches the object and raises Caption,
 * Rating and RecordChanged. Shutdown removes the three subscriptions, so that the library model no
 * longer holds this item.
 */
using System;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    /// <summary>
    /// The model of one item of the library list: a record of the asset DB as the library model
    /// shows it. Selection, current and active state follow the library's selection model;
    /// RecordChanged is raised when the library reports a change of the record.
    /// </summary>
    public class BrowserItemModel : Model, IBrowserItemModel
    {
        private readonly IMediaLibraryModel _libraryModel;
        private readonly uint _recordId;
        /// <summary>
        /// Null-checked throughout: without an object the item has no record, is neither playable
        /// nor previewable, and shows an empty caption and rating 0.
        /// </summary>
        private IDbObject _dbObject;
        private bool _isPlaying;
        private bool _isSelected;
        private bool _isCurrent;
        private bool _isActive;

        public event EventHandler Initialized;
        public event EventHandler RecordChanged;

        public BrowserItemModel(IMediaLibraryModel libraryModel, uint recordId)
        {
            _libraryModel = libraryModel;
            _recordId = recordId;
            _dbObject = libraryModel.GetDbObject(recordId);
            // The flags are read before the handlers are attached, so the initial state does not
            // wait for a selection event.
            UpdateSelectionState();
            _libraryModel.SelectionModel.PropertyChanged += OnSelectionModelPropertyChanged;
            _libraryModel.SelectionModel.SelectionChanged += OnSelectionChanged;
            _libraryModel.RecordChanged += OnLibraryRecordChanged;
            if (Initialized != null)
                Initialized(this, EventArgs.Empty);
        }

        public uint RecordId { get { return _recordId; } }
        public DbRecord Record { get { return _dbObject == null ? null : _dbObject.Record; } }
        public IMediaLibraryModel LibraryModel { get { return _libraryModel; } }

        public bool IsCurrent { get { return _isCurrent; } }
        public bool IsActive { get { return _isActive; } }
        public bool IsSelected { get { return _isSelected; } }
        /// <summary>
        /// The library is asked on every read; the answer is not cached.
        /// </summary>
        public bool IsPlayable { get { return _dbObject != null && _libraryModel.IsItemPlayable(_dbObject); } }
        public bool IsPreviewable { get { return _dbObject != null && _libraryModel.IsItemPreviewable(_dbObject); } }

        public bool IsPlaying
        {
            get { return _isPlaying; }
            set
            {
                if (_isPlaying == value)
                    return;
                _isPlaying = value;
                OnPropertyChanged("IsPlaying");
            }
        }

        public bool IsOffline { get { return HasStatus(DbRecordStatusFlags.Offline); } }
        public bool IsScene { get { return Record is DbSubRecord; } }
        public bool HasScenes { get { return HasStatus(DbRecordStatusFlags.HasSceneInformation); } }
        /// <summary>
        /// The caption cannot be edited when there is no record or when the record carries the
        /// FactoryProvided flag.
        /// </summary>
        public bool IsReadOnlyCaption { get { return Record == null || HasStatus(DbRecordStatusFlags.FactoryProvided); } }
        public string Caption { get { return Record == null ? string.Empty : Record.DisplayName; } }
        public int Rating { get { return Record == null ? 0 : Record.Rating; } }

        public void UpdateContentFromDb()
        {
            // The object is fetched again, so record-based properties read fresh data. Only
            // Caption and Rating are announced, and RecordChanged lets listeners reload the rest.
            _dbObject = _libraryModel.GetDbObject(_recordId);
            OnPropertyChanged("Caption");
            OnPropertyChanged("Rating");
            if (RecordChanged != null)
                RecordChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Items sort by their record id.
        /// </summary>
        public int CompareTo(object obj)
        {
            IBrowserItemModel other = obj as IBrowserItemModel;
            // A null or non-item argument returns 1, so this item sorts after it. For ids 3 and 7,
            // the result is negative.
            return other == null ? 1 : _recordId.CompareTo(other.RecordId);
        }

        public override bool Shutdown()
        {
            // Detaches exactly the three handlers the constructor attached.
            _libraryModel.SelectionModel.PropertyChanged -= OnSelectionModelPropertyChanged;
            _libraryModel.SelectionModel.SelectionChanged -= OnSelectionChanged;
            _libraryModel.RecordChanged -= OnLibraryRecordChanged;
            return base.Shutdown();
        }

        private bool HasStatus(DbRecordStatusFlags flag)
        {
            // The item has the status when any bit of the flag is set; a missing record counts as
            // no status.
            return Record != null && (Record.StatusFlags & flag) != 0;
        }

        private void UpdateSelectionState()
        {
            SelectionModel<uint> selection = _libraryModel.SelectionModel;
            SetState(ref _isSelected, selection.IsSelected(_recordId), "IsSelected");
            // The item is current only while the selection has a current item with this id; active
            // additionally requires IsCurrentItemActive.
            SetState(ref _isCurrent, selection.HasCurrentItem && selection.CurrentItem == _recordId, "IsCurrent");
            SetState(ref _isActive, selection.IsCurrentItemActive && selection.ActiveItem == _recordId, "IsActive");
        }

        private void SetState(ref bool field, bool value, string propertyName)
        {
            // Unchanged values raise nothing, so selection events that do not affect this item
            // stay silent.
            if (field == value)
                return;
            field = value;
            OnPropertyChanged(propertyName);
        }

        private void OnSelectionModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Both selection events lead to the same full recompute of all three flags.
            UpdateSelectionState();
        }

        private void OnSelectionChanged(object sender, EventArgs e)
        {
            UpdateSelectionState();
        }

        private void OnLibraryRecordChanged(object sender, AssetDbChangedEventArgs e)
        {
            // Reloads only when this item's id is among the changed ids; a null id list is
            // ignored.
            if (e.RecordIds != null && e.RecordIds.Contains(_recordId))
                UpdateContentFromDb();
        }
    }
}
