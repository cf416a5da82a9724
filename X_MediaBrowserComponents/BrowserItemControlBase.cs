using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    /// <summary>
    /// Base of the library's item controls (thumbnail, text row). Its DataContext is the record
    /// id the library list shows; the library model is the DataContext of the BrowserListBox that
    /// holds the item. From both it builds ItemModel and keeps it current: the record, selection,
    /// current and active state, and the library's display settings reach the derived control
    /// through the virtual On... methods.
    /// </summary>
    public class BrowserItemControlBase : UserControl
    {
        /// <summary>
        /// Raised (bubbling) before an item is played, so that a host can change the play mode.
        /// </summary>
        public static readonly RoutedEvent ItemPlayStartingEvent =
            EventManager.RegisterRoutedEvent("ItemPlayStarting", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BrowserItemControlBase));

        private IBrowserItemModel _itemModel;
        private IMediaLibraryModel _libraryModel;

        public BrowserItemControlBase()
        {
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            DataContextChanged += (s, e) => InitFromItemModel();
            // The item's menu fills itself with its record's actions (FillActionMenu) as it opens.
            ContextMenu = new LibraryItemContextMenu();
            DragManager dragManager = new DragManager(this);
            dragManager.CanDrag += OnCanDrag;
            dragManager.BeginDrag += OnBeginDrag;
        }

        public IBrowserItemModel ItemModel
        {
            get { return _itemModel; }
        }

        public IMediaLibraryModel LibraryModel
        {
            get { return _libraryModel; }
        }

        public virtual void PreviewItem(bool inPlacePlay, bool fullScreen)
        {
        }

        public void PreviewItem(bool inPlacePlay)
        {
            PreviewItem(inPlacePlay, false);
        }

        /// <summary>
        /// Fills the item's context menu with the actions registered for its record.
        /// </summary>
        public virtual void FillActionMenu(ContextMenu contextMenu)
        {
            if (_itemModel == null)
                return;
            new ActionMenuBuilder(contextMenu, _libraryModel, _itemModel.RecordId);
        }

        /// <summary>
        /// The mode the item plays in: in place when asked and playable, else in the player window
        /// (previewable items as a preview); a handler of ItemPlayStarting may change it.
        /// </summary>
        protected BrowserItemPlayMode GetPlayModeForItem(IBrowserItemModel itemModel, bool inPlacePlay)
        {
            if (itemModel == null)
                return BrowserItemPlayMode.None;

            BrowserItemPlayRoutedEventArgs args = new BrowserItemPlayRoutedEventArgs(ItemPlayStartingEvent);
            args.DbObject = itemModel.LibraryModel.GetDbObject(itemModel.RecordId);
            if (itemModel.IsPlayable)
                args.Mode = inPlacePlay ? BrowserItemPlayMode.InPlacePlay : BrowserItemPlayMode.WindowPlay;
            else if (itemModel.IsPreviewable)
                args.Mode = BrowserItemPlayMode.WindowPreview;
            else
                args.Mode = BrowserItemPlayMode.None;
            RaiseEvent(args);
            return args.Mode;
        }

        protected void OpenPlayerWindowWithItem(IBrowserItemModel itemModel, BrowserItemPlayMode playMode, bool fullScreen)
        {
            if (itemModel == null || playMode == BrowserItemPlayMode.None)
                return;
            itemModel.LibraryModel.SingleSelect(itemModel.RecordId);
            InfoPlayerWindow.EnsureVisible(itemModel.LibraryModel, InfoPlayerMode.Player, Window.GetWindow(this));
        }

        /// <summary>
        /// Reloads the item's content from the asset DB, and the control from the item.
        /// </summary>
        protected void InvalidateContent()
        {
            if (_itemModel == null)
                return;
            _itemModel.UpdateContentFromDb();
            UpdateUiFromItemModel(true);
        }

        protected virtual void OnLoaded(object sender, RoutedEventArgs e)
        {
            InitFromItemModel();
        }

        protected virtual void OnUnloaded(object sender, RoutedEventArgs e)
        {
            AttachLibraryModel(null);
            AttachItemModel(null);
        }

        protected virtual void InitFromItemModelOverride() { }
        protected virtual void UpdateUiFromItemModel(bool forceReload) { }
        protected virtual void StopPreview() { }
        protected virtual void ChangeCaption() { }
        protected virtual void OnLibraryModelChanged() { }
        protected virtual void OnItemSelectionStateChanged() { }
        protected virtual void OnItemCurrentStateChanged(bool currentItemChanged, bool activeItemChanged) { }

        protected virtual void OnItemModelRecordChanged(object sender, EventArgs e)
        {
            UpdateUiFromItemModel(true);
        }

        protected virtual void OnLibraryModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        protected virtual void OnLibraryModelColumnsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        protected virtual DragFeedbackControl CreateCustomFeedbackControl(ref Point? offset)
        {
            return null;
        }

        /// <summary>
        /// A press on the item may start a drag while the list that shows it supports drag and drop.
        /// </summary>
        private void OnCanDrag(object sender, CanDragEventArgs e)
        {
            BrowserListBox listBox = VisualTree.FindAssignableParent<BrowserListBox>(this);
            e.CanDrag = _itemModel != null && listBox != null && listBox.SupportDragAndDrop;
        }

        /// <summary>
        /// The drag carries the library's selected items, or the pressed item alone when it was not
        /// selected, as a DbObjectList (what the timeline, storyline, drop zones, disc menu list,
        /// smart boxes and tag lists take), and tells the editors which item started it. A part of
        /// the item that holds the mouse (scrubber, button, caption) keeps the press to itself.
        /// </summary>
        private void OnBeginDrag(object sender, DraggingEventArgs e)
        {
            if (Mouse.Captured != null)
            {
                e.Canceled = true;
                return;
            }
            if (!_itemModel.IsSelected)
                _libraryModel.SingleSelect(_itemModel.RecordId);
            IList<IDbObject> dbObjects = _libraryModel.SelectedDbObjects;
            e.DataObject = new DataObject(DragDropFormats.DbObjectList, dbObjects);
            e.AllowedEffects = DragDropEffects.All;
            Point? offset = e.StartPoint;
            e.DragFeedback = CreateCustomFeedbackControl(ref offset) ?? new DragFeedbackControl(new List<UIElement> { this }, dbObjects.Count);
            e.DragFeedbackOffset = offset;
            ((MediaLibraryModel)_libraryModel).OnDragStarted(_itemModel.RecordId);
        }

        private void InitFromItemModel()
        {
            BrowserListBox listBox = VisualTree.FindAssignableParent<BrowserListBox>(this);
            IMediaLibraryModel libraryModel = listBox == null ? null : listBox.DataContext as IMediaLibraryModel;
            if (!(DataContext is uint) || libraryModel == null)
                return;

            uint recordId = (uint)DataContext;
            if (_itemModel != null && _itemModel.RecordId == recordId && _libraryModel == libraryModel)
                return;

            AttachLibraryModel(libraryModel);
            AttachItemModel(new BrowserItemModel(libraryModel, recordId));
            OnLibraryModelChanged();
            InitFromItemModelOverride();
            UpdateUiFromItemModel(true);
        }

        private void AttachLibraryModel(IMediaLibraryModel libraryModel)
        {
            if (_libraryModel != null)
            {
                _libraryModel.PropertyChanged -= OnLibraryModelPropertyChangedCore;
                if (_libraryModel.Columns != null)
                    _libraryModel.Columns.CollectionChanged -= OnLibraryModelColumnsChanged;
            }
            _libraryModel = libraryModel;
            if (_libraryModel != null)
            {
                _libraryModel.PropertyChanged += OnLibraryModelPropertyChangedCore;
                if (_libraryModel.Columns != null)
                    _libraryModel.Columns.CollectionChanged += OnLibraryModelColumnsChanged;
            }
        }

        private void AttachItemModel(IBrowserItemModel itemModel)
        {
            if (_itemModel != null)
            {
                _itemModel.RecordChanged -= OnItemModelRecordChanged;
                _itemModel.PropertyChanged -= OnItemModelPropertyChanged;
                _itemModel.Shutdown();
            }
            _itemModel = itemModel;
            if (_itemModel != null)
            {
                _itemModel.RecordChanged += OnItemModelRecordChanged;
                _itemModel.PropertyChanged += OnItemModelPropertyChanged;
            }
        }

        private void OnLibraryModelPropertyChangedCore(object sender, PropertyChangedEventArgs e)
        {
            OnLibraryModelPropertyChanged(sender, e);
        }

        private void OnItemModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
                OnItemSelectionStateChanged();
            else if (e.PropertyName == "IsCurrent")
                OnItemCurrentStateChanged(true, false);
            else if (e.PropertyName == "IsActive")
                OnItemCurrentStateChanged(false, true);
        }
    }
}
