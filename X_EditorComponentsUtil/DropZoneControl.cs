/*
 * Implements a WPF drop target that takes one media item (audio, video or still picture) or a set
 * of effect operators from drag data that carries database records, and previews the media in
 * place. A dropped media record is opened as a read-only document through the document manager.
 * The Document and ObjectInDocument properties both lead into SetObjInDocument, which resolves the
 * clip, decides whether it is still media or has audio, and sets the scrubber range. A preview
 * player model and its inlay view exist while the control is loaded: hovering activates playback,
 * leaving captures a thumbnail and deactivates it, and the slider and Position convert between a
 * 0..1 fraction and clip time. Dropped effects become operator properties in FilterPropertyList,
 * mirrored as named FilterInfoList entries that the delete command removes by index.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Controls;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;
using System.Collections.ObjectModel;


namespace Braveren.NGStudio.EditorComponents.Util
{
    /// <summary>
    /// Holds the current media in three places that are kept in step: _dbrec for the database
    /// record, _document for the document, and _ObjectInDocument for the object viewed in it.
    /// _openedDocument tracks only a document this control opened itself, so only that one is
    /// closed again.
    /// </summary>
    public class DropZoneControl : BraverenDropzoneBase
    {
        /// <summary>
        /// Owns the drag/drop hookup for this control; its CanDrop and Dropped events are wired
        /// just below and drive DropFlags and the drop handling.
        /// </summary>
        DropManager _dropManager;
        /// <summary>
        /// Asset type IDs are looked up by name once in the constructor. If the registry is
        /// unavailable they keep their default values, and CheckMediaRecord and CheckEffectRecord
        /// compare record asset types against whatever is stored here.
        /// </summary>
        uint _audioAssetType;
        uint _videoAssetType;
        uint _pictureAssetType;
        uint _movieBundleAssetType;
        uint _discBundleAssetType;
        uint _fxCompositionType;
        uint _effectType;

        public DropZoneControl()
        {
            _dropManager = new DropManager(this);
            _dropManager.CanDrop += OnCanDrop;
            _dropManager.Dropped += OnDropped;

            // Get asset type IDs
            IAssetTypeRegistry ar = PublicInterface.Get<IAssetTypeRegistry>();
            if (ar != null)
            {
                _audioAssetType = ar.GetTypeIdByName("Audio");
                _videoAssetType = ar.GetTypeIdByName("Video");
                _pictureAssetType = ar.GetTypeIdByName("Picture");
                _movieBundleAssetType = ar.GetTypeIdByName(ProjectFileTypes.ProjectBundleAssetName);
                _discBundleAssetType = ar.GetTypeIdByName(DVDEditorAssetTypes.DVDProjectBundleAssetName);
                _fxCompositionType = ar.GetTypeIdByName(EffectCompositionModel.AssetTypeString);
                _effectType = ar.GetTypeIdByName("Filter");
            }

            // The model and views are also created in OnLoaded and OnApplyTemplate.
            // CreatePreviewModel does nothing once a model exists, so only the first of these
            // calls builds one.
            CreatePreviewModel();
            CreatePreviewViews();

            // Loaded/Unloaded bracket the lifetime of the preview model and views; mouse
            // enter/leave switch between live playback and a static thumbnail.
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
            MouseEnter += OnMouseEnter;
            MouseLeave += OnMouseLeave;

            // Both commands can always execute; DeleteEffectsCommand is also handed to every
            // filter entry built in UpdateFilterNames.
            ClearMediaCommand = new ModelCommand(ClearMediaExecute, ClearMediaCanExecute);
            DeleteEffectsCommand = new ModelCommand(DeleteEffectsExecute, DeleteEffectsCanExecute);

        }

        // Create the preview data models which are created and destroyed in line with the lifetimes of the control, as
        // opposed to when it is actually used.
        void OnLoaded(object sender, RoutedEventArgs e)
        {
            // OnUnloaded shuts down the views and the model and clears them, so a control that is
            // unloaded and loaded again must rebuild them here before visibility and the thumbnail
            // are refreshed.
            CreatePreviewModel();
            CreatePreviewViews();
            UpdateViewVisiblity();
            UpdateMuteVisiblity();
            UpdateFilterNames();

            // Runs after the views exist, because UpdateThumbnail returns early while
            // _thumbnailElement is null.
            UpdateThumbnail();
            
            if (_muteButton != null)
            {
                // Subscribed here and removed in OnUnloaded, so repeated load/unload cycles leave
                // a single Click handler.
                _muteButton.Click += OnMuteButtonClick;
            }
            
        }

        void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Views are detached and shut down before the model they render is shut down.
            ClosePreviewViews();
            ClosePreviewModel();
            if (_muteButton != null)
            {
                _muteButton.Click -= OnMuteButtonClick;
            }
            
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Template parts such as the preview, thumbnail and slider borders can only receive
            // their children after base.OnApplyTemplate, so the views are attached again here.
            CreatePreviewModel();
            CreatePreviewViews();
            UpdateViewVisiblity();
            UpdateMuteVisiblity();
            UpdateFilterNames();
            if (_slider != null)
            {
                // Slider moves are turned into a clip time in OnSliderValueChanged.
                _slider.ValueChanged += OnSliderValueChanged;
            }
        }

        /// <summary>
        /// Gets and sets the drop flags.
        /// </summary>
        public DropFlags DropFlags
        {
            // Set to the drop manager's flags while a drag hovers over the control, and reset to
            // None when the drag leaves or is dropped.
            get { return (DropFlags)GetValue(DropFlagsProperty); }
            set { SetValue(DropFlagsProperty, value); }
        }
        /// <summary>
        /// The drop flags dependency property.
        /// </summary>
        public static readonly DependencyProperty DropFlagsProperty = DependencyProperty.Register("DropFlags",
            typeof(DropFlags),
            typeof(DropZoneControl),
            new FrameworkPropertyMetadata(DropFlags.None));

        static void OnDropFeedBackStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DropZoneControl dropZoneControl = d as DropZoneControl;
            if (dropZoneControl != null && dropZoneControl._dropManager != null)
            {
                // Forwards the new feedback style to the drop manager. The null check on
                // _dropManager covers a style change that arrives before the constructor has
                // created it.
                dropZoneControl._dropManager.DropFeedBackStyle = (Style)e.NewValue;
            }
        }
        public Style DropFeedBackStyle
        {
            get { return (Style)GetValue(DropFeedBackStyleProperty); }
            set { SetValue(DropFeedBackStyleProperty, value); }
        }
        public static readonly DependencyProperty DropFeedBackStyleProperty = DependencyProperty.Register("DropFeedBackStyle",
            typeof(Style),
            typeof(DropZoneControl),
            new UIPropertyMetadata(null, OnDropFeedBackStyleChanged));

        /// <summary>
        /// Flags that choose which media kinds are accepted. They also filter audio-only and
        /// video-only effects and decide whether the mute button shows. The default accepts video,
        /// stills and audio.
        /// </summary>
        public DropZoneControlMedia DroppableMedia
        {
            get { return (DropZoneControlMedia)GetValue(DroppableMediaProperty); }
            set { SetValue(DroppableMediaProperty, value); }
        }
        public static readonly DependencyProperty DroppableMediaProperty = DependencyProperty.Register("DroppableMedia",
            typeof (DropZoneControlMedia),
            typeof (DropZoneControl),
            new PropertyMetadata(DropZoneControlMedia.Video | DropZoneControlMedia.Still | DropZoneControlMedia.Audio));


        /// <summary>
        /// Responds to the dragging leaving this control.
        /// </summary>
        protected override void OnDragLeave(DragEventArgs e)
        {
            base.OnDragLeave(e);
            // Clears the hover flags so drag feedback does not stay after the pointer leaves.
            DropFlags = DropFlags.None;
        }

        /// <summary>
        /// Responds to the potential for dropping something onto this control.
        /// </summary>
        void OnCanDrop(object sender, DropEventArgs e)
        {
            // Reflects the manager's flags first, so feedback updates even when the drag is then
            // refused.
            DropFlags = e.DropFlags;

            // Mute the arrow when there is no valid media in the drag data.
            e.DragEventArgs.Effects = DragDropEffects.None;
            // The drag data is inspected twice, once for a media record and once for effect
            // records; either one is enough to allow a copy.
            DbRecord         media = GetDroppedMediaDBRecord(e.DragEventArgs.Data);
            IList<DbRecord> fxRecs = GetDroppedEffectDBRecords(e.DragEventArgs.Data);
            bool mediaOK = media != null;
            // Effects are only accepted when media is already loaded, that is, when there is an
            // object with a valid ID to apply them to.
            bool effectsOK = (_ObjectInDocument != null && _ObjectInDocument.ObjectID != ID.InvalidId && fxRecs != null);
            if (mediaOK || effectsOK)
            {
                e.DragEventArgs.Effects = DragDropEffects.Copy;
            }
        }

        /// <summary>
        /// Responds to something being dropped onto this control.
        /// </summary>
        void OnDropped(object sender, DropEventArgs e)
        {
            // Clears hover feedback before handling the drop.
            DropFlags = DropFlags.None;

            // Media takes priority: if the first dragged item is acceptable media, any effects in
            // the same drag are ignored.
            DbRecord rec = GetDroppedMediaDBRecord(e.DragEventArgs.Data);
            if (rec != null)
            {
                // Going through the DBRecord setter opens the record as a document and loads it
                // into the preview.
                DBRecord = rec;
            }
            else
            {
                IList<DbRecord> fxRecs = GetDroppedEffectDBRecords(e.DragEventArgs.Data);
                if (fxRecs != null && fxRecs.Count > 0)
                {
                    // GetDroppedEffectDBRecords returns either null or a list with at least one
                    // item, so the Count test is an extra guard.
                    AddEffects(fxRecs);
                }
            }
        }

        /// <summary>
        /// Gets the dropped media record from the specified drag information.
        /// </summary>
        /// <param name="data">Information about the objects being dragged.</param>
        /// <returns>The media record if one is found, else null.</returns>
        DbRecord GetDroppedMediaDBRecord(IDataObject data)
        {
            // The still/audio results are needed only to call CheckMediaRecord and are discarded
            // here; the DBRecord setter computes them again.
            bool bStill=false, bAudio=false;

            // Extract the DB Object.
            if (!data.GetDataPresent(DragDropFormats.DbObjectList)) { return null; }
            object dragObj = data.GetData(DragDropFormats.DbObjectList);
            if (dragObj == null) { return null; }

            // Retrieve the dragged object's DbRecord
            IList<IDbObject> dbList = DataObjectHelper.GetData(data, DragDropFormats.DbObjectList) as IList<IDbObject>;
            if (dbList == null || dbList.Count == 0) { return null; }
            // Rejects records that are not audio, video or picture, or whose kind is excluded by
            // DroppableMedia.
            if (!CheckMediaRecord(dbList[0].Record, out bStill, out bAudio)) { return null; }

            return dbList[0].Record;
        }

        /// <summary>
        /// Gets the list of effects dropped onto this object.
        /// </summary>
        /// <param name="data">Information about the objects being dragged.</param>
        /// <returns>The effect records if any are found, else null.</returns>
        IList<DbRecord> GetDroppedEffectDBRecords(IDataObject data)
        {
            // Stays null unless at least one record passes CheckEffectRecord, so callers never
            // receive an empty list.
            IList<DbRecord> effects = null;

            // Extract the DB Object.
            if (!data.GetDataPresent(DragDropFormats.DbObjectList)) { return effects; }
            object dragObj = data.GetData(DragDropFormats.DbObjectList);
            if (dragObj == null) { return effects; }

            // Retrieve the dragged object's DbRecord
            IList<IDbObject> dbList = DataObjectHelper.GetData(data, DragDropFormats.DbObjectList) as IList<IDbObject>;
            if (dbList == null || dbList.Count == 0) { return effects; }
            // Unlike the media lookup, every dragged object is checked, and only the accepted ones
            // are collected.
            foreach (IDbObject dbo in dbList)
            {
                if (CheckEffectRecord(dbo.Record))
                {
                    if (effects == null) { effects = new List<DbRecord>(); }
                    effects.Add(dbo.Record);
                }
            }

            return effects;
        }

        /// <summary>
        /// DependencyProperty for the media DB record.
        /// </summary>
        public static readonly DependencyProperty DBRecProperty = DependencyProperty.Register("DBRec", 
            typeof(DbRecord), typeof(DropZoneControl));

        /// <summary>
        /// Backing field for DBRecord. SetObjInDocument clears it, so any path that changes the
        /// viewed object forgets the record unless the DBRecord setter restores it.
        /// </summary>
        DbRecord _dbrec;
        /// <summary>
        /// A dependency-property mirror of the current record so that bindings can see it; it is
        /// written only by the DBRecord setter.
        /// </summary>
        public DbRecord DBRec { get { return (DbRecord)GetValue(DBRecProperty); } set { SetValue(DBRecProperty, value); } }

        public DbRecord DBRecord
        {
            get { return _dbrec; }
            set
            {
                // Assigning the same record again is a no-op and raises no change notification.
                if (_dbrec == value) return;
                // Tidy up the previous state
                if (value == null)
                {
                    // Clearing: Document = null leads to SetObjInDocument(null), which deactivates
                    // the preview. The document this control opened is closed afterwards.
                    Document = null;
                    _dbrec = null;
                    DBRec = null;
                    CloseOpenedDocument();
                }
                else
                {
                    bool bStill, bAudio;
                    // A record that fails the media check is ignored silently, and no
                    // property-changed notification is raised.
                    if (!CheckMediaRecord(value, out bStill, out bAudio)) { return; }
                    // Retrieve the app's DocumentManager
                    IDocumentManager dm = PublicInterface.Get<IDocumentManager>();
                    // Without a document manager the record is not stored at all.
                    if (dm == null) { return; }
                    _dbrec = value;
                    IDocument doc = null;
                    // A file record is opened by its GUID. A sub-record is opened through its
                    // super record ID plus the sub ID path. Any other record type leaves doc null.
                    if (_dbrec is DbFileRecord)
                    {
                        doc = dm.OpenReadOnlyDocument(_dbrec.Guid);
                    }
                    else if (_dbrec is DbSubRecord)
                    {
                        DbSubRecord sr = _dbrec as DbSubRecord;
                        doc = dm.OpenReadOnlyDocument(sr.SuperRecordId, sr.SubIdPath);
                    }
                    
                    // When no document could be opened, _dbrec keeps the new value but nothing
                    // else changes.
                    if (doc != null)
                    {
                        _bStillmedia = bStill;
                        _bHasAudio = bAudio;
                        // DBRec is set before Document. The Document setter runs SetObjInDocument,
                        // which sets _dbrec to null, so _dbrec is assigned again right after.
                        DBRec = _dbrec;
                        Document = doc;
                        _dbrec = value;
                        // Closes the document opened for the previous record only now, after the
                        // new one is in place, and then records the new one as the document to
                        // close later.
                        CloseOpenedDocument();
                        _openedDocument = doc;
                    }
                }
                // Raised on both the clear path and the successful path.
                OnPropertyChanged("DBRecord");
            }
        }
        /// <summary>
        /// Decides whether a record is droppable media and reports its kind. A sub-record is judged
        /// by its super record's asset type, and anything that does not resolve to a file record is
        /// rejected.
        /// </summary>
        bool CheckMediaRecord(DbRecord rec, out bool bStill, out bool bAudio)
        {
            bStill = bAudio = false;
            DbFileRecord fr = rec as DbFileRecord;
            DbSubRecord sr = rec as DbSubRecord;
            if (sr != null) { fr = sr.SuperRecord as DbFileRecord;}
            if (fr == null) { return false;}
            if (fr.AssetType != _audioAssetType && fr.AssetType != _videoAssetType && fr.AssetType != _pictureAssetType) { return false; }

            // For example, with DroppableMedia = Video | Still, an audio file record passes the
            // type check above but is rejected here.
            if ((fr.AssetType == _audioAssetType && (DroppableMedia & DropZoneControlMedia.Audio)==0 ) ||
                (fr.AssetType == _videoAssetType && (DroppableMedia & DropZoneControlMedia.Video)==0 ) ||
                (fr.AssetType == _pictureAssetType && (DroppableMedia & DropZoneControlMedia.Still)==0 ) )
            { return false; }
            // bStill and bAudio are only set true for an accepted record; every early return
            // leaves both false.
            bStill = fr.AssetType == _pictureAssetType;
            bAudio = fr.AssetType == _audioAssetType;
            return true;
        }

        /// <summary>
        /// _document is the document currently shown; it may have been supplied from outside,
        /// unlike _openedDocument.
        /// </summary>
        IDocument _document;             
        IObjectsInDocument _ObjectInDocument;
        /// <summary>
        /// _bStillmedia hides the slider and ignores slider moves; _bHasAudio enables the mute
        /// button.
        /// </summary>
        bool _bStillmedia;
        bool _bHasAudio;
        IDocument _openedDocument;

        // Closes the document that was opened by the DBRecord setter, if any.
        void CloseOpenedDocument()
        {
            // Only a document opened by the DBRecord setter is closed; documents assigned from
            // outside through Document are never closed here.
            if (_openedDocument == null) { return; }
            IDocumentManager dm = PublicInterface.Get<IDocumentManager>();
            if (dm != null) { dm.CloseDocument(_openedDocument.DocumentId); }
            _openedDocument = null;
        }

        /// <summary>
        /// The source document of the media being previewed as this control's content. This is
        /// normally set by the DBRecord property to display a thumbnail of the media.
        /// </summary>
        public IDocument Document
        {
            get { return _document; }
            set
            {
                // The comparison is by reference, so assigning the same document again does not
                // rebuild the viewed object.
                if (_document != value)
                {
                    _document = value;
                    OnPropertyChanged("Document");
                    if (_document != null)
                    {
                        // Views the document's root object.
                        ObjectsInDocument curorid = new ObjectsInDocument(_document, _document.RootObjectId);
                        SetObjInDocument(curorid);
                    }
                    else
                    {
                        SetObjInDocument(null);
                    }
                }
            }
        }

        /// <summary>
        /// The backing store for the object being viewed as a <see cref="IObjectsInDocument"/>
        /// instance. This is normally set by the Document property.
        /// </summary>
        public IObjectsInDocument ObjectInDocument
        {
            get { return (IObjectsInDocument)GetValue(ObjectInDocumentProperty); }
            set { SetValue(ObjectInDocumentProperty, value); }
        }
        public static readonly DependencyProperty ObjectInDocumentProperty = DependencyProperty.Register("ObjectInDocument",
            typeof(IObjectsInDocument),
            typeof(DropZoneControl),
            new FrameworkPropertyMetadata(ObjectInDocumentChanged));
        static void ObjectInDocumentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DropZoneControl dropZoneControl = d as DropZoneControl;
            if (dropZoneControl == null) { return; }

            dropZoneControl.SetObjInDocument(e.NewValue as IObjectsInDocument); 
        }

        void SetObjInDocument(IObjectsInDocument iOID)
        {
            // Any change of the viewed object forgets the current record; the DBRecord setter puts
            // it back after setting Document.
            _dbrec = null;
            // No-op when both the old and new values are null.
            if (iOID == null && _ObjectInDocument == null) { return; }
            // Objects count as the same when both document ID and object ID match, even if they
            // are different instances. This also ends the re-entry caused by the SetValue call at
            // the end of this method.
            if (iOID != null && _ObjectInDocument != null &&
                iOID.Document.DocumentId == _ObjectInDocument.Document.DocumentId &&
                iOID.ObjectID == _ObjectInDocument.ObjectID)
            {
                return;
            }
            // A loaded preview is released before the object changes, so the player does not keep
            // the old clip.
            if (_previewModel != null && _previewModel.IsAssetLoaded)
            { DoDeActivatePreviewModel();}

            _ObjectInDocument = iOID;
            // _document is updated directly rather than through the Document setter, which would
            // call this method again.
            if (iOID != null && _document != iOID.Document)
            {
                _document = iOID.Document;
                OnPropertyChanged("Document");
            }

            // Determine whether the media is still media.
            IBaseClip iBC = null;
            ICategories iC = null;
            IObjectSnapshot iEWP = null;
            GetClip(ref iBC, ref iC, ref iEWP);

            // Still media is recognised by an infinite clip duration; audio by the Audio bit in
            // the source categories.
            _bStillmedia = (iBC != null && iBC.ClipDuration.IsInfinity);
            _bHasAudio   = (iC != null && (iC.Categories & SourceCategories.Audio) == SourceCategories.Audio);

            if (iBC != null)
            {
                // For timed media the scrubber range is set to the clip: with ClipIn 5 and
                // duration 10, Position becomes 5, StartPos 5 and EndPos 15. Setting Position also
                // runs PositionChanged, which updates the player and slider.
                if (!iBC.ClipDuration.IsInfinity && _previewModel != null)
                {
                    Position = iBC.ClipIn;
                    _previewModel.StartPos = Position;
                    _previewModel.EndPos = iBC.ClipDuration + iBC.ClipIn;
                    // Pure audio, with categories exactly Audio, is activated at once and not only
                    // on hover.
                    if (iC != null && iC.Categories == SourceCategories.Audio)
                    {
                        ActivatePreviewModel();
                    }
                }
            }
            UpdateViewVisiblity();
            UpdateMuteVisiblity();
            UpdateThumbnail();
            // Keeps the dependency property in step when the change came from Document; the
            // callback this raises comes back here and returns early on the ID check.
            SetValue(ObjectInDocumentProperty, iOID);
            OnPropertyChanged("ObjectInDocument");

        }
        /// <summary>
        /// Resolves the viewed object into its clip and categories, plus an optional input-list
        /// snapshot taken from the second entry of AllObjects. All three outputs are reset to null
        /// first, so callers only need null checks.
        /// </summary>
        void GetClip(ref IBaseClip iBC, ref ICategories iC, ref IObjectSnapshot iEWP)
        {
            iBC = null;
            iC = null;
            iEWP = null;
            if (_ObjectInDocument != null && _document != null && !_ObjectInDocument.ObjectID.IsInvalid())
            {
                IObjectSnapshot iOS = _document.GetObject(_ObjectInDocument.ObjectID);
                if (iOS != null)
                {
                    iBC = iOS.As<IBaseClip>();
                    iC = iOS.As<ICategories>();
                }
                // The second object path entry is used only when it exists, is valid, and its
                // snapshot is an IInputList.
                if (_ObjectInDocument.AllObjects != null && _ObjectInDocument.AllObjects.Length > 1 && !_ObjectInDocument.AllObjects[1].IsInvalid())
                {
                    iOS = _document.GetObject(_ObjectInDocument.AllObjects[1]);
                    if (iOS != null && iOS.Is<IInputList>()) { iEWP = iOS; }
                }
            }
        }

        /// <summary>
        /// Gets and sets the position of the scrubber.
        /// </summary>
        public MTime Position
        {
            get { return (MTime)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }
        /// <summary>
        /// Scrubber position used before any clip sets it.
        /// </summary>
        private static readonly MTime DefaultPosition = (MTime)0.0;

        public static readonly DependencyProperty PositionProperty = DependencyProperty.Register("Position",
            typeof(MTime),
            typeof(DropZoneControl),
            new FrameworkPropertyMetadata(DefaultPosition, PositionChanged));

        /// <summary>
        /// Pushes the new position to the player, and then maps it onto the 0..1 slider range.
        /// </summary>
        static void PositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DropZoneControl dropZoneControl = d as DropZoneControl;
            if (dropZoneControl == null) { return; }

            // Update models
            if (dropZoneControl._previewModel != null &&
                dropZoneControl._previewModel.M_Player != null &&
                dropZoneControl._previewModel.M_Player.Player != null &&
                dropZoneControl._previewModel.M_Player.Player.Position != (MTime)e.NewValue)
            {
                dropZoneControl._previewModel.M_Player.Player.Position = (MTime)e.NewValue;
            }

            // Update control
            if (dropZoneControl._slider != null)
            {
                IBaseClip iBC = null;
                ICategories iC = null;
                IObjectSnapshot iEWP = null;
                dropZoneControl.GetClip(ref iBC, ref iC, ref iEWP);

                MTime duration = MTime.Zero;
                if (iBC != null)
                {
                    duration = iBC.ClipDuration;
                }
                // Zero, unassigned or infinite durations cannot be scaled, so the slider is parked
                // at 0.
                if (duration == MTime.Zero || duration.IsUnassigned || duration.IsInfinity)
                {
                    dropZoneControl._slider.Value = 0.0;
                    return;
                }
                // Slider value = (position − ClipIn) / duration; for example, ClipIn 10, duration
                // 20 and position 15 give 0.25.
                dropZoneControl._slider.Value = (double)(((MTime)e.NewValue - iBC.ClipIn) / duration);
            }
        }


        /// <summary>
        /// The model, its view and the view's UI element are created by
        /// CreatePreviewModel/CreatePreviewViews and released by
        /// ClosePreviewViews/ClosePreviewModel. _sliderChild holds the slider border's content
        /// while the views are closed.
        /// </summary>
        IPreviewMediaPlayerModel _previewModel;
        IView _preview;
        UIElement _previewElement;
        DropZoneThumbnail _thumbnailElement;
        UIElement _sliderChild;

        void CreatePreviewModel()
        {
            if (_previewModel == null)
            {
                // Creation can yield null; every later use of _previewModel checks for null.
                _previewModel = ClassTypeImplementingInterface.CreateInstance<IPreviewMediaPlayerModel>();
                if (_previewModel != null)
                {
                    _previewModel.Initialize(new MVCInfo());
                    if (_previewModel.M_Player != null)
                    {
                        // Setup the model.
                        _previewModel.M_Player.ForceCPUDisplay = true;
                        _previewModel.M_Player.ForceDisplayQuality = RTDisplayQuality.DQ_Full;
                        _previewModel.M_Player.PlaybackQualityMode = PlaybackQuality.PQ_Preview;
                        _previewModel.M_Player.PlaybackDisplayMode = PlaybackDisplayMode.PS_Default;
                    }
                }         
            }
        }
        /// <summary>
        /// Loads the current clip into the player at the current Position. Nothing happens without
        /// a document, a model, a clip and categories.
        /// </summary>
        void ActivatePreviewModel()
        {
            if (_document != null && _previewModel != null)
            {
                IBaseClip iBC = null;
                ICategories iC = null;
                IObjectSnapshot iEWP = null;
                GetClip(ref iBC, ref iC, ref iEWP);
                if (iBC != null && iC != null)
                {
                    // The input-list route is used only when such a snapshot exists, the model
                    // supports it, and the source is not pure audio; otherwise the plain clip is
                    // set.
                    if (iEWP != null &&
                        _previewModel is IPreviewEWPInputPlayerModel &&
                        iC.Categories != SourceCategories.Audio)
                    {
                        ((_previewModel as IPreviewEWPInputPlayerModel)).SetEWPInput(iEWP, iBC, Position);
                    }
                    else
                    {
                        _previewModel.SetClip(iBC, Position);
                    }
                }
            }
        }
        /// <summary>
        /// Deactivation is skipped while the player holds a sequence. With no clip loaded, the type
        /// defaults to NGObject, so deactivation goes ahead.
        /// </summary>
        void DeActivatePreviewModel()
        {
            if (_previewModel != null)
            {
                ObjectType oType = ObjectType.NGObject;
                if (_previewModel.M_Player != null && _previewModel.M_Player.Clip != null)
                {
                    oType = _previewModel.M_Player.Clip.ObjectType;
                }
                if (oType != ObjectType.Sequence)
                {
                    DoDeActivatePreviewModel();
                }
            }
        }
        // Releases the clip and document from the player.
        void DoDeActivatePreviewModel()
        {
            // ClearOnZeroJobID is set before the player's inputs are released.
            if (_previewModel != null && _previewModel.M_Player != null)
            {
                _previewModel.M_Player.ClearOnZeroJobID = true;
                IBaseClip iBC = null;
                ICategories iC = null;
                IObjectSnapshot iEWP = null;
                GetClip(ref iBC, ref iC, ref iEWP);
                // Input-list input is cleared only when the viewed object has one, then the
                // player's document is dropped.
                if (iEWP != null && _previewModel is IPreviewEWPInputPlayerModel)
                {
                    (_previewModel as IPreviewEWPInputPlayerModel).SetEWPInput(null, null, Position);
                }
                _previewModel.SetDocument(null);
            }
        }
        void ClosePreviewModel()
        {
            if (_previewModel != null)
            {
                // Shuts down the model and forgets it, so the next CreatePreviewModel builds a new
                // one.
                _previewModel.Shutdown();
                _previewModel = null;
            }
        }
        
        /// <summary>
        /// Converts a slider fraction back into clip time; stills have no timeline, so slider moves
        /// are ignored for them.
        /// </summary>
        void OnSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_bStillmedia) { return; }
            IBaseClip iBC = null;
            ICategories iC = null;
            IObjectSnapshot iEWP = null;
            GetClip(ref iBC, ref iC, ref iEWP);
            if (iBC == null) { return ; }
            MTime duration = iBC.ClipDuration;
            // Durations that cannot be scaled reset Position to 0.
            if (duration == MTime.Zero || duration.IsUnassigned || duration.IsInfinity)
            {
                Position = (MTime)0;
                return;
            }
            // An unassigned or infinite ClipIn is treated as 0.
            MTime clipIn = iBC.ClipIn;
            if (clipIn.IsUnassigned || clipIn.IsInfinity)
            {
                clipIn = (MTime)0;
            }
            // Position = ClipIn + duration × fraction; for example, ClipIn 10, duration 20 and
            // slider 0.5 give 20.
            MTime newPos = clipIn + (duration * (MTime)e.NewValue);
            // Written only when the value changes, so the PositionChanged → slider → here round
            // trip settles.
            if (Position != newPos )
            {
                Position = newPos;
                OnPropertyChanged("Position");

            }
        }
        
        void CreatePreviewViews()
        {
            // The view is requested from the model-view manager with an "Inlay" hint and
            // initialised only once; an existing view is reused.
            if (_preview == null && _previewModel != null)
            {
                // Simply use the model to ask for a view with a hint that directs it to find a type to render it inside the preview area inlay.
                _preview = ModelViewManager.GetView(_previewModel, new MvViewHint(MvExpertLevel.None, "Inlay"));
                if (_preview != null)
                {
                    _preview.Initialize(new MVCInfo());
                }
            }

            if (_previewElement == null && _preview != null)
            {
                // Retrieve the UI element from it and place it within the border in the form.
                _previewElement = _preview.UIElement;
            }
            // Re-attaches the preview element each time, because ClosePreviewViews detaches it
            // from the border.
            if (_previewElement != null && _previewBorder != null)
            {
                _previewBorder.Child = _previewElement;
            }
            // A new 256×256 thumbnail element is created on every call, replacing any previous
            // one.
            _thumbnailElement = new DropZoneThumbnail();
            _thumbnailElement.ThumbnailWidth = 256;
            _thumbnailElement.ThumbnailHeight = 256;


            if (_thumbnailBorder != null) { _thumbnailBorder.Child = _thumbnailElement; }
            // Restores the slider content saved by ClosePreviewViews and releases the saved
            // reference.
            if (_sliderBorder != null && _sliderChild != null) { _sliderBorder.Child = _sliderChild; _sliderChild = null; }

        }

        void ClosePreviewViews()
        {
            // Borders are emptied before the view is shut down.
            if (_thumbnailBorder != null) { _thumbnailBorder.Child = null; }


            if (_previewBorder != null) { _previewBorder.Child = null; }
            // The slider's content is kept in _sliderChild so that CreatePreviewViews can put it
            // back later.
            if (_sliderBorder != null) { if (_sliderBorder.Child != null) { _sliderChild = _sliderBorder.Child; } _sliderBorder.Child = null; }

            if (_preview != null) { _preview.Shutdown(); }

            // Cleared so that CreatePreviewViews requests a new view next time.
            _previewElement = null;
            _preview = null;

            _thumbnailElement = null;
        }

        // Shows or hides the preview layer depending on whether the attached model is loaded or not.
        void UpdateViewVisiblity()
        {
            // The preview layer is visible only while the model has an asset loaded.
            Visibility Vis = Visibility.Collapsed;
            if (_previewModel != null && _previewModel.IsAssetLoaded)
            { Vis = Visibility.Visible; }
            if (_previewBorder != null)
            { _previewBorder.Visibility = Vis; }

            IBaseClip iBC = null;
            ICategories iC = null;
            IObjectSnapshot iEWP = null;
            GetClip(ref iBC, ref iC, ref iEWP);

            // The slider shows only for a timed clip; it is hidden when there is no clip or the
            // media is still.
            Vis = Visibility.Visible;
            if (iBC == null || _bStillmedia)
            { Vis = Visibility.Collapsed; }

            if (_sliderBorder != null)
            { _sliderBorder.Visibility = Vis; }

        }

        void UpdateThumbnail()
        {
            // Needs a thumbnail element, a model and a player.
            if (_thumbnailElement == null) { return; }
            if (_previewModel == null ||
                _previewModel.M_Player == null) { return; }
            bool removeEWP = false;
            // When the player has no clip, an input-list source is loaded temporarily just to
            // obtain an image source; removeEWP makes sure it is cleared afterwards.
            if (_previewModel.M_Player.Clip == null &&
                     _previewModel is IPreviewEWPInputPlayerModel)
            {
                IBaseClip iBC = null;
                ICategories iC = null;
                IObjectSnapshot iEWP = null;
                GetClip(ref iBC, ref iC, ref iEWP);
                if (iBC != null && iEWP != null)
                {
                    (_previewModel as IPreviewEWPInputPlayerModel).SetEWPInput(iEWP, iBC);
                    removeEWP = true;
                }
            }

            // Only a valid clip that can act as an image source produces a thumbnail, taken at the
            // current Position.
            IImageSource iIS = (_previewModel.M_Player.Clip != null &&
                                _previewModel.M_Player.Clip.Valid) ? 
                                _previewModel.M_Player.Clip.As<IImageSource>() : null;
            if (iIS != null)
            {
                _thumbnailElement.Position = Position;
                _thumbnailElement.SourceObject = iIS;
                _thumbnailElement.Reload();
            }
            if (removeEWP)
            {
                (_previewModel as IPreviewEWPInputPlayerModel).SetEWPInput(null, null);
            }
        }
        void OnMouseEnter(object sender, MouseEventArgs e)
        {
            // While the context menu is open, hover changes are ignored so the preview stays as it
            // is.
            if (_contextMenuOpen) { return; }
            ActivatePreviewModel();
            UpdateViewVisiblity();
            UpdateMuteVisiblity();
        }

        void OnMouseLeave(object sender, MouseEventArgs e)
        {
            if (_contextMenuOpen) { return; }
            // The thumbnail is captured from the loaded clip before the player is deactivated.
            UpdateThumbnail();
            DeActivatePreviewModel();
            UpdateViewVisiblity();
            UpdateMuteVisiblity();
        }

        void UpdateMuteVisiblity()
        {
            Visibility Vis = Visibility.Collapsed;
            // The mute button shows only when audio can be dropped, and is enabled only when the
            // current media has audio.
            if ((DroppableMedia & DropZoneControlMedia.Audio) == DropZoneControlMedia.Audio)
            { Vis = Visibility.Visible; }
            if (_muteButton != null) 
            { _muteButton.Visibility = Vis;
              _muteButton.IsEnabled = _bHasAudio;
            }
        }

        /// <summary>
        /// Toggles the Mute property on each click.
        /// </summary>
        void OnMuteButtonClick(object sender, RoutedEventArgs e) { Mute = !Mute; }

        #region Filters
        /// <summary>
        /// Operator properties of the dropped effects. Adding to or removing from the collection
        /// does not run the property callback, so AddEffects calls UpdateFilterNames itself.
        /// </summary>
        public ObservableCollection<IOperatorProperty> FilterPropertyList
        {
            get { return (ObservableCollection<IOperatorProperty>)GetValue(FilterPropertyListProperty); }
            set { SetValue(FilterPropertyListProperty, value); }
        }
        public static readonly DependencyProperty FilterPropertyListProperty = DependencyProperty.Register("FilterPropertyList",
            typeof(ObservableCollection<IOperatorProperty>),
            typeof(DropZoneControl),
            new PropertyMetadata(FilterPropertyListChanged));

        static void FilterPropertyListChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DropZoneControl dropZoneControl = d as DropZoneControl;
            if (dropZoneControl == null) { return; }

            // Replacing the whole collection rebuilds the displayed filter names.
            dropZoneControl.UpdateFilterNames();

        }

        /// <summary>
        /// Accepts either a composition file record, or an effect record of the filter asset type
        /// (directly or as a sub-record's super record). Effect records must also match
        /// DroppableMedia.
        /// </summary>
        bool CheckEffectRecord(DbRecord rec)
        {
             DbFileRecord fr = rec as DbFileRecord;
             if (fr != null) { return fr.AssetType == _fxCompositionType ; } 
             DbFxRecord fxr = rec as DbFxRecord;
             DbSubRecord sr = rec as DbSubRecord;
             // A sub-record is judged by its super record, as in CheckMediaRecord.
             if (sr != null) { fxr = sr.SuperRecord as DbFxRecord; }
             if (fxr == null || fxr.AssetType != _effectType) { return false ; } 
             // Check the type of media.
             IEffectManager em = PublicInterface.Get<IEffectManager>();
             // Without an effect manager the record is accepted without the media check.
             if (em != null)
             {
                 Braveren.TaltaNia.IOperatorTypeDescription ptd = em.GetOperatorTypeDescription(
                     new OperatorId(fxr.EngineGuid, fxr.EffectGuid, fxr.UIGuid));
                 if (ptd == null) { return false; }
                 // Only effects that support exactly Audio or exactly Video are filtered. For
                 // example, an audio-only effect is rejected when DroppableMedia lacks Audio;
                 // effects with mixed categories pass.
                 if ((ptd.SupportedSourceCategories == SourceCategories.Audio && (DroppableMedia & DropZoneControlMedia.Audio) == 0) ||
                      ptd.SupportedSourceCategories == SourceCategories.Video && (DroppableMedia & DropZoneControlMedia.Video) == 0)
                 { return false; }

             }
             return true;
        }

        void AddEffects(IList<DbRecord> newEffects)
        {
            if (newEffects == null || newEffects.Count == 0) { return; }
            // The collection is created on first use.
            if (FilterPropertyList == null) { FilterPropertyList = new ObservableCollection<IOperatorProperty>(); }
            foreach (DbRecord rec in newEffects)
            {
                int ele = 0;
                DbFxRecord fr = rec as DbFxRecord;
                DbSubRecord sr = rec as DbSubRecord;
                DbFileRecord file = rec as DbFileRecord;
                // For a sub-record, the first entry of its sub ID path selects which element of
                // the operator's properties is fetched; plain effect records use element 0.
                if (sr != null) { fr = sr.SuperRecord as DbFxRecord; ele = sr.SubIdPath[0]; }
                if (fr != null)
                {
                    // Handle a Filter
                    var filterManager = PublicInterface.Get<IOperatorManager>();
                    if (filterManager != null)
                    {
                        IOperatorProperty prop = filterManager.GetOperatorProperties(
                            new OperatorId(fr.EngineGuid, fr.EffectGuid, fr.UIGuid),
                            ele);
                        if (prop != null)
                        {
                            FilterPropertyList.Add(prop);
                        }
                    }
                }
                else if (file != null)
                {
                    // could be an old Composition document
                    var dm = PublicInterface.Get<IDocumentManager>();
                    if (dm != null)
                    {
                        // A composition file is opened read-only only long enough to read its
                        // effects, and is closed below once they have been collected.
                        IDocument doc = dm.OpenReadOnlyDocument(file.Guid);
                        if (doc != null)
                        {
                            IObjectSnapshot IOS = doc.GetObject(doc.RootObjectId);
                            if (IOS != null)
                            {
                                IEffectCollection ec = IOS.As<IEffectCollection>();
                                if (ec != null)
                                {
                                    List<IOperatorProperty> iopl = new List<IOperatorProperty>();
                                    foreach (IEffect eff in ec)
                                    {
                                        IAccessProperty iaap = eff.As<IAccessProperty>();
                                        if (iaap != null)
                                        {
                                            // Each effect contributes its Video property if it has
                                            // one, otherwise its Audio property.
                                            IOperatorProperty iop = iaap.GetProperty(SourceCategories.Video);
                                            if (iop == null)
                                            {
                                                iop = iaap.GetProperty(SourceCategories.Audio);
                                            }
                                            if (iop != null)
                                            {
                                                iopl.Add(iop);
                                            }
                                        }
                                    }
                                    if (iopl.Count > 0)
                                    {
                                        // IsScrubbing stays true while all but the last property
                                        // are added, and is set false just before the last Add, so
                                        // that Add happens with scrubbing off.
                                        IsScrubbing = true;
                                        for (int i = 0; i < iopl.Count; i++)
                                        {
                                            // Scrubbing is switched off before adding the last one
                                            if (i == (iopl.Count - 1)) { IsScrubbing = false; }
                                            FilterPropertyList.Add(iopl[i]);
                                        }
                                    }
                                }
                            }
                            dm.CloseDocument(doc.DocumentId);
                        }
                    }
                }
            }
            // Collection changes do not trigger FilterPropertyListChanged, so the names are
            // rebuilt here.
            UpdateFilterNames();
        }

        void UpdateFilterNames()
        {
            // Stays null when nothing is listed, so FilterInfoList becomes null rather than empty.
            List<BraverenDropzoneBaseFilterInfo> filterList = null;
            IEffectManager effManager = PublicInterface.Get<IEffectManager>();
            if (effManager != null && FilterPropertyList != null)
            {
                // Index counts only properties that have a type description, and each entry gets
                // DeleteEffectsCommand to remove it.
                int ii = 0;
                foreach (IOperatorProperty prop in FilterPropertyList)
                {
                    if (prop != null)
                    {
                        Braveren.TaltaNia.IOperatorTypeDescription ioptd = effManager.GetOperatorTypeDescription(prop.ID);
                        if (ioptd != null)
                        {
                            if (filterList == null) { filterList = new List<BraverenDropzoneBaseFilterInfo>(); }
                            BraverenDropzoneBaseFilterInfo aa = new BraverenDropzoneBaseFilterInfo();
                            aa.Name = ioptd.name;
                            aa.DeleteCommand = DeleteEffectsCommand;
                            aa.Index = ii;
                            filterList.Add(aa);
                            ii++;
                        }
                    }
                }
            }
            FilterInfoList = filterList;
        }

        /// <summary>
        /// Accepts an int or a numeric string; anything else does nothing. An index of -1 clears
        /// every effect. For example, "2" removes the third entry from both lists, and an index
        /// past the end is ignored.
        /// </summary>
        void DeleteEffectsExecute(object parameter)
        {
            int index;
            if (parameter is int) { index = (int)parameter; }
            else if (parameter is string && Int32.TryParse(parameter as string, out index)){}
            else { return; }
            if (FilterPropertyList != null)
            {
            // FilterPropertyList is edited in place, so the property callback does not run and
            // FilterInfoList is edited separately below.
            if (index == -1) { FilterPropertyList.Clear(); }
            else if (index < FilterPropertyList.Count) { FilterPropertyList.RemoveAt(index); }
            }
            if (FilterInfoList != null)
            {
            // Clearing sets the list to null, matching what UpdateFilterNames produces for no
            // filters.
            if (index == -1) { FilterInfoList = null;}
            else if (index >= 0 && index < FilterInfoList.Count)
            { FilterInfoList.RemoveAt(index); 
            }
            }
        }
        bool DeleteEffectsCanExecute(object parameter) { return true; }
        #endregion

        /// <summary>
        /// Set while the control's context menu is open; OnMouseEnter and OnMouseLeave check it
        /// before changing the preview.
        /// </summary>
        bool _contextMenuOpen;
        /// <summary>
        /// Indicates that the context menu is being shown. This is to resolve a UI hole that
        /// occurs when the context menu is in use and the pointer leaves the DZC. This prevents
        /// the view from being hidden while the pointer is outside the control with the context
        /// menu being open.
        /// </summary>
        protected override void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            base.OnContextMenuOpening(e);
            _contextMenuOpen = true;
        }
        protected override void OnContextMenuClosing(ContextMenuEventArgs e)
        {
            base.OnContextMenuClosing(e);
            _contextMenuOpen = false;
        }

        #region Commands

        /// <summary>
        /// Clearing the document runs SetObjInDocument(null), which deactivates the preview and
        /// forgets the record. The document this control opened is then closed, and the player's
        /// clip is dropped.
        /// </summary>
        void ClearMediaExecute(object parameter)
        {
            Document = null;
            CloseOpenedDocument();
            if (_previewModel != null && _previewModel.M_Player != null)
            {
                _previewModel.M_Player.SetClip(null);
            }
        }
        bool ClearMediaCanExecute(object parameter) { return true; }
        #endregion
    }
}
