/*
 * Keeps the selection state for an info and player panel that follows either a media library or a
 * context navigation source, chosen by the constructor. UpdateSelection reads the source's
 * selection and turns it into CurrentItemIndex, which is an index into the library's
 * AssetRecordView or 0 for navigation. It also hands the assets to an asset inspector model and
 * recomputes the editable, scene, playable and previewable flags. Library selection changes and
 * AssetRecordView changes re-run UpdateSelection. ExecuteJump moves the index and writes the new
 * item back into the library's selection. The inspector's property bag is pruned of empty and
 * repeated entries whenever it changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Braveren.TaltaNia.AssetDb;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.Util
{
    internal class InfoPlayerModel : Model
    {
        private InfoPlayerMode _mode;
        private double _initPreviewMaxSize;
        private double _previewScaling;
        /// <summary>
        /// Null means no current item; otherwise it is a position in LibraryModel.AssetRecordView.
        /// </summary>
        int? _currentItemIndex;
        private IAssetInspectorModel _inspectorModel;
        private IMediaLibraryModel _libraryModel;
        private bool _isCurrentItemEditable;
        private bool _isCurrentItemScene;
        private bool _isCurrentItemPlayable;
        private bool _isCurrentItemPreviewable;

        /// <summary>
        /// Besides the event wiring, attaching a library gives the inspector its command sequence,
        /// and setting null detaches everything; Shutdown relies on that.
        /// </summary>
        public IMediaLibraryModel LibraryModel
        {
            get { return _libraryModel; }
            set
            {
                // The old library's handlers are removed before the new library is attached, so
                // replacing it leaves no duplicate subscriptions.
                if (_libraryModel != null)
                {
                    _libraryModel.BrowserSelectionChanged -= OnBrowserSelectionChanged;
                    _libraryModel.PropertyChanged -= OnLibraryModelPropertyChanged;
                    _inspectorModel.CommandSequence = null;
                }
                _libraryModel = value;
                if (_libraryModel != null)
                {
                    _libraryModel.BrowserSelectionChanged += OnBrowserSelectionChanged;
                    _libraryModel.PropertyChanged += OnLibraryModelPropertyChanged;
                    _inspectorModel.CommandSequence = _libraryModel.CommandSequence;
                }
            }
        }

        /// <summary>
        /// The sign picks the direction, and 2 or -2 jump to the last or first item; other values
        /// step by one, with 0 treated as backward. Example with 10 items at index 3: Jump 2 gives
        /// 9, Jump -2 gives 0, Jump 5 gives 4. It always returns true and raises
        /// IsCurrentItemPlayable even when no move happened.
        /// </summary>
        public bool ExecuteJump(int Jump) 
        {
            if (Jump > 0)
            {
                if(CanExecMoveToNextItem(null)) MoveToNextItemExec(Jump);
            }
            else
            {
                if(CanExecMoveToPrevItem(null)) MoveToPrevItemExec(Jump);
            }
            OnPropertyChanged("IsCurrentItemPlayable");
            return true;
        }
         
        public IContextNavigationModel NavigationModel { get; set; }

        /// <summary>
        /// Shared setup for both public constructors: creates the inspector at Media detail and
        /// watches its property bag.
        /// </summary>
        private InfoPlayerModel(InfoPlayerMode mode)
        {
            _mode = mode;
            _inspectorModel = Braveren.AppFramework.ClassTypeImplementingInterface.CreateInstance<IAssetInspectorModel>();
            _inspectorModel.Detail = AssetInspectorLevelOfDetail.Media;
            _inspectorModel.PropertyChanged += new PropertyChangedEventHandler(_inspectorModel_PropertyChanged);
        }

        /// <summary>
        /// Walks backwards so removals do not shift entries not yet visited. A name-visible entry
        /// whose same instance occurs more than once is removed. For [A, B, A], the later A goes
        /// and the earlier one stays.
        /// </summary>
        void _inspectorModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PropertyBag")
            {
                // remove empty properties
                for (int i = _inspectorModel.PropertyBag.ValuePropertyList.Count - 1; i >= 0; i--)
                {
                    if (String.IsNullOrEmpty(_inspectorModel.PropertyBag.ValuePropertyList[i].ValueToText()))
                        _inspectorModel.PropertyBag.ValuePropertyList.RemoveAt(i);
                    else if (_inspectorModel.PropertyBag.ValuePropertyList.Where(valueProperty => (object)valueProperty == (object)_inspectorModel.PropertyBag.ValuePropertyList[i]).LongCount() > 1 && _inspectorModel.PropertyBag.ValuePropertyList[i].NameVisible)
                        _inspectorModel.PropertyBag.ValuePropertyList.RemoveAt(i);

                }
            }
        }
        
        /// <summary>
        /// LibraryModel stays null here, so every selection and item lookup takes the navigation
        /// path.
        /// </summary>
        public InfoPlayerModel(IContextNavigationModel navModel, InfoPlayerMode mode) : this(mode)        
        {
            NavigationModel = navModel;
            UpdateSelection();
        }
        
        public InfoPlayerModel(IMediaLibraryModel libModel, InfoPlayerMode mode) : this(mode)            
        {
            LibraryModel = libModel;
            UpdateSelection();
        }

        /// <summary>
        /// A library takes precedence over navigation; with neither source, only the item flags are
        /// recomputed.
        /// </summary>
        public void UpdateSelection()
        {
            if (LibraryModel != null)
            {
                IList<IDbObject> selectedObjects = LibraryModel.SelectedDbObjects;
                SetSelectedAssets(selectedObjects.Cast<object>().ToList());
            }
            else if (NavigationModel != null)
            {
                var selectedObjects = new List<object>();
                if (NavigationModel.CurrentActiveObject != null)
                    selectedObjects.Add(NavigationModel.CurrentActiveObject);
                SetSelectedAssets(selectedObjects);
            }
            UpdateItemState();
        }

        private string _currentClipName = "";
        public string CurrentClipName
        {
            get
            {
                return _currentClipName;
            }
            set
            {
                if (_currentClipName != value)
                {
                    _currentClipName = value;
                    OnPropertyChanged("CurrentClipName");
                }
            }
        }

        /// <summary>
        /// Only the first asset decides the index, but the inspector receives the whole list, even
        /// when the index ends up null.
        /// </summary>
        public void SetSelectedAssets(IList<object> assets)
        {
            if (assets == null || assets.Count == 0)
            {
                CurrentItemIndex = null;
            }
            else if (LibraryModel != null)
            {
                SetCurrentLibraryItemIndex(assets[0]);
            }
            else
            {
                CurrentItemIndex = 0;
            }
            _inspectorModel.Assets = assets;
        }

        /// <summary>
        /// A non-IDbObject leaves the index unchanged, while a record missing from AssetRecordView
        /// clears it to null.
        /// </summary>
        public void SetCurrentLibraryItemIndex(object item)
        {
            IDbObject dbItem = item as IDbObject;
            if (dbItem == null) return;
            int index = LibraryModel.AssetRecordView.IndexOf(dbItem.Record.Id);
            if (index >= 0)
            {
                CurrentItemIndex = index;
                return;
            }
            CurrentItemIndex = null;
        }

        /// <summary>
        /// Selects the record at the current index in the library; the index is used without a
        /// bounds check, so it must be valid for AssetRecordView.
        /// </summary>
        void SelectCurrentLibraryItem()
        {
            if (CurrentItemIndex != null)
            {
                LibraryModel.SingleSelect(LibraryModel.AssetRecordView[CurrentItemIndex.Value]);
            }
        }

        void OnBrowserSelectionChanged(object sender, BrowserSelectionChangedEventArgs e)
        {
            UpdateSelection();
        }

        void OnLibraryModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "AssetRecordView")
            {
                UpdateSelection();
            }
        }

        /// <summary>
        /// With no library or no db item, the defaults are not editable, scene, playable and
        /// previewable. The "compact:sendTo" verb is passed to IsItemEditable unless the desktop's
        /// current editor is a rich library model, in which case null is passed.
        /// </summary>
        void UpdateItemState()
        {

            IDesktop desktop = (IDesktop)PublicInterface.Get(typeof(IDesktop));
            string commandVerb = "compact:sendTo";
            if (desktop.CurrentEditor is IRichLibraryModel)
            {
                commandVerb = null;
            }

            // set if current item is Editable
            IDbObject dbItem = CurrentItem as IDbObject;
            Boolean currentItemEditable = false;
            if (LibraryModel != null && dbItem != null)
            {
                currentItemEditable = LibraryModel.IsItemEditable(dbItem, commandVerb);
            }
            IsCurrentItemEditable = currentItemEditable;


            // set if current item is a Scene
            Boolean currentItemScene = true;
            if (LibraryModel != null && dbItem != null)
            {
                DbSubRecord dbSub = dbItem.Record as DbSubRecord;
                // A scene needs both a sub-record and the HasSceneInformation flag.
                currentItemScene = (dbSub != null) && ((dbItem.Record.StatusFlags & DbRecordStatusFlags.HasSceneInformation) == DbRecordStatusFlags.HasSceneInformation);
            }
            IsCurrentItemScene = currentItemScene;


            // set if current item is Playable
            Boolean currentItemLocked = false;
            if (dbItem != null)
            {
                // The lock here is the Offline flag, which is separate from IsCurrentItemLocked,
                // which tests ContentLocked.
                currentItemLocked = (dbItem.Record.StatusFlags & DbRecordStatusFlags.Offline) == DbRecordStatusFlags.Offline;
            }
            bool currentItemPlayable = true;
            if (LibraryModel != null && dbItem != null)
            {
                currentItemPlayable = LibraryModel.IsItemPlayable(dbItem);
            }
            IsCurrentItemPlayable = currentItemPlayable && !currentItemLocked;

            // set if current item is Previewable
            Boolean currentItemPreviewable = true;
            if (LibraryModel != null && dbItem != null)
            {
                currentItemPreviewable = LibraryModel.IsItemPreviewable(dbItem);
            }

            // Playable items count as previewable. Example: the library says not previewable but
            // playable, and the record is online, so the result is true; an offline record is
            // never previewable.
            IsCurrentItemPreviewable = (currentItemPreviewable || currentItemPlayable) && !currentItemLocked;
        }

        /// <summary>
        /// In library mode an index outside AssetRecordView yields null rather than throwing.
        /// </summary>
        public object CurrentItem
        {
            get
            {
                if (LibraryModel != null)
                {
                    if (CurrentItemIndex != null && CurrentItemIndex >= 0 && CurrentItemIndex < LibraryModel.AssetRecordView.Count)
                        return LibraryModel.GetDbObject(LibraryModel.AssetRecordView[(int)CurrentItemIndex]);
                }
                else if (NavigationModel != null)
                {
                    return NavigationModel.CurrentActiveObject;
                }
                return null;
            }
        }

        /// <summary>
        /// For a jump of 2, index holds the number of items after the current one, landing on the
        /// last. With 10 items at index 3 that is 6, giving 9. A null index stays null through the
        /// lifted addition.
        /// </summary>
        void MoveToNextItemExec(object param)
        {
            if (LibraryModel == null)
                return;
            int index = 0;
            if (CurrentItemIndex != null)
                index = Math.Max(0, LibraryModel.AssetRecordView.Count - (int)CurrentItemIndex - 1);
            if (param != null && param is int && (int)param == 2)
                CurrentItemIndex = CurrentItemIndex + index;
            else
                CurrentItemIndex = CurrentItemIndex + 1;
            SelectCurrentLibraryItem();
        }

        /// <summary>
        /// True only when an item exists after the current one.
        /// </summary>
        bool CanExecMoveToNextItem(object param)
        {
            if (LibraryModel == null)
                return false;
            if (CurrentItemIndex != null)
                return LibraryModel.AssetRecordView.Count > CurrentItemIndex + 1;
            return false;
        }

        /// <summary>
        /// For -2 the current index is subtracted, landing on 0; otherwise it steps back one.
        /// </summary>
        void MoveToPrevItemExec(object param)
        {
            if (LibraryModel == null)
                return;
            int index = 0;
            if (CurrentItemIndex != null)
                index = (int)CurrentItemIndex;
            if (param != null && param is int && (int)param == -2)
                CurrentItemIndex = CurrentItemIndex - index;
            else                
                CurrentItemIndex = CurrentItemIndex-1;
            SelectCurrentLibraryItem();
        }

        /// <summary>
        /// True only when the current index is past the first item.
        /// </summary>
        bool CanExecMoveToPrevItem(object param)
        {
            if (LibraryModel == null)
                return false;
            if (CurrentItemIndex != null)
                return CurrentItemIndex > 0;
            return false;
        }

        /// <summary>
        /// Mode and InitPreviewMaxSize raise no change notification, unlike PreviewScaling, which
        /// notifies only on a real change.
        /// </summary>
        public InfoPlayerMode Mode
        {
            get
            {
                return _mode;
            }
            set
            {
                _mode = value;   
            }
        }

        public double InitPreviewMaxSize
        {
            get
            {
                return _initPreviewMaxSize;
            }
            set
            {
                _initPreviewMaxSize = value;               
            }
        }

        public double PreviewScaling
        {
            get
            {
                return _previewScaling;
            }
            set
            {
                if (_previewScaling != value)
                {
                    _previewScaling = value;
                    OnPropertyChanged("PreviewScaling");
                }
            }
        }

        /// <summary>
        /// Notifies only when the value actually changes, including transitions to or from null.
        /// </summary>
        public int? CurrentItemIndex
        {
            get
            {
                return _currentItemIndex;
            }
            set
            {
                var oldValue = _currentItemIndex;
                var newValue = value;
                if (oldValue != newValue)
                {
                    _currentItemIndex = value;
                    OnPropertyChanged("CurrentItemIndex");
                }
            }
        }

        public IAssetInspectorModel InspectorModel
        {
            get
            {
                return _inspectorModel;
            }
        }

        public bool IsCurrentItemPlayable
        {
            get
            {
                return _isCurrentItemPlayable;
            }
            private set
            {
                if (_isCurrentItemPlayable != value)
                {
                    _isCurrentItemPlayable = value;
                    OnPropertyChanged("IsCurrentItemPlayable");
                }
            }
        }

        public bool IsCurrentItemPreviewable
        {
            get
            {
                return _isCurrentItemPreviewable;
            }
            // Unlike the other flags, this raises a notification on every assignment, even when
            // the value is unchanged.
            private set
            {
                _isCurrentItemPreviewable = value;
                OnPropertyChanged("IsCurrentItemPreviewable");
            }
        }

        /// <summary>
        /// Computed on each read from the ContentLocked flag and never raised as a change
        /// notification.
        /// </summary>
        public bool IsCurrentItemLocked
        {
            get
            {
                var dbItem = CurrentItem as IDbObject;
                return dbItem != null && (dbItem.Record.StatusFlags & DbRecordStatusFlags.ContentLocked) == DbRecordStatusFlags.ContentLocked;
            }
        }
        
        public bool IsCurrentItemEditable
        {
            get
            {
                return _isCurrentItemEditable;
            }
            private set
            {
                if (_isCurrentItemEditable != value)
                {
                    _isCurrentItemEditable = value;
                    OnPropertyChanged("IsCurrentItemEditable");
                }
            }
        }

        public bool IsCurrentItemScene
        {
            get
            {
                return _isCurrentItemScene;
            }
            private set
            {
                if (_isCurrentItemScene != value)
                {
                    _isCurrentItemScene = value;
                    OnPropertyChanged("IsCurrentItemScene");
                }
            }
        }

        /// <summary>
        /// Detaching the library first unhooks its events and clears the inspector's command
        /// sequence before the base shutdown.
        /// </summary>
        public override bool Shutdown()
        {
            LibraryModel = null;
            return base.Shutdown();
        }
    }
}
