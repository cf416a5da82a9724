/*
 * Builds the movie editor's top-level model. The constructor creates and wires the nested
 * timeline, storyline, navigator, browser, preview, trim, voice-over and bottom-bar models, each
 * gated by debug switches and feature flags, and then routes events between them. The objData
 * setter picks how a document is taken in: by document id, as an embedded sequence, from a
 * database movie project or file path, or as a new empty movie. SetDocumentAndSequence then
 * replaces the player, the document and the sequence in that order. Dirty state is measured
 * against a baseline document version, and used media is refreshed on a pool thread under
 * _documentCS with a tick-count stamp. Navigation state is kept both in settings and as XML
 * metadata on the sequence, and Shutdown removes the handlers the constructor attached.
 */
namespace MovieEditorNS
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.Threading;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Threading;
    using System.Windows.Forms;
    using Application = System.Windows.Application;
    using ICommand = System.Windows.Input.ICommand;
    using MovieEditorComponents = Braveren.NGStudio.EditorComponents.MovieEditorComponents;

    using Braveren.AppFramework;
    using Braveren.AppFramework.WPF;
    using Braveren.NGStudio.Api;
    using Braveren.NGStudio.Api.Desktop;
    using Braveren.NGStudio.EditorComponents.MovieEditorComponents;
    using Braveren.NGStudio.EditorComponents.Util;
    using Braveren.NGStudio.ElromexTools;
    using Braveren.TaltaNia;
    using Braveren.TaltaNia.AssetDb;
    using Braveren.TaltaNia.Commands.Documents;
    using Braveren.TaltaNia.Commands.Sequence;
    using Braveren.TaltaNia.AssetWatcherService;

    /// <summary>
    /// Besides the editor model base, the class serves as the nested-object editor host and as a
    /// feature service; IFeatureService.IsFeatureEnabled at the end of the class forwards to the
    /// inherited IsFeatureEnabled indexer.
    /// </summary>
    public class MovieEditorModel : EditorModel, IMovieEditorModel, INestedObjectEditorHost, IFeatureService
    {
        /// <summary>
        /// Nested models are created in a fixed order. The timeline comes first so the storyline
        /// can use it as its EditingHandler and the connector can take both, and the navigator
        /// reads _timelineModel when it is built. Settings-driven state (navigation mode and smart
        /// button mode) is applied only after all nested models exist, because those setters push
        /// values into the timeline and storyline.
        /// </summary>
        public MovieEditorModel()
        {
            _documentCS = new object();
            _activeViewers = new List<MovieEditorComponents.PlayerBarViewModes>();


            _snapshotDetailsList = new List<SnapshotDetails>();
            // NaN is the marker for no stored navigation height, both here and in
            // CreateMetaDataBag, which leaves a NaN height out of the metadata.
            _navigationHeight = double.NaN;
            _smartButtonMode = SmartButtonModes.SmartEditing;
            // Together with the modification time, Guid.Empty here means no clip is loaded, so the
            // first SetSourceViewer call with a selection always passes its reload test.
            _sourceViewerClipGuid = Guid.Empty;
            // UInt32.MaxValue is the "no version" marker for both fields. For
            // _initialDocumentVersion it makes Dirty fall back to the document's Modified flag;
            // for _trimReferenceDocVersion it means no version is protected for trim.
            _initialDocumentVersion = UInt32.MaxValue;
            _trimReferenceDocVersion = UInt32.MaxValue;

            // The nested-model construction runs inside a GBMess scope labelled with
            // DebugUser.Perf.Misc.OpenEditor; the scope ends when the using block is disposed.
            using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "MovieEditorModel.ctor"))
            {
                IDesktop desktop = PublicInterface.Get<IDesktop>();
                if (desktop != null)
                {
                    // Both desktop subscriptions are removed near the end of Shutdown, and only
                    // after base.Shutdown succeeds.
                    desktop.PropertyChanged += OnDesktopPropertyChanged;
                    desktop.FeatureActivated +=OnDesktopFeatureActivated;
                }

                // Save, Save As, Export, Close and Create Disc use CaxExecuteShowMainMenu, so they
                // can only run while this editor is active. The IsActive setter raises
                // CanExecuteChanged for Save, Save As, Export and Close when the editor becomes
                // active.
                _saveCommand = new ModelCommand(ExecuteSave, CaxExecuteShowMainMenu);
                _saveAsCommand = new ModelCommand(ExecuteSaveAs, CaxExecuteShowMainMenu);
                _exportCommand = new ModelCommand(ExecuteExport, CaxExecuteShowMainMenu);
                _closeCommand = new ModelCommand(ExecuteClose, CaxExecuteShowMainMenu);
                _toggleTrimCommand = new ModelCommand(ToggleTrimCommandExecute);
                _createDiscFromMovieCommand = new ModelCommand(ExecuteCreateDiscFromMovieCommand, CaxExecuteShowMainMenu);
                // Insert-to-timeline is re-evaluated whenever the source preview reports
                // IsAssetLoaded or M_Player, in OnSourcePreviewPropertyChanged.
                _insertToTimelineCommand = new ModelCommand(ExecuteInsertToTimeline, CanExecuteInsertToTimeline);
                _ViewerModeToggleCommand = new ModelCommand(ExecuteViewerModeToggle);
                _sendToTimelineCommand = new ModelCommand(ExecuteSendToTimeline);
                _createSnapshotCommand = new ModelCommand(ExecuteCreateSnapshotCommand);
                _toggleDualModeCommand = new ModelCommand(ExecuteToggleDualModeCommand);
                this.StoreMetadataCommand = new ModelCommand(StoreMetadataExec);

                if (MEDebug.TimelineOn)
                {
                    // The timeline model is registered under "TimelineModel" and every handler
                    // added here is removed again in Shutdown. ClipInserted, InsertMenu and
                    // TransitionInserted are subscribed only on the timeline, not on the
                    // storyline.
                    _timelineModel = CreateTimelineModel();
                    this.AddNestedModel(_timelineModel as Model);
                    TAUManager.RegisterObject("TimelineModel", _timelineModel);
                    // At this point SmartButtonMode still returns the constructor default of
                    // SmartEditing, so the timeline starts in that mode until settings are read at
                    // the end of the constructor.
                    _timelineModel.SmartEditingMode = SmartButtonMode;
                    _timelineModel.PropertyChanged += OnTimelineModelPropertyChanged;
                    _timelineModel.SelectionChanged += OnTimelineModelSelectionChanged;
                    _timelineModel.ClipInserted += OnTimelineClipInserted;
                    _timelineModel.GetMarkInMarkOut += OnGetMarkInMarkOut;
                    _timelineModel.NestedEditorOpened += OnNestedEditorOpened;
                    _timelineModel.NestedEditorClosed += OnNestedEditorClosed;
                    _timelineModel.NavigateToDbGuid += OnNavigateToDbItem;
                    _timelineModel.NavigateShowDbGuidInfo += OnNavigateShowDbGuidInfo;
                    _timelineModel.InsertMenu += OnInsertMenuToTimeline;
                    _timelineModel.TransitionEdit += OnTransitionEdit;
                    _timelineModel.GetRecentTransitionCollection += OnGetRecentTransitionCollection;
                    _timelineModel.TransitionInserted += OnTransitionInserted;

                    ((IEditActions) _timelineModel).PostDoEditAction += OnTimelinePostDoEditAction;
                }

                // The navigator needs both the debug switch and Feature0000000112.
                // CreateNavigatorModel reads _timelineModel, so the timeline block above must run
                // first.
                if (MEDebug.NavigatorOn && this.IsFeatureEnabled[PixieFeatureenum.Feature0000000112.ToString()])
                {
                    _navigatorModel = CreateNavigatorModel();
                    this.AddNestedModel(_navigatorModel as Model);
                }

                if (MEDebug.StorylineOn)
                {
                    // The storyline gets the same selection, mark, nested-editor, navigation and
                    // transition handlers as the timeline, so either view can drive the shared
                    // browser, source preview and nested editors.
                    _storylineModel = ClassTypeImplementingInterface.CreateInstance<IStorylineModel>();
                    _storylineModel.SmartEditingMode = SmartButtonMode;
                    _storylineModel.PropertyChanged += OnStorylineModelPropertyChanged;
                    _storylineModel.SelectionChanged += OnStorylineModelSelectionChanged;
                    _storylineModel.GetMarkInMarkOut += OnGetMarkInMarkOut;
                    _storylineModel.NestedEditorOpened += OnNestedEditorOpened;
                    _storylineModel.NestedEditorClosed += OnNestedEditorClosed;
                    _storylineModel.NavigateToDbGuid += OnNavigateToDbItem;
                    _storylineModel.NavigateShowDbGuidInfo += OnNavigateShowDbGuidInfo;
                    _storylineModel.TransitionEdit += OnTransitionEdit;
                    _storylineModel.GetRecentTransitionCollection += OnGetRecentTransitionCollection;
                    ((IEditActions) _storylineModel).PostDoEditAction += OnStorylinePostDoEditAction;

                    // When a timeline exists, storyline edits are handed to it as EditingHandler,
                    // so both views act on the same sequence through one editing path.
                    if (_timelineModel != null)
                    {
                        _storylineModel.EditingHandler = _timelineModel;
                    }

                    this.AddNestedModel(_storylineModel as Model);
                    TAUManager.RegisterObject("StorylineModel", _storylineModel);
                }

                if (_timelineModel != null && _storylineModel != null)
                {
                    // The connector is created only when both views exist, and it takes the two
                    // models in timeline-then-storyline order.
                    _storylineConnectorModel = new MovieEditorComponents.StorylineConnectorModel(_timelineModel, _storylineModel);
                    this.AddNestedModel(_storylineConnectorModel);
                }

                // The voice-over model is created whatever the debug switches say, and it is
                // registered under "VoiceOverModel" for unregistration in Shutdown.
                _voiceOverModel = ClassTypeImplementingInterface.CreateInstance<IVoiceOverModel>();
                this.AddNestedModel(_voiceOverModel as Model);
                TAUManager.RegisterObject("VoiceOverModel", _voiceOverModel);


                if (MEDebug.BrowserOn)
                {
                    using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "Browser"))
                    {
                        _browserModel = ClassTypeImplementingInterface.CreateInstance<IRichLibraryModel>();
                        if (_browserModel != null)
                        {
                            this.AddNestedModel(_browserModel);

                            // OpenEditorOnExecute is switched off so that executing a browser item
                            // reaches OnBrowserItemExecute here instead of opening an editor by
                            // itself. Shutdown sets it back to true.
                            _browserModel.IsFullsized = false;
                            _browserModel.OpenEditorOnExecute = false;
                            _browserModel.LibraryModel.BrowserItemExecute += OnBrowserItemExecute;
                            _browserModel.LibraryModel.RecordChanged += OnBrowserItemChanged;
                            _browserModel.LibraryModel.LibraryItemUnlocked += OnRefreshItems;
                            _browserModel.LibraryModel.DragStarted += OnBrowserDragStarted;

                            TAUManager.RegisterObject("TimelineBrowserModel", _browserModel);

                            _browserModel.LibraryModel.SelectionChangeEnded += OnBrowserSelectionChangeEnded;

                            // The selection model is looked up by type inside the browser's model
                            // tree. Without it, none of the item actions below are registered, and
                            // CurrentBrowserObject stays null.
                            _browserSelectionModel = _browserModel.FindModel(typeof(SelectionModel<uint>), true) as SelectionModel<uint>;
                            if (_browserSelectionModel != null)
                            {
                                _browserSelectionModel.SingleItemReselected += OnSingleItemReselected;

                                // Under Feature0000000102 a separator is registered at order 199
                                // and the Send to Timeline actions at 200, so the separator comes
                                // just before them. Shutdown removes the separator by its order
                                // value and the actions by handler.
                                if (this.IsFeatureEnabled[PixieFeatureenum.Feature0000000102.ToString()])
                                {
                                    string sendToTimelineStr = (string)Application.Current.FindResource("SendToTimeline_String");

                                    _browserModel.LibraryModel.RegisterSeparatorAction(_browserModel.LibraryModel.AllMediaAssetTypes, 199.0);
                                    _browserModel.LibraryModel.RegisterItemAction(
                                        _browserModel.LibraryModel.AllMediaAssetTypes,
                                        null,
                                        sendToTimelineStr,
                                        OnBrowserItemAction,
                                        200.0
                                    );

                                    // Transitions get their own handler with the same label;
                                    // OnBrowserTransitionItemAction wraps the single transition in
                                    // a drag/drop data object instead of inserting the library
                                    // selection.
                                    _browserModel.LibraryModel.RegisterItemAction(
                                        new AssetTypeSet(new uint[] { AssetDbHelper.GetTypeId("Transition") }),
                                        null,
                                        sendToTimelineStr,
                                        OnBrowserTransitionItemAction,
                                        200.0
                                    );
                                }

                                // A dynamic action is evaluated per object by OnFindMediaAction,
                                // which offers the Find in Timeline entry only for media the
                                // library reports as used.
                                ItemAction action = _browserModel.LibraryModel.RegisterDynamicItemAction(_browserModel.LibraryModel.AllMediaAssetTypes, "find media", "Find in Timeline", OnFindMediaAction, 13);
                                action.IsAvailableInScenesView = true;
                            }
                        }
                    }
                }

                if (MEDebug.PlayerOn)
                {
                    using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "Player"))
                    {
                        // Two preview models are built. The timeline preview is registered as
                        // "MovieEditorPlayer" and has mark in/out and jump-to-start turned off;
                        // the source preview keeps mark in/out unless Feature0000000103 is off.
                        _timelinePreviewModel = new GenericPreviewModel();
                        this.AddNestedModel(_timelinePreviewModel);
                        TAUManager.RegisterObject("MovieEditorPlayer", _timelinePreviewModel);
                        _timelinePreviewModel.EnableDoubleClick = true;
                        _timelinePreviewModel.IsJumpToStartAllowed = false;
                        _timelinePreviewModel.EnableMarkInOut = false;

                        _sourcePreviewModel = new GenericPreviewModel();
                        this.AddNestedModel(_sourcePreviewModel);
                        _sourcePreviewModel.EnableDoubleClick = true;
                        if (!this.IsFeatureEnabled[PixieFeatureenum.Feature0000000103.ToString()])
                        {
                            _sourcePreviewModel.EnableMarkInOut = false;
                        }

                        if (this.IsFeatureEnabled[PixieFeatureenum.Feature0000000104.ToString()])
                        {
                            _sourcePreviewModel.SettingsSection = "MediaEditor";
                        }

                        _sourcePreviewModel.PropertyChanged += OnSourcePreviewPropertyChanged;
                        // Transport jumps in the source viewer are routed to ExecuteSourceJump,
                        // which moves the browser selection rather than the playhead.
                        _sourcePreviewModel.OnExecuteJump = ExecuteSourceJump;


                        if (this.IsFeatureEnabled[PixieFeatureenum.Feature0000000111.ToString()])
                        {
                            // The trim editor exists only with Feature0000000111.
                            // SwitchActiveTimelinePreviewModel uses it as the active timeline
                            // preview only while trim mode and dual mode are both on.
                            _trimEditorModel = ClassTypeImplementingInterface.CreateInstance<ITrimEditorModel>();
                            this.AddNestedModel(_trimEditorModel);
                        }
                    }
                }


                using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "BottomBar"))
                {
                    // The bottom bar shows only Ok and Cancel: Cancel runs CancelAndClose and Ok
                    // runs SaveAndClose(false).
                    _editorBBModel = ClassTypeImplementingInterface.CreateInstance<IEditorBottomBarModel>();
                    _editorBBModel.Elements =
                        EditorBottomBarElements.Ok
                        | EditorBottomBarElements.Cancel;
                    _editorBBModel.CancelCommand = new StateModelCommand(CancelCommandExecute, null, false);
                    _editorBBModel.OkCommand = new StateModelCommand(OkCommandExecute, null, false);
                    
                    this.AddNestedModel(_editorBBModel);
                }
            }

            IMissingMediaModel missingMediaModel = PublicInterface.Get<IMissingMediaModel>();
            if (missingMediaModel != null)
            {
                // Relinking missing media goes through OnRefreshItems, which recompiles the
                // runtime, refreshes all players and refreshes the affected items in both views.
                missingMediaModel.RelinkMissingMedia += OnRefreshItems;
            }

            // This runs after the nested models exist, because the NavigationMode setter pushes
            // IsStorylineActive into the timeline and storyline.
            LoadNavigationSettings();

            ISettings settings = PublicInterface.Get<ISettings>();
            // The stored mode is applied through the setter, which ignores it when
            // Feature0000000099 is off and ignores Undefined. A stored SmartEditing equals the
            // constructor default, so it raises no change.
            SmartButtonMode = (SmartButtonModes)(settings != null
                ? settings.ReadSettingInt(GetSettingsPath(), "SmartButtonMode", (int)SmartButtonModes.SmartEditing) 
                : (int)SmartButtonModes.SmartEditing);

            // The surround panel takes TimelineModel as it is now, which is null when the timeline
            // debug switch is off.
            _surroundPanelModel = new SurroundPanelModel(TimelineModel);
            this.AddNestedModel(_surroundPanelModel);
        }

        /// <summary>
        /// This section name is used for SmartButtonMode, NavigationMode and NavigationHeight in
        /// settings. A subclass can override it to keep its own settings apart from this editor's.
        /// </summary>
        protected virtual string GetSettingsPath()
        {
            return @"MovieEditorModel";
        }

        /// <summary>
        /// The new folder is stored as the movie documents folder and saved at once. Nothing
        /// happens when the folder settings service is missing.
        /// </summary>
        public override void SaveDefaultOpenFolder(string newFolder)
        {
            IFolderSettingsInspectorControlPanelModel folderPanel = PublicInterface.Get<IFolderSettingsInspectorControlPanelModel>();
            if (folderPanel != null)
            {
                folderPanel.MovieDocumentsFolder = newFolder;
                folderPanel.SaveChanges();
            }
        }

        private Dispatcher _uiDispatcher = null;
        /// <summary>
        /// OnDocumentChanged drops document changes while this is null, and the background
        /// used-media read can only post its result back through it.
        /// </summary>
        public Dispatcher UIDispatcher
        {
            get { return _uiDispatcher; }
            set { _uiDispatcher = value; }
        }

        private IDocument _document;
        /// <summary>
        /// The last used-media result. It is written by RefreshUsedMedia and by the async callback,
        /// and read by SetSourceViewer and by the missing-media check in SetDocumentAndSequence.
        /// </summary>
        private IMediaContainer _usedMediaContainer;

        private ISequence _sequence;

        private IRichLibraryModel _browserModel;
        private SelectionModel<uint> _browserSelectionModel;
        private IGenericPreviewModel _sourcePreviewModel;
        /// <summary>
        /// Either _timelinePreviewModel or the trim editor, as chosen by
        /// SwitchActiveTimelinePreviewModel; only this one has the transport and property handlers
        /// attached.
        /// </summary>
        private IGenericPreviewModel _activeTimelinePreviewModel;
        private IGenericPreviewModel _timelinePreviewModel;
        private ITrimEditorModel _trimEditorModel;
        private ITimelineModel _timelineModel;
        private INavigatorModel _navigatorModel;
        private IStorylineModel _storylineModel;
        private IStorylineConnectorModel _storylineConnectorModel;
        private IVoiceOverModel _voiceOverModel;
        private ISurroundPanelModel _surroundPanelModel;
        private IEditorBottomBarModel _editorBBModel;
        private MovieEditorComponents.PlayerBarViewModes _viewerMode;
        private bool _suspendClosed;
        private bool _keepLatestImportCollection;
        private string _navigationMode;
        /// <summary>
        /// Set only by the embedded-sequence path of objData; while true the editor works on a
        /// sequence inside another document.
        /// </summary>
        private bool _isEmbaddedMode;
        /// <summary>
        /// The tick count of the last used-media result applied; older async results are discarded
        /// against it.
        /// </summary>
        private int _usedMediaTimestamp;
        /// <summary>
        /// When set, GetSequence opens this object instead of the document's root object. It is
        /// cleared on each objData assignment and whenever the sequence becomes null.
        /// </summary>
        private ID _customSequenceId;
        /// <summary>
        /// Set by an "OnSeek" notification from the source preview and cleared on the next
        /// "IsPlaying" change, so a stop caused by a seek does not trigger the end-of-clip reset.
        /// </summary>
        private bool _IsSeek;
        private bool _isDualMode;
        private GBMess _gbm;
        private bool _isTrimMode;

        public IRichLibraryModel BrowserModel { get { return _browserModel; } }
        public IGenericPreviewModel SourcePreviewModel { get { return _sourcePreviewModel; } }

        /// <summary>
        /// The order matters: the sequence is loaded at the current scrubber time first, then
        /// InitPlayer removes the playback bounds and repositions, and only then are name, trim,
        /// dual, dirty and audio-scrub flags copied onto the player.
        /// </summary>
        private void InitActiveTimelinePreviewModel()
        {
            ActiveTimelinePreviewModel.PlaybackQualityMode = PlaybackQuality.PQ_Preview;
            OpenPlayerWithDocument(ActiveTimelinePreviewModel, Document);
            InitPlayer(ActiveTimelinePreviewModel);
            ActiveTimelinePreviewModel.Name = Name;
            ActiveTimelinePreviewModel.IsTrimMode = IsTrimMode;
            ActiveTimelinePreviewModel.IsDualMode = IsDualMode;
            ActiveTimelinePreviewModel.IsClipDirty = Dirty;
            if (TimelineModel != null)
            {
                ActiveTimelinePreviewModel.IsAudioScrubbing = TimelineModel.IsAudioScrubbing;
            }
        }

        private void AttachActiveTimelinePreviewModel()
        {
            // Handlers are attached only after initialization, so property changes raised while
            // the player is set up do not reach OnActiveTimelinePreviewPropertyChanged.
            InitActiveTimelinePreviewModel();

            ActiveTimelinePreviewModel.GetStartEnd += OnTransportGetStartEnd;
            ActiveTimelinePreviewModel.OnExecuteJump = OnExecuteJump;

            ActiveTimelinePreviewModel.PropertyChanged += OnActiveTimelinePreviewPropertyChanged;
            if (TimelineModel != null && ActiveTimelinePreviewModel != null)
            {
                // The timeline holds a reference to the player of whichever preview is active, and
                // the "Player" notification keeps it current afterwards.
                TimelineModel.TimelinePlayer = ActiveTimelinePreviewModel.Player;
            }
        }

        /// <summary>
        /// This undoes each subscription made in AttachActiveTimelinePreviewModel and then unloads
        /// the preview, so a detached preview no longer drives the scrubber.
        /// </summary>
        private void DetachActiveTimelinePreviewModel()
        {
            ActiveTimelinePreviewModel.GetStartEnd -= OnTransportGetStartEnd;
            ActiveTimelinePreviewModel.OnExecuteJump = null;
            ActiveTimelinePreviewModel.PropertyChanged -= OnActiveTimelinePreviewPropertyChanged;
            ActiveTimelinePreviewModel.Unload();
        }

        public IGenericPreviewModel ActiveTimelinePreviewModel
        {
            get { return _activeTimelinePreviewModel; }
            // Assigning the current instance does nothing. Otherwise the old preview is detached
            // and unloaded before the new one is stored and attached, and null is allowed as a way
            // to close the player.
            private set
            {
                if (_activeTimelinePreviewModel != value)
                {
                    if (_activeTimelinePreviewModel != null)
                    {
                        DetachActiveTimelinePreviewModel();
                    }

                    _activeTimelinePreviewModel = value;

                    if (_activeTimelinePreviewModel != null)
                    {
                        AttachActiveTimelinePreviewModel();
                    }

                    OnPropertyChanged("ActiveTimelinePreviewModel");
                }
            }
        }

        public IGenericPreviewModel TimelinePreviewModel { get { return _timelinePreviewModel; } }
        public ITrimEditorModel TrimEditorModel { get { return _trimEditorModel; } }
        public ITimelineModel TimelineModel { get { return _timelineModel; } }
        public INavigatorModel NavigatorModel { get { return _navigatorModel; } }
        public IStorylineModel StorylineModel { get { return _storylineModel; } }
        public IStorylineConnectorModel StorylineConnectorModel { get { return _storylineConnectorModel; } }
        public IVoiceOverModel VoiceOverModel { get { return _voiceOverModel; } }
        public ISurroundPanelModel SurroundPanelModel { get { return _surroundPanelModel; } }
        public IEditorBottomBarModel EditorBottomBarModel { get { return _editorBBModel; } }

        /// <summary>
        /// The stored mode is one of the strings "None", "Navigator" or "Storyline" read from
        /// settings or metadata. Every accepted change is written into the sequence metadata by
        /// StoreMetadata, unless metadata is being restored.
        /// </summary>
        public string NavigationMode
        {
            get => _navigationMode;
            set {
                if (_navigationMode != value) {
                    _navigationMode = NavigationModeCoerceValue(value);

                    OnPropertyChanged("NavigationMode");
                    OnPropertyChanged("IsStorylineActive");
                    if (StorylineModel != null) {
                        // The storyline is told whether it is active, and on activation it takes
                        // the timeline's scrubber time so both views start at the same position.
                        StorylineModel.IsActive = IsStorylineActive;

                        if (IsStorylineActive) {
                            OnStorylineActivated();
                        }
                    }
                    TimelineModel.IsStorylineActive = IsStorylineActive;

                    StoreMetadata();
                }
            }
        }

        /// <summary>
        /// True only when a storyline model exists and the mode is exactly "Storyline"; several
        /// handlers use it to decide whether to mirror timeline changes into the storyline.
        /// </summary>
        public bool IsStorylineActive { get { return StorylineModel != null && NavigationMode == "Storyline"; } }
        private void OnStorylineActivated()
        {
            if (TimelineModel != null)
            {
                StorylineModel.ScrubberTime = TimelineModel.ScrubberTime;
            }
        }

        /// <summary>
        /// Set to true by the embedded-sequence branch of objData; this class never sets it back to
        /// false.
        /// </summary>
        public bool IsEmbaddedMode
        {
            get => _isEmbaddedMode;
            set
            {
                if (_isEmbaddedMode != value)
                {
                    _isEmbaddedMode = value;
                    OnPropertyChanged("IsEmbaddedMode");
                }
            }
        }

        /// <summary>
        /// The height is saved to settings by SaveNavigationSettings and into the sequence metadata
        /// by CreateMetaDataBag, which skips NaN.
        /// </summary>
        public double NavigationHeight
        {
            get => _navigationHeight;
            set
            {
                // NaN is allowed and means no stored height. Infinite values are rejected.
                if (_navigationHeight != value && !Double.IsInfinity(value))
                {
                    _navigationHeight = value;
                    OnPropertyChanged("NavigationHeight");
                }
            }
        }

        protected virtual string NavigationModeCoerceValue(string newMode)
        {
            // Navigator is replaced by Storyline when the navigator feature is off and a storyline
            // exists.
            if (newMode == "Navigator"
                && !this.IsFeatureEnabled[PixieFeatureenum.Feature0000000112.ToString()]
                && StorylineModel != null)
            {
                return "Storyline";
            }

            return newMode;
        }

        public SmartButtonModes SmartButtonMode
        {
            get => _smartButtonMode;
            set
            {
                // While the feature is disabled, every assignment is ignored, so the mode stays
                // Normal.
                if (!this.IsFeatureEnabled[PixieFeatureenum.Feature0000000099.ToString()])
                {
                    return;
                }

                // A real change is pushed into both views' SmartEditingMode before listeners are
                // told, so they see consistent modes.
                if (value != SmartButtonModes.Undefined && _smartButtonMode != value)
                {
                    _smartButtonMode = value;
                    if (TimelineModel != null)
                    {
                        TimelineModel.SmartEditingMode = _smartButtonMode;
                    }
                    if (StorylineModel != null)
                    {
                        StorylineModel.SmartEditingMode = _smartButtonMode;
                    }

                    OnPropertyChanged("SmartButtonMode");
                }
            }
        }

        public virtual string Description
        {
            get { return "Movie Editor Model"; }
        }

        //
        // IModel members
        //
        public override void Initialize(MVCInfo info)
        {
            using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "Initialize MovieEditor model tree"))
                base.Initialize(info);
        }

        /// <summary>
        /// Null when there is no timeline or the timeline has no sequence; CreateSnapshot stops and
        /// returns false in that case.
        /// </summary>
        public ID SequenceId
        {
            get
            {
                if( this.TimelineModel != null && this.TimelineModel.Sequence != null )
                {
                    return this.TimelineModel.Sequence.ObjectId;
                }
                return null;
            }
        }

        /// <summary>
        /// Closes through the document manager by id; does nothing when that service is missing.
        /// </summary>
        protected void CloseDocument(UInt32 documentId)
        {
            IDocumentManager documentManager = PublicInterface.Get<IDocumentManager>();
            if (documentManager != null)
            {
                documentManager.CloseDocument(documentId);
            }
        }

        /// <summary>
        /// Returns true only when the file opened as a document whose sequence could be found.
        /// Every other outcome, except a missing document manager, shows the loading error, and
        /// callers then fall back to CreateEmptyMovie.
        /// </summary>
        protected bool OpenDocFile( string fileName )
        {
            IDocumentManager documentManager = PublicInterface.Get<IDocumentManager>();
            if( documentManager != null )
            {
                // The current document is released before opening, so a failed open leaves the
                // editor empty and an empty movie can then be created.
                SetDocumentAndSequence(null, null);

                // Recovery mode defaults to true when no editor model manager is available;
                // otherwise it follows the manager.
                bool recoveryMode = true;
                IEditorModelManager emm = PublicInterface.Get<IEditorModelManager>();
                if (emm != null)
                {
                    recoveryMode = emm.IsRecoveryMode;
                }

                uint documentId = documentManager.OpenDocument(fileName, recoveryMode);
                IDocument document = documentManager.GetDocument(documentId);
                if (document != null)
                {
                    ISequence sequence = GetSequence(document);

                    if (sequence != null)
                    {
                        // FilePath is set before SetDocumentAndSequence because SetName, called
                        // inside it, builds the editor name from FilePath. GetFilenamefromDisk
                        // puts the file name in the case it has on disk.
                        FilePath = GetFilenamefromDisk(document.FileName);
                        SetDocumentAndSequence(document, sequence);
                        if (_timelineModel != null)
                        {
                            // After a load, the timeline recomputes the sequence end, and the
                            // navigator zooms out to show the whole movie.
                            _timelineModel.GetCurrentSequenceEnd();
                        }
                        if (_navigatorModel != null)
                        {
                            _navigatorModel.ZoomEntireMovie(true);
                        }
                        return true;
                    }
                    
                    // A document without a usable sequence is closed again before the error is
                    // shown.
                    CleanupRenderFiles();
                    CloseDocument(document.DocumentId);
                }

                // The same error box is shown whether the document could not be opened or had no
                // usable sequence.
                String message = StringTranslator.GetString("MNS.Documentloadingfailed");
                String title = StringTranslator.GetString("MNS.Documentloading1") + " " + fileName + "\n\n" + StringTranslator.GetString("MNS.Documentloading2");
                BraverenMessageBox.Show(Application.Current.MainWindow, title, message, MessageBoxButton.OK);

            }

            return false;
        }

        /// <summary>
        /// Four input shapes are accepted: a document id (UInt32), an ObjectsInDocument holding a
        /// sequence, a list of database objects (plain or wrapped), and a file path string.
        /// Anything else creates an empty movie.
        /// </summary>
        public override object objData
		{
			set
			{
				using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "MovieEditor.objData.set"))
				{
					base.objData = value;

					// Each new objData clears any custom sequence id left over from a previous
					// embedded use.
					DefineCustomSequenceId(null);

					if (value is UInt32)
					{
						UInt32? documentId = value as UInt32?;
						if (documentId != null)
						{
							IDocumentManager documentManager = PublicInterface.Get<IDocumentManager>();
							IDocument document = documentManager.GetDocument(documentId.Value);

							// These early returns leave the whole setter, so the dirty and
							// read-only notifications at its end are skipped and the editor keeps
							// its previous document.
							if (document == null)
								return;

							ISequence sequence = GetSequence(document);
							if (sequence == null)
								return;

							string filePath = document.FileName;

							// Generate a filename for the new document
							if (string.IsNullOrEmpty(filePath))
							{
								filePath = GetAutoNamedFilePath();
							}

							string filename = GetFilenamefromDisk(filePath);

							// A document passed in by id is saved at once under a concrete name,
							// for example an auto-named temp path. If that save fails, the editor
							// keeps its current state.
							bool saveOk = documentManager.SaveDocument(documentId.Value, filename, false, true, true);
							if (!saveOk)
							{
								return;
							}

							// Assigning null goes through the Document setter, which for a
							// top-level editor cleans up render files and closes the current
							// document before the new one is adopted.
							if (Document != null)
							{
								Document = null;
							}

							FilePath = filename;
							SetDocumentAndSequence(document, sequence);
							// A freshly saved document gets baseline version 0, so only later
							// changes count as dirty.
							_initialDocumentVersion = 0;
						}
					}
					else if (objData is ObjectsInDocument)
					{
						var objects = objData as ObjectsInDocument;
						// Only the first object is used, and it has to be a sequence. In that case
						// the editor runs embedded, with DoNotSave set and no file path.
						IObjectSnapshot objectSnapshot = objects.Document.GetObject(objects.AllObjects[0]);
						var sequence = objectSnapshot.As<ISequence>();
						if (sequence != null)
						{
							DefineCustomSequenceId(sequence.ObjectId);

							// This path sets Document and Sequence directly instead of calling
							// SetDocumentAndSequence, so the embedded document is kept out of the
							// recent list and the project import.
							ClosePlayer();
							Document = objects.Document;

							// CurrentObject, Sequence, FilePath and DoNotSave are all set before
							// SetName, which picks the sub-movie name because DoNotSave is true.
							CurrentObject = Document as Object;

							Sequence = sequence;

							FilePath = "";
							DoNotSave = true;

							IsEmbaddedMode = true;

							SetName();
							SetDocumentToPlayer();
							// An embedded sequence uses the current document version as its
							// baseline, so only edits made in this editor make it dirty.
							_initialDocumentVersion = objects.Document.DocumentVersion;

						}
					}
					else
					{
						// dbObjects stays null for any other kind of value, which sends control to
						// the string and fallback branches below.
						IList<IDbObject> dbObjects = null;

						if (value is IList<IDbObject>)
						{
							dbObjects = value as IList<IDbObject>;
						}
						else if (value is IList<object>)
						{
							var listObjects = value as IList<object>;
							// A list wrapper is accepted only when it has more than one entry and
							// the first is a DbObject list.
							if (listObjects.Count > 1 && listObjects[0] is IList<IDbObject>)
							{
								dbObjects = listObjects[0] as IList<IDbObject>;
							}
						}

						if (dbObjects != null && dbObjects.Count > 0)
						{
							foreach (var dbo in dbObjects)
							{
								var dbDoc = dbo.Record as DbFileRecord;
								// The first movie project in the list is opened and the rest are
								// ignored. If it fails to open, an empty movie is created instead.
								if (dbDoc != null && dbDoc.AssetType == AssetDbHelper.GetTypeId("MovieProject"))
								{
									if (!OpenDocFile(dbDoc.FullPath))
									{
										base.objData = null;
										CreateEmptyMovie();
									}
									return;
								}
							}

							// A non-empty list with no movie project is media to insert. With no
							// document yet, an empty movie is created and the media are not
							// inserted; with a document, they are inserted at the scrubber on the
							// main track.
							if (Document == null)
							{
								CreateEmptyMovie();
							}
							else
							{
								InsertMediaToTimeline(dbObjects);
							}
						}
						else if (value is string && File.Exists(value as string))
						{
							if (!OpenDocFile(value as string))
							{
								base.objData = null;
								CreateEmptyMovie();
							}
							return;
						}
						else
						{
							// This fallback covers null, empty lists and unrecognised values, and
							// always ends with a new empty movie.
							CreateEmptyMovie();
						}

					}

					// Initial calculation of the dirty state should be done before object data is cleared by setting it to a null value
					NotifyDirtyStateChanged();
					// Listeners re-read IsReadOnly because the document, and so its read-only
					// flag, may have changed.
					OnPropertyChanged("IsReadOnly");
				}
			}
		}

        /// <summary>
        /// The new movie has no audio type, a single channel routing and a 44100 Hz sample rate, a
        /// video format from the preset selected in project settings, and an auto-named path in the
        /// temp documents folder.
        /// </summary>
        private void CreateEmptyMovie()
        {
            IDocumentManager documentManager = PublicInterface.Get<IDocumentManager>();
            if (documentManager != null)
            {
                AudioFormat audioFormat = new AudioFormat();
                audioFormat.AudioType = AudioType.None;
                audioFormat.Channels = Routings.Channel0;
                audioFormat.SamplesPerSecond = 44100;

                IPixieHandler pixieHandler = PublicInterface.Get<IPixieHandler>();
                // Four tracks by default. Three when neither of the two features is enabled.
                uint numberOfTracks = 4;
                if(!pixieHandler.IsFeatureEnabled(PixieFeatureenum.Feature0000000086)
                    && !pixieHandler.IsFeatureEnabled(PixieFeatureenum.Feature0000000088))
                {
                    numberOfTracks = 3;
                }

                IProjectSettingsInspectorControlPanelModel projectSettingsInspectorControlPanelModel = PublicInterface.Get<IProjectSettingsInspectorControlPanelModel>();
                int selectedPresetNumber = projectSettingsInspectorControlPanelModel.SelectedPresetNumber;

                string filePath = GetAutoNamedFilePath();

                // Assigning null closes the current document (for a top-level editor) before the
                // new one is created, so at most one of them is open at a time.
                Document = null;

				uint documentId;
                // The standard creation path takes the track count. The alternative path chooses
                // its own tracks.
                if (!pixieHandler.IsFeatureEnabled(PixieFeatureenum.Feature0000000087))
                {
					// The preset index comes straight from the project settings panel and is used
					// as an index into VideoFormatPresets.Presets.
					VideoFormat videoFormat = VideoFormatPresets.Presets[selectedPresetNumber].VideoSourceInfo.VideoFormat;
					documentId = documentManager.NewSequenceDocument(numberOfTracks, videoFormat, audioFormat, filePath);
				}
                else
                {
                    documentId = documentManager.NewSequenceDocumentHDSKU(VideoFormatPresets.Presets[selectedPresetNumber].VideoSourceInfo.VideoFormat, audioFormat, filePath);
                }
                
				IDocument document = documentManager.GetDocument(documentId);
                // When the new document or its sequence cannot be found, nothing is assigned and
                // the editor stays without a document.
                if (document != null)
                {
                    ISequence sequence = GetSequence(document);
                    if (sequence != null)
                    {
                        FilePath = GetFilenamefromDisk(document.FileName);
                        SetDocumentAndSequence(document, sequence);
                    }
                }
            }
        }

        /// <summary>
        /// Inserts the objects at the scrubber on the sequence's main track. The seek monitor is
        /// switched to audio first so the player follows the insert with audio seeking.
        /// </summary>
        protected void InsertMediaToTimeline(IList<IDbObject> dbObjList)
        {

            if (ActiveTimelinePreviewModel != null)
                ActiveTimelinePreviewModel.SetSeekMonitor(eSeekMonitor.SM_SeekAudio);

            _timelineModel.DoEditAction(EditActions.clipInsert,
                                            EditActionType.doIt,
                                            new MovieEditorComponents.EditActionParameterClipInsert(Sequence.GetMainTrackIndex(), dbObjList, _timelineModel.ScrubberTime, false, false, false));
        }

        /// <summary>
        /// Maintains up to five recent movie files in the "Movie" settings section under
        /// Recent1..Recent5 plus a RecentNum count, and then refreshes the five recent-file
        /// commands.
        /// </summary>
        protected void AddDocumenttoRecentList(string filename)
        {
            uint recentNum = 0;
            string recentString = @"Recent";
            string filenameDisk = GetFilenamefromDisk(filename);
            ISettings settings = PublicInterface.Get<ISettings>();
            if (settings != null)
            {
                // Example: RecentNum 3 with Recent1..3 = A, B, C and B being saved again. B is
                // found, removed and moved to the front, so recentNum drops to 2 and then goes
                // back to 3, and the list is written as B, A, C.
                recentNum = settings.ReadSettingUInt("Movie", "RecentNum", 0);
                List<string> myList = new List<string>();



                int i = 0;
                if (recentNum > 0)
                {
                    // All five slots are read whenever the count is above zero, whatever its
                    // value; when the count is zero, no slots are read and the list starts empty.
                    for (i = 0; i < 5; i++)
                    {
                        string keystring = recentString + (i + 1);
                        string tempString = settings.ReadSettingString("Movie", keystring, @"");
                        // Entries of four characters or fewer are treated as empty slots and
                        // skipped.
                        if (tempString.Length > 4)
                        {
                            myList.Add(tempString);
                        }
                    }
                }


                //put filename into MRU
                if (!myList.Contains(filenameDisk))
                {
                    myList.Insert(0, filenameDisk);
                }
                else
                {
                    myList.Remove(filenameDisk);
                    recentNum--;
                    myList.Insert(0, filenameDisk);
                }

                recentNum++;
                // At most five recent entries are kept. A file that is already in the list is
                // moved to the front, and the count is decreased first so the increment leaves it
                // unchanged.
                recentNum = (recentNum > 5) ? 5 : recentNum;
                settings.WriteSettingUInt("Movie", "RecentNum", recentNum);

                i = 1;
                // The list can hold up to six entries after the insert, because the loop reads at
                // most five and one new name is added. All of them are written as
                // Recent1..RecentN, while RecentNum is capped at five.
                foreach (string str in myList)
                {
                    string keystring = recentString + i;
                    i++;
                    settings.WriteSettingString("Movie", keystring, str);
                }
            }

            // Each recent-file command re-evaluates CanExecute so menu entries pick up the new
            // list; commands that are not ModelCommand instances are skipped.
            if (MovieEditorModelFactory.Recent1Command is ModelCommand)
            {
                (MovieEditorModelFactory.Recent1Command as ModelCommand).OnCanExecuteChanged();
            }

            if (MovieEditorModelFactory.Recent2Command is ModelCommand)
            {
                (MovieEditorModelFactory.Recent2Command as ModelCommand).OnCanExecuteChanged();
            }

            if (MovieEditorModelFactory.Recent3Command is ModelCommand)
            {
                (MovieEditorModelFactory.Recent3Command as ModelCommand).OnCanExecuteChanged();
            }

            if (MovieEditorModelFactory.Recent4Command is ModelCommand)
            {
                (MovieEditorModelFactory.Recent4Command as ModelCommand).OnCanExecuteChanged();
            }

            if (MovieEditorModelFactory.Recent5Command is ModelCommand)
            {
                (MovieEditorModelFactory.Recent5Command as ModelCommand).OnCanExecuteChanged();
            }
        }
		
        /// <summary>
        /// Replaces the document and sequence in a fixed order: close the player, swap the
        /// document, swap the sequence, reattach the player, then rename. The early returns for
        /// unsaved and temp documents also skip the missing-media check at the end.
        /// </summary>
        public virtual void SetDocumentAndSequence(IDocument document, ISequence sequence)
        {
            // The player is closed before the document changes, so it never refers to a closed
            // document.
            ClosePlayer();
            Document = document;
            Sequence = sequence;
            SetDocumentToPlayer();

            // CurrentObject tracks the document itself, so assigning a null document also clears
            // it.
            CurrentObject = Document as Object;
            SetName();

			// Reset so that the first snapshot taken in this document may replace the
			// latest-import collection instead of adding to one kept from earlier.
			_keepLatestImportCollection = false;

            if (document != null)
            {
				var filePath = document.FileName;
				// Unsaved documents have no file name and are kept out of the recent list.
				if (string.IsNullOrEmpty(filePath))
				{
					return;
				}

                var folderSettings =
                PublicInterface.Get<IFolderSettingsInspectorControlPanelModel>();
				// Documents in the temp documents folder are kept out of the recent list and out
				// of the project import. Backslashes are turned into forward slashes before the
				// case-insensitive match, because the document path is compared in that form.
				if (filePath.ToLower().Contains(folderSettings.TempDocumentsFolder.Replace(@"\", @"/").ToLower()))
				{
					return;
				}

				AddDocumenttoRecentList(document.FileName);

                // Saved documents outside the temp folder are added to the recent list and handed
                // to EditorHelper.ImportProject.
                EditorHelper.ImportProject(document.FileName);
            }

            // We read the media information from the document prior to the visual 
            // display, because in mseMgr, objects can be missing but only visible 
            // when displaying the content.
            IMissingMediaModel missingMediaModel = PublicInterface.Get<IMissingMediaModel>();
            if (missingMediaModel != null)
            {
                missingMediaModel.CheckDocumentMissingObjectsMessage(_usedMediaContainer);
            }
        }

        public IDocument GetDocument()
        {
            return _document;
        }
        /// <summary>
        /// Every assignment, including the same instance, runs the full swap: close (top-level
        /// only), move the Changed subscription, switch nested models, and re-raise Dirty and
        /// IsReadOnly.
        /// </summary>
        protected virtual IDocument Document
        {
            get => _document;
            set
            {
                // Only a top-level editor closes the old document and its render files. A nested
                // editor shares its document with the parent.
                if (_document != null && ParentModel == null)
                {
                    CleanupRenderFiles();

                    if (ActiveTimelinePreviewModel != null)
                    {
                        ActiveTimelinePreviewModel.SetDocument(null);
                    }

                    CloseDocument(_document.DocumentId);
                }

                if (_document != null)
                {
                    // The handler is taken off the outgoing document before the swap, so late
                    // change events from it do not reach this editor.
                    _document.Changed -= OnDocumentChanged;
                }

                // The swap is taken under the same lock as the background used-media read.
                lock (_documentCS)
                {
                    _document = value;
                }

                if (_document != null)
                {
                    _document.Changed += OnDocumentChanged;
                }

                // SwitchDocument hands the new document to the nested views, clears the dirty
                // baseline and refreshes used media synchronously.
                SwitchDocument();

                NotifyDirtyStateChanged();
                OnPropertyChanged("IsReadOnly");
            }
        }

        /// <summary>
        /// Entry point for document change events and for the explicit call from
        /// OnNestedEditorClosed; it only ensures the work happens on the UI thread.
        /// </summary>
        private void OnDocumentChanged(Object sender, DocumentChangedEventArgs changedArgs)
        {
            if (_uiDispatcher == null)
            {
                return;
            }

            if (_uiDispatcher.CheckAccess())
            {
                OnDocumentChangedUIThread(changedArgs);
            }
            else
            {
                // Document change events can arrive on a non-UI thread, so they are marshalled to
                // the UI dispatcher at Send priority. With no dispatcher set yet, the change is
                // dropped.
                _uiDispatcher.BeginInvoke(DispatcherPriority.Send, new Action<DocumentChangedEventArgs>(OnDocumentChangedUIThread), changedArgs);
            }
        }


        private void OnDocumentChangedUIThread(DocumentChangedEventArgs changedArgs)
        {
            // A change that arrives after the document was cleared is ignored.
            if (Document == null)
            {
                return;
            }

            // The snapshot is refreshed first so that Dirty, used media and metadata all read the
            // updated state.
            Document.Refresh();
            NotifyDirtyStateChanged();

            // A null argument (as in the call from OnNestedEditorClosed) is handled as a Modified
            // change and skips the metadata check.
            var docChange = changedArgs != null ? changedArgs.ChangeType : DocumentChangeType.Modified;
            switch (docChange)
            {
                case DocumentChangeType.Modified:
                    RefreshUsedMediaAsync();
                    if (changedArgs != null && RefreshDetection.IsSequenceInChangedInfos(Sequence, changedArgs.ChangedObjectIds))
                    {
                        // The flag stops RestoreMetadata from setting NavigationMode, which would
                        // call StoreMetadata and write the same metadata back to the sequence
                        // while it is being read.
                        _isInitializingMetadata = true;
                        RestoreMetadata();
                        _isInitializingMetadata = false;
                    }
                    break;

                case DocumentChangeType.UndoRedo:
                    // do nothing. (undo don't need version and don't need refresh used media.)
                    break;
            }
        }

        /// <summary>
        /// Runs on the calling thread without taking _documentCS. It is used when the document
        /// itself is switched, and the fresh stamp makes older queued async results stale.
        /// </summary>
        private void RefreshUsedMedia()
        {
            // A synchronous refresh stamps the current tick, so any async result queued before it
            // is treated as stale and ignored.
            _usedMediaTimestamp = Environment.TickCount;
            _usedMediaContainer = Document != null ? Document.GetUsedMedia() : null;

            if (BrowserModel != null && BrowserModel.LibraryModel != null)
            {
                BrowserModel.LibraryModel.RefreshUsedMedia(_usedMediaContainer);
            }
        }

        /// <summary>
        /// With no document, the used media is cleared at once on the calling thread. Otherwise the
        /// read runs on a pool thread, and the result is applied on the UI dispatcher.
        /// </summary>
        private void RefreshUsedMediaAsync()
        {
            if (Document == null)
            {
                _usedMediaContainer = null;
                if (BrowserModel != null && BrowserModel.LibraryModel != null)
                {
                    BrowserModel.LibraryModel.RefreshUsedMedia(null);
                }
                return;
            }

            // Each background request carries the tick count taken when it was queued. A result
            // whose stamp is older than the last one applied is dropped, so a slow early scan
            // cannot overwrite a newer used-media list.
            Action<IMediaContainer, int> uiRefreshCallback = (mediaContainer, requestTimestamp) =>
            {
                // A result older than the one last applied is ignored.
                if (requestTimestamp < _usedMediaTimestamp)
                {
                    // This is an old result, and a newer result is already processed or being processed.
                    return;
                }

                _usedMediaTimestamp = requestTimestamp;
                _usedMediaContainer = mediaContainer;
                if (BrowserModel != null && BrowserModel.LibraryModel != null)
                {
                    BrowserModel.LibraryModel.RefreshUsedMedia(mediaContainer);
                }
            };

            // This runs on a thread-pool thread. Reading the used media is done under _documentCS,
            // the same lock the Document setter takes when it swaps _document, so the document
            // cannot be replaced halfway through the read.
            WaitCallback bgHandler = state => {
                IMediaContainer usedMediaContainer = null;

                lock (_documentCS)
                {
                    usedMediaContainer = Document != null ? Document.GetUsedMedia() : null;
                }
                if (UIDispatcher != null)
                {
                    // Example: requests queued at ticks 1000 and 1200. If the 1200 result is
                    // applied first, the stamp becomes 1200, and the 1000 result arriving later is
                    // dropped. If UIDispatcher is null, the result is never applied.
                    UIDispatcher.BeginInvoke(DispatcherPriority.Normal, uiRefreshCallback, usedMediaContainer, (int)state);
                }
            };

            // The tick count passed as state becomes the request stamp that uiRefreshCallback
            // compares against _usedMediaTimestamp.
            ThreadPool.QueueUserWorkItem(bgHandler, Environment.TickCount);
        }

        /// <summary>
        /// Only the embedded-sequence path of objData sets a non-null id; objData and
        /// SwitchSequence clear it.
        /// </summary>
        protected void DefineCustomSequenceId(ID sequenceId)
        {
            _customSequenceId = sequenceId;
        }

        protected ID GetCustomSequenceId()
        {
            return _customSequenceId;
        }

        /// <summary>
        /// With a custom id set, that object is used; otherwise the document's root object. The
        /// As&lt;ISequence&gt; result can be null, and callers check it before use.
        /// </summary>
        protected virtual ISequence GetSequence(IDocument document)
        {
            if (document == null)
                return null;

            ID customSequenceId = GetCustomSequenceId();
            if (customSequenceId != null)
                return document.GetObject(customSequenceId).As<ISequence>();

            return document.GetObject(document.RootObjectId).As<ISequence>();
        }

        /// <summary>
        /// The setter has no equality check, so every assignment, including null, runs
        /// SwitchSequence and with it a settings save and a metadata restore.
        /// </summary>
        public ISequence Sequence
        {
            get => _sequence;
            private set
            {
                _sequence = value;
                SwitchSequence();
            }
        }

        /// <summary>
        /// Lock object shared by the Document setter and the background used-media read.
        /// </summary>
        private object _documentCS;
        private readonly IList<MovieEditorComponents.PlayerBarViewModes> _activeViewers; // the editor can be simply embedded in multiple modes
        /// <summary>
        /// Snapshots requested while the timeline plays wait here until playback stops;
        /// CreateSnapshot works through the list and clears it.
        /// </summary>
        private IList<SnapshotDetails> _snapshotDetailsList;
        private double _navigationHeight;
        private SmartButtonModes _smartButtonMode;
        /// <summary>
        /// With Feature0000000112 off, the default mode is "Storyline", otherwise "None". Only with
        /// Feature0000000113 are the mode and height read from settings; without it the default
        /// mode and a NaN height are used.
        /// </summary>
        protected virtual void LoadNavigationSettings()
        {
            ISettings settings = PublicInterface.Get<ISettings>();
            string navigationModeDefault = "None";
            if (!this.IsFeatureEnabled[PixieFeatureenum.Feature0000000112.ToString()])
            {
                navigationModeDefault = "Storyline";
            }
            
            if (this.IsFeatureEnabled[PixieFeatureenum.Feature0000000113.ToString()])
            {
                // Without a settings service the mode is Navigator. The coerce step can still turn
                // this into Storyline.
                NavigationMode = settings != null ?
                    settings.ReadSettingString(GetSettingsPath(), "NavigationMode", navigationModeDefault) :
                    "Navigator";

                NavigationHeight = settings != null ? settings.ReadSettingDouble(GetSettingsPath(), "NavigationHeight", Double.NaN) : Double.NaN;
            }
            else
            {
                NavigationMode = navigationModeDefault;
                NavigationHeight = Double.NaN;
            }
        }

        /// <summary>
        /// Writes the current mode and height under GetSettingsPath(). SwitchSequence calls it
        /// before restoring the next sequence's values, and Shutdown calls it first.
        /// </summary>
        protected virtual void SaveNavigationSettings()
        {
            ISettings settings = PublicInterface.Get<ISettings>();
            if (settings != null)
            {
                string section = GetSettingsPath();

                settings.WriteSettingString(section, "NavigationMode", NavigationMode);
                settings.WriteSettingDouble(section, "NavigationHeight", NavigationHeight);
            }
        }

        /// <summary>
        /// Timeline selections reach the storyline only while it is the active navigation view;
        /// storyline selections always reach the timeline when one exists.
        /// </summary>
        private void OnTimelineModelSelectionChanged(SelectionType selectionType, uint trackIndex, MTime position)
        {
            if (IsStorylineActive)
            {
                StorylineModel.OnExternalSelectionChanged(selectionType, trackIndex, position);
            }
        }

        private void OnStorylineModelSelectionChanged(SelectionType selectionType, uint trackIndex, MTime position)
        {
            if (TimelineModel != null)
            {
                TimelineModel.OnExternalSelectionChanged(selectionType, trackIndex, position);
            }
        }

        private void OnTimelinePostDoEditAction(EditActions action, EditActionType actionType, IEditActionResult actionResult)
        {
            // A successful simulation on one view stops the other view from listening to
            // simulations. A physical edit turns listening back on.
            switch (actionType)
            {
                case EditActionType.simulateIt:
                    if (actionResult.CanDo)
                    {
                        if (StorylineModel != null && StorylineModel.IsActive)
                        {
                            StorylineModel.IsListenToSimulation = false;
                        }
                    }
                    break;

                case EditActionType.doIt:
                    if (StorylineModel != null && StorylineModel.IsActive)
                    {
                        StorylineModel.IsListenToSimulation = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// Mirror of OnTimelinePostDoEditAction for edits started in the storyline. Here the
        /// timeline's listening flag is switched without checking whether the timeline is active.
        /// </summary>
        private void OnStorylinePostDoEditAction(EditActions action, EditActionType actionType, IEditActionResult actionResult)
        {
            switch (actionType)
            {
                case EditActionType.simulateIt:
                    if (actionResult.CanDo)
                    {
                        if (TimelineModel != null)
                        {
                            TimelineModel.IsListenToSimulation = false;
                        }
                    }
                    break;

                case EditActionType.doIt:
                    if (TimelineModel != null)
                    {
                        TimelineModel.IsListenToSimulation = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// While the storyline is in drag/drop mode, its insert position drives the timeline
        /// scrubber, or the player directly when there is no timeline.
        /// </summary>
        private void OnStorylineModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "InsertScrubberTime":
                    if (StorylineModel.IsDragDropMode)
                    {
                        if (TimelineModel != null)
                        {
                            // IsScrubbing is set around the assignment, so the timeline's
                            // ScrubberTime handler also moves the player.
                            TimelineModel.IsScrubbing = true;
                            TimelineModel.ScrubberTime = StorylineModel.InsertScrubberTime;
                            TimelineModel.IsScrubbing = false;
                        }
                        else
                        {
                            SetPlayerPos(StorylineModel.InsertScrubberTime);
                        }
                    }
                    break;

                // Starting a storyline drag/drop switches the viewer to the timeline so the insert
                // position is visible in the player.
                case "IsDragDropMode":
                    if (StorylineModel.IsDragDropMode)
                    {
                        ViewerMode = MovieEditorComponents.PlayerBarViewModes.Timeline;
                    }
                    break;
            }
        }

        /// <summary>
        /// True when the browser's current view filter label contains the latest import
        /// collection's name, case-insensitively. It is false when any of the browser, library,
        /// import service or label is missing.
        /// </summary>
        private bool IsCurrentViewFilterIsLatestCollection()
        {
            if (BrowserModel != null && BrowserModel.LibraryModel != null)
            {
                IMediaImportAccess mediaImport = PublicInterface.Get<IMediaImportAccess>();
                if (mediaImport != null)
                {
                    if (BrowserModel.LibraryModel.CurrentViewFilterPresetLabel != null)
                    {
                        int indexOfPreset = BrowserModel.LibraryModel.CurrentViewFilterPresetLabel.IndexOf(mediaImport.LatestImportCollectionName, StringComparison.CurrentCultureIgnoreCase);
                        if (indexOfPreset >= 0)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        private void OnSourcePreviewPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch(e.PropertyName){
                case "IsDualMode":
                    // Dual mode can be toggled from either preview; both handlers route it through
                    // IsDualMode so the feature check and preview switch apply.
                    IsDualMode = SourcePreviewModel.IsDualMode;
                    break;
                case "IsPlaying":
                    // we detect and fix the playhead reset
                    if ( ( ! SourcePreviewModel.IsPlaying ) &&
                        SourcePreviewModel.IsPlayerAtEndPos &&
                        ( ! _IsSeek ) )
                    {
                        // When playback stops at the end by itself and no seek caused the stop,
                        // the playhead goes back to the clip start. A seek sets _IsSeek, which
                        // blocks this reset once.
                        SourcePreviewModel.Position = SourcePreviewModel.StartPos;
                    }
                    _IsSeek = false;
                    OnPropertyChanged( "IsPlaying" );
                    break;
                case "OnSeek":
                    _IsSeek = true;
                    break;
                case "IsAssetLoaded":
                case "M_Player":
                    // These properties change whether a clip is loaded in the source player, which
                    // CanExecuteInsertToTimeline depends on through SourcePlayerData.
                    _insertToTimelineCommand.OnCanExecuteChanged();
                    break;
            }
        }

        /// <summary>
        /// Keeps the timeline in step with the active timeline preview: trim toggles, seek
        /// requests, playback position, audio peaks, the player instance and the snapshot queue.
        /// </summary>
        private void OnActiveTimelinePreviewPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsDualMode":
                    IsDualMode = ActiveTimelinePreviewModel.IsDualMode;
                    break;

                case "IsTrimMode":
                    // The toggle goes through the timeline's command so the timeline stays the
                    // owner of trim mode; its "IsTrimMode" notification then comes back to set
                    // IsTrimMode here.
                    if (IsTrimMode != ActiveTimelinePreviewModel.IsTrimMode && TimelineModel != null)
                    {
                        TimelineModel.ToggleTrimModeCommand.Execute(null);
                    }
                    break;

                case "WantSeekPosition":
                    if (TimelineModel != null && !TimelineModel.IsScrubbing)
                    {
                        // Seek requests move the scrubber unless the timeline is scrubbing itself;
                        // the view follows only when the preview is not scrubbing.
                        MoveScrubber((MTime)ActiveTimelinePreviewModel.WantSeekPosition, !ActiveTimelinePreviewModel.IsScrubbing);
                    }
                    break;

                case "Position":
                    if (TimelineModel != null && !TimelineModel.IsScrubbing)
                    {
                        // During playback the view scrolls with the position; when stopped, only
                        // the scrubber moves.
                        MoveScrubber(ActiveTimelinePreviewModel.Position, ActiveTimelinePreviewModel.IsPlaying);
                    }
                    break;

                case "Peaks":
                    // Only the first two peak values are taken, as the master levels shown by the
                    // timeline.
                    AudioMeterLevels masterAudioLevels = new AudioMeterLevels(new double[] { ActiveTimelinePreviewModel.Player.Peaks[0],
                        ActiveTimelinePreviewModel.Player.Peaks[1] });
                    if (TimelineModel != null)
                    {
                        TimelineModel.MasterAudioLevels = masterAudioLevels;
                        TimelineModel.PeakList = ActiveTimelinePreviewModel.Player.PeakList;
                    }
                    break;

                case "Player":
                    if (TimelineModel != null)
                    {
                        TimelineModel.TimelinePlayer = ActiveTimelinePreviewModel.Player;
                    }
                    break;

                case "IsPlaying":
                    if (!ActiveTimelinePreviewModel.IsPlaying && _snapshotDetailsList.Count > 0)
                    {
                        // Snapshots requested during playback are queued and taken when playback
                        // stops.
                        CreateSnapshot();
                        _snapshotDetailsList.Clear();
                    }
                    break;
            }
        }


        
        /// <summary>
        /// Moves the browser selection relative to the current record. Example with 10 records and
        /// the current one at index 3: Jump 2 gives 9, Jump 1 gives 4, Jump -2 gives 0, Jump -1
        /// gives 2. Returns false only when the record is not in the view.
        /// </summary>
        private bool ExecuteSourceJumpImpl(IDbObject dbo, int Jump)
        {
            int index = _browserModel.LibraryModel.AssetRecordView.IndexOf(dbo.Record.Id);
            if (index >= 0)
            {
                if (Jump > 0)
                {
                    //forward
                    if (index >= 0)
                    {
                        if (index < _browserModel.LibraryModel.AssetRecordView.Count - 1)//not last
                        {
                            int skip = 0;
                            if (index >= 0)
                            {
                                skip = _browserModel.LibraryModel.AssetRecordView.Count - index - 1;
                                // skip counts the items after the current one. A jump of 2 goes to
                                // the last item, and any other forward jump moves by one.
                                skip = (skip < 0) ? 0 : skip;
                                if (Jump == 2)
                                {
                                    index += skip;
                                }
                                else
                                {
                                    index++;
                                }
                            }

                        }
                    }
                }
                else
                {
                    //rewind
                    if (index > 0)
                    {
                        int skip = 0;
                        if (index >= 0)
                        {
                            skip = index;
                            // A jump of -2 goes to the first item, and any other backward jump
                            // moves back by one. At index 0 the index stays where it is.
                            if (Jump == -2)
                            {
                                index -= skip;
                            }
                            else
                            {
                                index--;
                            }
                        }

                    }
                }

                // The bounds check guards SingleSelect; index stays within the view after any of
                // the moves above.
                if ((index >= 0) && (index < _browserModel.LibraryModel.AssetRecordView.Count))
                {
                    _browserModel.LibraryModel.SingleSelect(_browserModel.LibraryModel.AssetRecordView[index]);
                }
                // The source viewer is reloaded even when the index did not change, for example at
                // either end of the list.
                SetSourceViewer(false);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns false when nothing is selected, or when a playable clip is not at a position
        /// where a skip is allowed, and the selection is left unchanged.
        /// </summary>
        public bool ExecuteSourceJump(int Jump)
        {
            IDbObject dbo = CurrentBrowserObject;
            if (dbo == null)
            {
                return false;
            }

			// don't skip image files
			if (!_browserModel.LibraryModel.IsItemPlayable(dbo))
			{
				return ExecuteSourceJumpImpl(dbo, Jump);
			}

			// there are 4 cases when we allow manual skip
			if (!SourcePreviewModel.IsPlaying && (
				Jump == -2 ||
				(Jump == -1 && SourcePreviewModel.IsPlayerAtStartPos) ||
				Jump == 2 ||
				(Jump == 1 && SourcePreviewModel.IsPlayerAtEndPos)))
			{
				return ExecuteSourceJumpImpl(dbo, Jump);
			}

			return false;
        }
        /// <summary>
        /// Virtual so a derived editor can supply its own timeline model; the constructor calls it
        /// before any handlers are attached.
        /// </summary>
        protected virtual ITimelineModel CreateTimelineModel()
        {
            return ClassTypeImplementingInterface.CreateInstance<ITimelineModel>();
        }

        /// <summary>
        /// Also stores the navigator in _navigatorModel, and binds it to the timeline created just
        /// before; the navigator is not in editor mode.
        /// </summary>
        protected virtual INavigatorModel CreateNavigatorModel()
        {
            _navigatorModel = ClassTypeImplementingInterface.CreateInstance<INavigatorModel>();
            _navigatorModel.TimelineModel = _timelineModel;
            _navigatorModel.IsEditorMode = false;
            return _navigatorModel;
        }

        protected virtual string ModelName{
            get { return @"MovieEditorModel"; }
        }

        /// <summary>
        /// Teardown order matters: settings are saved while the navigation and smart modes are
        /// still valid, then render files are cleaned, and the document, player and sequence are
        /// released before the nested-model handlers are removed.
        /// </summary>
        public override bool Shutdown()
        {
            SaveNavigationSettings();

            ISettings settings = PublicInterface.Get<ISettings>();
            if (settings != null)
            {
                settings.WriteSettingInt(GetSettingsPath(), "SmartButtonMode", (int)SmartButtonMode);
            }

            TAUManager.UnregisterObject("MovieEditorPlayer");
            TAUManager.UnregisterObject("TimelineModel");
            TAUManager.UnregisterObject("StorylineModel");
            TAUManager.UnregisterObject("VoiceOverModel");
            TAUManager.UnregisterObject("TimelineBrowserModel");

            CleanupRenderFiles();

            // Releasing the document closes it for a top-level editor, and releasing the preview
            // detaches and unloads it. Setting Sequence to null runs SwitchSequence once more,
            // which saves navigation settings again and clears the custom sequence id.
            Document = null;
            ActiveTimelinePreviewModel = null;
            Sequence = null;

            if (_sourcePreviewModel != null)
            {
                _sourcePreviewModel.PropertyChanged -= OnSourcePreviewPropertyChanged;
                _sourcePreviewModel.OnExecuteJump = null;
            }
            _sourcePreviewModel = null;
            _timelinePreviewModel = null;
            _trimEditorModel = null;

            if (_timelineModel != null)
            {
                _timelineModel.GetMarkInMarkOut -= OnGetMarkInMarkOut;
                _timelineModel.PropertyChanged -= OnTimelineModelPropertyChanged;
                _timelineModel.SelectionChanged -= OnTimelineModelSelectionChanged;
                _timelineModel.NestedEditorOpened -= OnNestedEditorOpened;
                _timelineModel.ClipInserted -= OnTimelineClipInserted;
                _timelineModel.NestedEditorClosed -= OnNestedEditorClosed;
                _timelineModel.NavigateToDbGuid -= OnNavigateToDbItem;
                _timelineModel.NavigateShowDbGuidInfo -= OnNavigateShowDbGuidInfo;
                _timelineModel.InsertMenu -= OnInsertMenuToTimeline;
                _timelineModel.TransitionEdit -= OnTransitionEdit;
                _timelineModel.GetRecentTransitionCollection -= OnGetRecentTransitionCollection;
                _timelineModel.TransitionInserted -= OnTransitionInserted;
                ((IEditActions) _timelineModel).PostDoEditAction -= OnTimelinePostDoEditAction;

                _timelineModel = null;
            }

            if (_storylineModel != null)
            {
                _storylineModel.GetMarkInMarkOut -= OnGetMarkInMarkOut;
                _storylineModel.PropertyChanged -= OnStorylineModelPropertyChanged;
                _storylineModel.SelectionChanged -= OnStorylineModelSelectionChanged;
                _storylineModel.NestedEditorOpened -= OnNestedEditorOpened;
                _storylineModel.NestedEditorClosed -= OnNestedEditorClosed;
                _storylineModel.NavigateToDbGuid -= OnNavigateToDbItem;
                _storylineModel.NavigateShowDbGuidInfo -= OnNavigateShowDbGuidInfo;
                _storylineModel.TransitionEdit -= OnTransitionEdit;
                _storylineModel.GetRecentTransitionCollection -= OnGetRecentTransitionCollection;

                ((IEditActions) _storylineModel).PostDoEditAction -= OnStorylinePostDoEditAction;

                _storylineModel = null;
            }

            // CurrentObject is cleared before base.Shutdown runs.
            CurrentObject = null;

            // If base shutdown fails, the browser handlers and desktop subscriptions are still in
            // place.
            if (!base.Shutdown())
            {
                return false;
            }

            if (_browserModel != null)
            {
                _browserModel.LibraryModel.BrowserItemExecute -= OnBrowserItemExecute;
                _browserModel.LibraryModel.SelectionChangeEnded -= OnBrowserSelectionChangeEnded;
                _browserModel.LibraryModel.RecordChanged -= OnBrowserItemChanged;
                _browserModel.LibraryModel.DragStarted -= OnBrowserDragStarted;
                _browserModel.LibraryModel.LibraryItemUnlocked -= OnRefreshItems;

                // The browser is handed back with OpenEditorOnExecute on, undoing the constructor
                // setting, and its item actions are removed by order value and by handler.
                _browserModel.OpenEditorOnExecute = true;

                _browserModel.LibraryModel.UnregisterSeparatorAction(199.0);
                _browserModel.LibraryModel.UnregisterItemAction(OnBrowserItemAction);
                _browserModel.LibraryModel.UnregisterItemAction(OnBrowserTransitionItemAction);
                _browserModel.LibraryModel.UnregisterItemAction(OnFindMediaAction);
            }

            if (_browserSelectionModel != null)
            {
                _browserSelectionModel.SingleItemReselected -= OnSingleItemReselected;
                _browserSelectionModel = null;
            }

            IDesktop desktop = PublicInterface.Get<IDesktop>();
            if (desktop != null)
            {
                desktop.PropertyChanged -= OnDesktopPropertyChanged;
                desktop.FeatureActivated -= OnDesktopFeatureActivated;
            }

            IMissingMediaModel missingMediaModel = PublicInterface.Get<IMissingMediaModel>();
            if (missingMediaModel != null)
            {
                missingMediaModel.RelinkMissingMedia -= OnRefreshItems;
            }

            _browserModel = null;

            // The model is reported to MemDebug as finished, under the type name and the "Model"
            // category.
            MemDebug.ShouldCollect(this, typeof(MovieEditorModel).Name, "Model");

            return true;
        }

        /// <summary>
        /// Null unless the browser, its selection model and a non-empty selection all exist; with
        /// several items selected, the last one is used.
        /// </summary>
        private IDbObject CurrentBrowserObject
        {
            get
            {
                if (_browserModel != null && 
                    _browserSelectionModel != null && 
                    _browserSelectionModel.SelectedItems != null && 
                    _browserSelectionModel.SelectedItems.Count > 0)
                {
                    // The last selected item counts as the current browser object.
                    return _browserModel.LibraryModel.GetDbObject(_browserSelectionModel.SelectedItems[_browserSelectionModel.SelectedItems.Count - 1]);
                }
                return null;
            }
        }

        /// <summary>
        /// From the timeline viewer, timeline playback is paused and the view switches to source. A
        /// second call on the same playing clip stops it; a different selection is loaded first and
        /// then played if the library reports it playable and the asset is loaded.
        /// </summary>
        public void PlayPauseSelectedSourceClip()
		{
			IDbObject dbo = CurrentBrowserObject;

            if (ViewerMode == MovieEditorComponents.PlayerBarViewModes.Timeline)
            {
                if (ActiveTimelinePreviewModel != null && ActiveTimelinePreviewModel.IsPlaying)
                {
                    ActiveTimelinePreviewModel.Player.Pause();
                }

                ViewerMode = MovieEditorComponents.PlayerBarViewModes.Source;
            }

            if (ViewerMode == MovieEditorComponents.PlayerBarViewModes.Source)
			{
				if (dbo == null)
				{
					return;
				}

				if (SourcePreviewModel.IsPlaying && _sourcePreviewModel.ClipGuid == dbo.Record.Guid)
				{
					SourcePreviewModel.Stop();
					return;
				}

				if (_sourcePreviewModel.ClipGuid != dbo.Record.Guid)
				{
					SetSourceViewer(false);
				}

				// check if playable
				bool playable = false;
				if (BrowserModel != null && BrowserModel.LibraryModel != null)
				{
					playable = BrowserModel.LibraryModel.IsItemPlayable(dbo);
				}
				if (SourcePreviewModel.IsAssetLoaded && playable)
				{
					SourcePreviewModel.Play();
				}
			}
		}

        /// <summary>
        /// Guid and modification time of the clip last loaded into the source viewer, compared in
        /// SetSourceViewer to avoid needless reloads.
        /// </summary>
        Guid _sourceViewerClipGuid = Guid.Empty;
        DateTime _sourceViewerClipModificationTime;
        /// <summary>
        /// The source player's display mode saved before Image mode was forced; null when nothing
        /// is saved.
        /// </summary>
        PlaybackDisplayMode? _oldPreviewMode = null;
        /// <summary>
        /// Loads the current browser selection into the source viewer, or clears the viewer when
        /// nothing is selected, and then raises BrowserSelectedDbObjects in either case. Outside
        /// dual mode, selecting a clip also switches the viewer to source.
        /// </summary>
        private void SetSourceViewer(bool forceReload)
        {
            bool resetPlayer= true;

            IDbObject dbo = CurrentBrowserObject;

            if (dbo != null)
            {
                resetPlayer = false;
                if (SourcePreviewModel != null)
                {
                    if (!IsDualMode)
                    {
                        ViewerMode = MovieEditorComponents.PlayerBarViewModes.Source;
                    }

                    // The clip is reloaded only when forced, or when the selected record's guid or
                    // modification time changed. This avoids needless reloads on reselection.
                    if (forceReload || _sourceViewerClipGuid != dbo.Record.Guid || _sourceViewerClipModificationTime != dbo.Record.ModificationTime)
                    {
                        _sourceViewerClipGuid = dbo.Record.Guid;
                        _sourceViewerClipModificationTime = dbo.Record.ModificationTime;

                        // prepare source viewer for media with video and alpha channel
                        if (TimelinePreviewModel != null && TimelinePreviewModel.Player != null)
                        {
                            // The source display mode follows the timeline content. The saved mode
                            // is restored when the timeline has 3D content or used media;
                            // otherwise the current mode is saved once and Image mode is forced.
                            if (TimelinePreviewModel.Player.Has3DContent() || (_usedMediaContainer!= null && _usedMediaContainer.HasMedia))
                            {
                                if (_oldPreviewMode != null)
                                {
                                    SourcePreviewModel.M_Player.PlaybackDisplayMode = (PlaybackDisplayMode)_oldPreviewMode;
                                    _oldPreviewMode = null;
                                }
                                else
                                {
                                    SourcePreviewModel.M_Player.PlaybackDisplayMode = 0;
                                }
                            }
                            else
                            {
                                if (_oldPreviewMode == null)
                                {
                                    _oldPreviewMode = SourcePreviewModel.M_Player.PlaybackDisplayMode;
                                }

                                SourcePreviewModel.M_Player.PlaybackDisplayMode = PlaybackDisplayMode.PS_Stereo_Force2D;
                            }
                        }

                        SourcePreviewModel.SetClip(dbo);
                    }

                }
            }

            if (resetPlayer)
            {
                // Only the guid is reset; because it is now Guid.Empty, the next selected clip
                // fails the cache test and is reloaded.
                _sourceViewerClipGuid = Guid.Empty;
                if (SourcePreviewModel != null)
                {
                    SourcePreviewModel.SetClip((IDbObject)null);
                }
            }

            OnPropertyChanged("BrowserSelectedDbObjects");
        }

        /// <summary>
        /// The feature check applies only to real changes. The flag is stored before
        /// SwitchActiveTimelinePreviewModel runs, so a newly attached preview reads the new
        /// IsDualMode during initialization.
        /// </summary>
        public virtual bool IsDualMode
        {
            get => _isDualMode;
            set
            {
                if( _isDualMode != value ){
                    if (!this.IsFeatureEnabled[PixieFeatureenum.Feature0000000110.ToString()])
                    {
                        return;
                    }
                    _isDualMode = value;
                    if (Document != null)
                    {
                        SwitchActiveTimelinePreviewModel();
                    }
                    OnPropertyChanged("IsDualMode");
                    if (SourcePreviewModel != null)
                        SourcePreviewModel.IsDualMode = IsDualMode;
                    if (ActiveTimelinePreviewModel != null)
                        ActiveTimelinePreviewModel.IsDualMode = IsDualMode;
                }
            }
        }

        /// <summary>
        /// Virtual hook run before a viewer resumes; for the source viewer it loads the current
        /// browser selection first.
        /// </summary>
        protected virtual void OnPreActivateViewer(MovieEditorComponents.PlayerBarViewModes viewerMode)
        {
            switch (viewerMode)
            {
                case MovieEditorComponents.PlayerBarViewModes.Source:
                    SetSourceViewer(false);
                    break;
            }
        }

        private void ActivateViewer(MovieEditorComponents.PlayerBarViewModes viewerMode)
        {
            if (_activeViewers.Contains(viewerMode))
            {
                return;
            }

            // The mode is recorded before the pre-activate hook and the resume, and a mode that is
            // already active is ignored, so each viewer is activated once.
            _activeViewers.Add(viewerMode);
            OnPreActivateViewer(viewerMode);
            ResumeViewer(viewerMode);
        }

        private void DeactivateViewer(MovieEditorComponents.PlayerBarViewModes viewerMode)
        {
            if (!_activeViewers.Contains(viewerMode))
            {
                return;
            }

            _activeViewers.Remove(viewerMode);
            SuspendViewer(viewerMode);
        }

        /// <summary>
        /// The active list is copied before the deactivation loop because DeactivateViewer removes
        /// entries. Requested viewers that are already active are skipped by ActivateViewer.
        /// </summary>
        public void SetActiveViewers(IList<MovieEditorComponents.PlayerBarViewModes> viewers)
        {
            // deactivate those not needed anymore
            IEnumerable<MovieEditorComponents.PlayerBarViewModes> viewerModes = new  List<MovieEditorComponents.PlayerBarViewModes>(_activeViewers);
            foreach (MovieEditorComponents.PlayerBarViewModes viewerMode in  viewerModes)
            {
                if (!viewers.Contains(viewerMode))
                {
                    DeactivateViewer(viewerMode);
                }
            }

            // activate those that be needed
            foreach (MovieEditorComponents.PlayerBarViewModes viewerMode in viewers)
            {
                ActivateViewer(viewerMode);
            }
        }

        /// <summary>
        /// The new viewer is activated before the field changes, so OnPreActivateViewer and
        /// ResumeViewer run while ViewerMode still reports the old mode.
        /// </summary>
        public MovieEditorComponents.PlayerBarViewModes ViewerMode
        {
            get => _viewerMode; 
            set
            {
                if (_viewerMode != value)
                {
                    // In dual mode both viewers stay active, so the previous viewer is only
                    // deactivated in single-viewer mode.
                    if (!IsDualMode)
                    {
                        DeactivateViewer(_viewerMode);
                    }

                    ActivateViewer(value); 

                    _viewerMode = value;
                    OnPropertyChanged("ViewerMode");
                }
            }
        }

        /// <summary>
        /// Set to true when the editor is deactivated and false when activated. While true,
        /// activated viewers are not resumed and viewers being deactivated are only stopped.
        /// </summary>
        public bool SuspendClosed
        {
            get => _suspendClosed;
            set
            {
                if (_suspendClosed != value)
                {
                    _suspendClosed = value;
                    if (_suspendClosed)
                    {
                        SuspendClose();
                    }
                    else
                    {
                        Resume();
                    }
                    OnPropertyChanged("SuspendClosed");
                }
            }
        }

        protected void Resume()
        {
            foreach (MovieEditorComponents.PlayerBarViewModes viewerMode in _activeViewers)
            {
                IGenericPreviewModel previewModel = GetPreviewModel(viewerMode);
                if (previewModel == null)
                {
                    // An unmapped viewer ends the loop, so any viewers after it are not resumed.
                    return;
                }
                previewModel.Resume();
            }
        }

        protected void SuspendClose()
        {
            foreach (MovieEditorComponents.PlayerBarViewModes viewerMode in _activeViewers)
            {
                IGenericPreviewModel previewModel = GetPreviewModel(viewerMode);
                if (previewModel == null)
                {
                    return;
                }
                previewModel.SuspendClose();
            }
        }

        /// <summary>
        /// While the editor is suspended, an activated viewer stays suspended until SuspendClosed
        /// is set back to false.
        /// </summary>
        protected void ResumeViewer(MovieEditorComponents.PlayerBarViewModes viewerMode)
        {
            if (!SuspendClosed)
            {
                IGenericPreviewModel previewModel = GetPreviewModel(viewerMode);
                if (previewModel != null)
                {
                    previewModel.Resume();
                }
            }
        }

        protected void SuspendViewer(MovieEditorComponents.PlayerBarViewModes viewerMode)
        {
            IGenericPreviewModel previewModel = GetPreviewModel(viewerMode);
            if (previewModel == null)
            {
                return;
            }
            previewModel.Stop();
            // While the editor stays suspended, the viewer is only stopped. A separate suspend is
            // skipped.
            if (!SuspendClosed)
            {
                previewModel.Suspend();
            }
        }

        /// <summary>
        /// Stops playback in each active viewer without suspending; it is used when another editor
        /// takes over the desktop and before a new document is attached to the player.
        /// </summary>
        protected void StopActiveViewers()
        {
            foreach (MovieEditorComponents.PlayerBarViewModes viewerMode in _activeViewers)
            {
                IGenericPreviewModel previewModel = GetPreviewModel(viewerMode);
                if (previewModel == null)
                {
                    return;
                }
                previewModel.Stop();
            }
        }

        /// <summary>
        /// The timeline viewer maps to the active timeline preview, which may be the trim editor;
        /// any other viewer mode has no preview and gives null.
        /// </summary>
        protected virtual IGenericPreviewModel GetPreviewModel(MovieEditorComponents.PlayerBarViewModes viewerMode)
        {
            switch (viewerMode)
            {
                case MovieEditorComponents.PlayerBarViewModes.Source:
                    return SourcePreviewModel;
                case MovieEditorComponents.PlayerBarViewModes.Timeline:
                    return ActiveTimelinePreviewModel;
            }
            return null;
        }

        /// <summary>
        /// Used for documents that have no name yet: ids passed through objData, new empty movies,
        /// and snapshot base names.
        /// </summary>
        protected virtual string GetAutoNamedFilePath()
        {
            IFolderSettingsInspectorControlPanelModel folderSettings =
                PublicInterface.Get<IFolderSettingsInspectorControlPanelModel>();

            string fileName = Path.Combine(folderSettings.MovieDocumentsFolder,
                                           folderSettings.MovieDocumentDefaultName);

            // The default name is made unique against the movie documents folder, but the file is
            // placed in the temp documents folder.
            fileName = Path.Combine(folderSettings.TempDocumentsFolder,
                               Path.GetFileName(FileUtil.AutonameFile(fileName)));
            return fileName;
        }

        /// <summary>
        /// Only the file name part takes its case from disk. The directory was lowercased before
        /// the GetFiles call, so the returned path keeps that lowercased directory. When several
        /// entries match, the last one returned wins.
        /// </summary>
        public string GetFilenamefromDisk(string file1)
        {
            string actualFilename = file1;
            if (file1 != null)
            {
                string directory = Path.GetDirectoryName(file1.ToLower());

                if (System.IO.Directory.Exists(directory))
                {
                    // The directory is scanned for the file's name so that the case actually
                    // stored on disk is returned. If the directory is missing or nothing matches,
                    // the input is returned unchanged.
                    string[] allFiles = System.IO.Directory.GetFiles(directory, Path.GetFileName(file1));

                    foreach (string Filename in allFiles)
                    {
                        actualFilename = Filename;
                    }
                }
            }
            return actualFilename;
        }

        /// <summary>
        /// Both the end of a selection change and the reselection of the same single item lead to
        /// the same source-viewer update.
        /// </summary>
        private void OnBrowserSelectionChangeEnded(object sender, BrowserSelectionChangedEventArgs e)
        {
            HandleBrowserSelection();
        }

        private void OnSingleItemReselected(object sender, EventArgs e)
        {
            HandleBrowserSelection();
        }

        private void HandleBrowserSelection()
        {
            // Don't show the source viewer when the Insert/Overwrite Menu has been invoked instead
            if (TimelineModel != null && TimelineModel.IsInsertMode)
            {
                return;
            }

            if (IsStorylineActive && StorylineModel.IsDragDropMode)
            {
                return;
            }

            // During an IsActive change, a selection only loads the source viewer when dual mode
            // is on or the source preview is already showing, so the active view is not switched.
            if (!_isActiveChanging || IsDualMode || ViewerMode == MovieEditorComponents.PlayerBarViewModes.Source)
            {
                SetSourceViewer(false);
            }
        }

        /// <summary>
        /// Changed record ids are passed to each existing view so clips that reference them can
        /// refresh.
        /// </summary>
        private void OnRefreshTimelineDbObjects(IList<uint> changedIds)
        {
            if (TimelineModel != null)
            {
                TimelineModel.OnRefreshItems(changedIds);

            }
            if (StorylineModel != null)
            {
                StorylineModel.OnRefreshItems(changedIds);
            }
        }

        /// <summary>
        /// Used for library unlocks and media relinks. The runtime is recompiled and players are
        /// refreshed before the views refresh, so the views see the relinked media.
        /// </summary>
        private void OnRefreshItems(IList<uint> changedIds)
        {
            IRuntime runtime = PublicInterface.Get<IRuntime>();
            if (runtime != null)
            {
                runtime.Recompile();
            }

            IPlayerController playerController = PublicInterface.Get<IPlayerController>();
            if (playerController != null)
            {
                playerController.RefreshAll();
            }

            OnRefreshTimelineDbObjects(changedIds);
        }

        /// <summary>
        /// Only RecordChanged actions count. A change to the selected record forces a source
        /// reload, and any change with record ids refreshes the views.
        /// </summary>
        private void OnBrowserItemChanged(object sender, AssetDbChangedEventArgs e)
        {
            IDbObject browserSelectedDbObject = CurrentBrowserObject;
            if (browserSelectedDbObject != null
                && e.RecordIds != null
                && e.RecordIds.Contains(browserSelectedDbObject.Record.Id)
                && e.Action == AssetDbChangedAction.RecordChanged)
            {
                // We must reselect the item, because it's guid might change when changed (metadata & proxy files)
                SetSourceViewer(true);
            }

            if (e.RecordIds != null && e.RecordIds.Count > 0 && e.Action == AssetDbChangedAction.RecordChanged)
            {
                OnRefreshTimelineDbObjects(e.RecordIds);
            }
        }

        /// <summary>
        /// Empty virtual hook for derived editors that need to react when a browser drag starts.
        /// </summary>
        protected virtual void OnBrowserDragStarted(object sender, BrowserItemEventArgs e)
        {}

        /// <summary>
        /// Opens the editor for executed browser items. Related movie-editor types are shown
        /// full-sized on the desktop; other editors are nested with a browser context navigator. A
        /// nested movie editor does nothing when the first matching editor is its own factory.
        /// </summary>
        private void OnBrowserItemExecute(object sender, BrowserItemExecuteEventArgs e)
        {
            IEditorModelManager emm = PublicInterface.Get<IEditorModelManager>();
            if (emm != null)
            {
                if (ParentModel != null)
                {
                    // this is a child MovieEditor. No double click to open more
                    // child MovieEditors; Studio doesn't support multiple
                    // depth of MovieEditors
                    IList<IEditorModelFactory> factories = emm.GetMatchingEditors(e.ExecutedDbObjects, null);
                    // A nested movie editor does not open another movie editor, because only one
                    // level of nesting is supported.
                    if (factories == null || factories.Count == 0 || IsThisMyFactory(factories[0]))
                    {
                        return;
                    }
                }
                _gbm = new GBMess(DebugUser.Perf.Misc.OpenEditor, "OpenEditor from Movie",
                                    new GBMessResult(TAUManager.TauMessResult), "OpenEditor");
                // The perf measurement is closed once the dispatcher reaches ApplicationIdle, that
                // is, after the editor has finished opening.
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle,
                                    new Action(() =>
                                    {
                                        if (_gbm != null)
                                        {
                                            _gbm.Dispose();
                                            _gbm = null;
                                        }
                                    }));

                // The model can be null or this editor itself; both end here, after the perf scope
                // has already been scheduled for disposal.
                IEditorModel model = emm.GetEditorModel(e.ExecutedDbObjects, null, null);

                if (model == null)
                {
                    return;
                }
                if (model == this)
                {
                    return;
                }

                // Editors of a related movie-editor type are shown full-sized on the desktop.
                // Other editors are nested with a context navigator.
                if (model.GetType().IsSubclassOf(base.GetType()) || base.GetType().IsSubclassOf(model.GetType()))
                {
                    IDesktop desktop = PublicInterface.Get<IDesktop>();
                    if (desktop != null)
                    {
                        if (!model.IsInitialized)
                        {
                            model.Initialize(new MVCInfo());
                        }
                        desktop.ShowFullsizedEditorView(model, false);
                    }
                }
                else
                {
                    IModel contextModel = _browserModel.CreateContextNavigator();
                    model.SetContextNavigationModel(contextModel, true);

                    if (!model.IsInitialized)
                    {
                        model.Initialize(new MVCInfo());
                    }
                    AddNestedEditorModel(model);
                }
            }
        }

        /// <summary>
        /// Tells whether a factory is this editor's own type; derived editors override it to match
        /// their factories.
        /// </summary>
        protected virtual bool IsThisMyFactory(IEditorModelFactory Factory)
        {
            return (Factory is MovieEditorModelFactory);
        }

        /// <summary>
        /// Seeks only the active timeline preview; nothing happens without one.
        /// </summary>
        private void SetPlayerPos(double time)
        {
            if (ActiveTimelinePreviewModel != null)
            {
                ActiveTimelinePreviewModel.Seek(time);
            }
        }

        /// <summary>
        /// The timeline player stops seeking and is suspended, unless the editor as a whole is
        /// already suspended; then both views are told.
        /// </summary>
        protected void OnNestedEditorOpened(IEditorModel nestedEditorModel)
        {
            if (ActiveTimelinePreviewModel != null)
            {
                ActiveTimelinePreviewModel.SetSeekMonitor( eSeekMonitor.SM_NoSeek );
                // if we are not staying suspended, suspend
                if (!SuspendClosed)
                {
                    ActiveTimelinePreviewModel.Suspend();
                }
            }

            if (TimelineModel != null)
            {
                TimelineModel.OnNestedEditorOpened(nestedEditorModel);
            }
            if (StorylineModel != null)
            {
                StorylineModel.OnNestedEditorOpened(nestedEditorModel);
            }
        }

        /// <summary>
        /// Runs when a nested editor shuts down. The insert-undo marker is cleared whatever
        /// happened, the timeline player is resumed unless the editor is suspended, and both views
        /// are informed before the forced document refresh.
        /// </summary>
        protected void OnNestedEditorClosed(object sender, ModelShuttingDownEventArgs e)
        {
            EditorModelShuttingDownEventArgs de = e as EditorModelShuttingDownEventArgs;
            // Cancelling a nested editor that was opened for a newly inserted object undoes the
            // insert by winding back one command, and puts the scrubber back where it was before
            // the insert.
            if (de != null && de.bCancelAndClose && TimelineModel != null && _isInsertedNewObject)
            {
                if (CommandSequence != null)
                {
                    CommandSequence.Wind(-1);
                }

                if (_scrubberPosBeforeInsert.IsAssigned)
                {
                    MoveScrubber(_scrubberPosBeforeInsert, true);
                }
            }

            // Both markers are reset here, so an undo can only follow the InsertNewObject call
            // that set them.
            _scrubberPosBeforeInsert = MTime.Unassigned;
            _isInsertedNewObject = false;

            if (!SuspendClosed)
            {
                ActiveTimelinePreviewModel.Resume();
            }

            if (TimelineModel != null)
            {
                TimelineModel.OnNestedEditorClosed();
            }
            if (StorylineModel != null)
            {
                StorylineModel.OnNestedEditorClosed();
            }

            // After a nested editor closes, a refresh is forced as a Generic change, because the
            // nested editor may have changed the document.
            OnDocumentChanged(Document, null);
        }

        /// <summary>
        /// Forwards navigation requests from either view to the browser, which shows the item at
        /// the given offset.
        /// </summary>
        protected void OnNavigateToDbItem(Guid dbGuid, MTime offset)
        {
            if (_browserModel != null)
            {
                _browserModel.NavigateToDbItem(dbGuid, offset);
            }
        }

        /// <summary>
        /// In addition to navigating, the info player window is made visible for the library in
        /// editor mode.
        /// </summary>
        protected void OnNavigateShowDbGuidInfo(Guid dbGuid, MTime offset)
        {
            if (_browserModel != null && _browserModel.LibraryModel != null)
            {
                OnNavigateToDbItem(dbGuid, offset);
                InfoPlayerWindow.EnsureVisible(_browserModel.LibraryModel, InfoPlayerMode.EditorMode);
            }
        }

        /// <summary>
        /// Throws when no error handler is registered. Otherwise the prompt is modal with OK and
        /// Cancel and a default of Cancel; a Cancel response opens the disc editor with the object
        /// as its menu, and OK does nothing further.
        /// </summary>
        protected void OnInsertMenuToTimeline(IDbObject obj)
        {
            IErrorHandler errorHandler = PublicInterface.Get<IErrorHandler>();
            if (errorHandler == null)
            {
                throw new InvalidOperationException("IErrorHandler implementation is not found");
            }

            string caption = StringTranslator.GetString("Braveren.NGStudio.Editors.MovieEditorNS.InsertMenu");
            string prompt = StringTranslator.GetString("Braveren.NGStudio.Editors.MovieEditorNS.InsertMenuPrompt");
            ErrorModalResponse response = errorHandler.ReportModalError(null, "MovieEditor", prompt, caption, ErrorModalOptions.OK | ErrorModalOptions.Cancel, ErrorModalResponse.Cancel);

            if (response == ErrorModalResponse.Cancel)
                ExecuteCreateDiscFromMovieCommand(obj);
        }

        /// <summary>
        /// The version protection is always lifted at the end, whether or not the dialog succeeded.
        /// </summary>
        void OnTransitionEdit(IObjectsInDocument IOID, Braveren.TaltaNia.Commands.Sequence.TransitionType TransitionType)
        {
            // Without a document or a timeline player there is nothing to edit, so the dialog is
            // not shown.
            if (IOID == null)  { return; }
            if (ActiveTimelinePreviewModel == null  ||  ActiveTimelinePreviewModel.Player == null) { return; }

            IDocument doc = IOID.Document;
            if (doc == null)
                return;

            uint oldDocVersion = doc.DocumentVersion;
            // The pre-edit version is protected for as long as the dialog is open. If the dialog
            // reports success, the intermediate versions it created are purged, so only the final
            // result remains in history.
            doc.SetVersionProtection(oldDocVersion, true);

            bool bPurgeOk = false;

            if (TransitionEditDialog.Invoke(IOID, TransitionType, _timelineModel as IEditActions, Application.Current.MainWindow, Mouse.GetPosition(null), this.CommandSequence, ActiveTimelinePreviewModel.Player))
                bPurgeOk = true;

            if (bPurgeOk)
                doc.PurgeBetween(oldDocVersion, doc.DocumentVersion);

            doc.SetVersionProtection(oldDocVersion, false);
        }

        /// <summary>
        /// Recently inserted transition record ids, newest first. The list is created on first use,
        /// replaced from settings when the editor becomes active, and written back when it becomes
        /// inactive.
        /// </summary>
        IList<uint> _recentTransitionCollection;
        IList<uint> OnGetRecentTransitionCollection()
        {
            if (this._recentTransitionCollection == null)
            {
                this._recentTransitionCollection = new List<uint>();
            }
            return this._recentTransitionCollection;
        }

        /// <summary>
        /// Example with six entries [a..f]: inserting g gives [g, a, b, c, d, e, f], and
        /// RemoveAt(6) drops f. Inserting an existing id leaves the order unchanged.
        /// </summary>
        void OnTransitionInserted(uint recordId)
        {
            if (this._recentTransitionCollection == null)
            {
                this._recentTransitionCollection = new List<uint>();
            }

            // The recent-transition list keeps the newest first, and duplicates are not moved
            // forward. Trimming at index 6 keeps at most six entries.
            if (!this._recentTransitionCollection.Contains(recordId))
            {
                this._recentTransitionCollection.Insert(0, recordId);
            }

            if (this._recentTransitionCollection.Count > 6)
            {
                this._recentTransitionCollection.RemoveAt(6);
            }
        }

        /// <summary>
        /// Public entry for moving the timeline player; it seeks the active preview only.
        /// </summary>
        public void UpdatePlayerPosition(MTime newPosition)
        {
            SetPlayerPos(newPosition);
        }

        /// <summary>
        /// Main bridge from the timeline to the player, the storyline and the navigator; each case
        /// copies the changed timeline value where it is needed.
        /// </summary>
        private void OnTimelineModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "ScrubberTime":
                    if (IsStorylineActive)
                    {
                        StorylineModel.ScrubberTime = TimelineModel.ScrubberTime;
                    }
                    // Scrubbing on the timeline switches the viewer to the timeline player; the
                    // player seeks only while scrubbing or in insert mode, otherwise a new
                    // scrubber time does not move the player.
                    if (TimelineModel.IsScrubbing)
                    {
                        ViewerMode = MovieEditorComponents.PlayerBarViewModes.Timeline;
                    }

                    if (TimelineModel.IsScrubbing || TimelineModel.IsInsertMode)
                    {
                        SetPlayerPos(TimelineModel.ScrubberTime);
                    }
                    break;
                case "IsScrubbing":
                    if (ActiveTimelinePreviewModel != null)
                    {
                        ActiveTimelinePreviewModel.IsScrubbing = TimelineModel.IsScrubbing;
                    }

                    if (TimelineModel.IsScrubbing)
                    {
                        // The player's trim seek mode is recalculated at the start of a scrub and
                        // whenever audio scrubbing or the edit mode changes.
                        AdjustPlayerTrimMode();
                    }
                    break;
                case "IsInsertMode":
                    if (TimelineModel.IsInsertMode)
                    {
                        ViewerMode = MovieEditorComponents.PlayerBarViewModes.Timeline;
                    }
                    break;
                case "IsAudioScrubbing":
                    AdjustPlayerTrimMode();
                    if (ActiveTimelinePreviewModel != null)
                    {
                        ActiveTimelinePreviewModel.IsAudioScrubbing = TimelineModel.IsAudioScrubbing;
                    }
                    break;
                case "VideoFormat":
                    if (ActiveTimelinePreviewModel != null)
                    {
                        ActiveTimelinePreviewModel.VideoFormat = TimelineModel.VideoFormat;
                    }
                    break;
				case "IsTrimMode":
					// The timeline is the owner of trim mode: its change is copied into
					// IsTrimMode, which handles version protection and the preview switch.
					IsTrimMode = TimelineModel.IsTrimMode;
					break;
				case "TimelineEditModes":
					AdjustPlayerTrimMode();
					// Storyboard mode is not supported, so it falls back to Normal.
					if (TimelineModel.TimelineEditModes == TimelineEditModes.Storyboard)
					{
						// Storyboard mode isn't implemented, so we switch back to normal mode
						TimelineModel.TimelineEditModes = TimelineEditModes.none;
					}
					break;
				case "SequenceEnd":
				case "TimelineStart":
					if (ActiveTimelinePreviewModel != null)
					{
						// The player's start and end follow the timeline start and sequence end
						// whenever either changes.
						ActiveTimelinePreviewModel.StartPos = TimelineModel.TimelineStart;
						ActiveTimelinePreviewModel.EndPos = TimelineModel.SequenceEnd;
					}
					break;
				case "Sequence":
					if (NavigatorModel != null)
					{
						// On a new sequence, the navigator spans the whole timeline from its
						// start.
						NavigatorModel.NavigatorStartTime = TimelineModel.TimelineStart;
						NavigatorModel.NavigatorTimespan = TimelineModel.TimelineLength;
					}

					break;
			}
        }

        private void AdjustPlayerTrimMode()
        {
            if (TimelineModel == null)
            {
                return;
            }

            // Seek monitor and simulate mode are built as flags from the edit mode and the
            // audio-scrub state. Modes not listed clear both.
            eSeekMonitor monitor = 0;
            eSimulateMode simulatemode = 0;

            switch (TimelineModel.TimelineEditModes)
            {
                case TimelineEditModes.TrimLeft: //Trim left is like trim and roll left
                    monitor |= eSeekMonitor.SM_LeftTrim;
                    if( TimelineModel.IsAudioScrubbing )
                        monitor |= eSeekMonitor.SM_SeekAudio;
                    simulatemode |= eSimulateMode.SM_Compile; 
                    break;

                case TimelineEditModes.TrimRight: //Trim right is like trim and roll right
                    monitor |= eSeekMonitor.SM_RightTrim;
                    if( TimelineModel.IsAudioScrubbing )
                        monitor |= eSeekMonitor.SM_SeekAudio;
                    simulatemode |= eSimulateMode.SM_Compile; 
                    break;

                // Slip monitors the left trim point without compile simulation, unlike TrimLeft,
                // TrimRight and Slide.
                case TimelineEditModes.Slip:
                    monitor |= eSeekMonitor.SM_LeftTrim;
                    if( TimelineModel.IsAudioScrubbing )
                        monitor |= eSeekMonitor.SM_SeekAudio;
                    break;

                case TimelineEditModes.Slide:
                    monitor |= eSeekMonitor.SM_Trim;
                    if( TimelineModel.IsAudioScrubbing )
                        monitor |= eSeekMonitor.SM_SeekAudio;
                    simulatemode |= eSimulateMode.SM_Compile; 
                    break;

                // TrimSlip monitors both sides through SM_Trim, with no compile simulation.
                case TimelineEditModes.TrimSlip:
                    monitor |= eSeekMonitor.SM_Trim;
                    if (TimelineModel.IsAudioScrubbing)
                        monitor |= eSeekMonitor.SM_SeekAudio;
                    break;

            }

            if (ActiveTimelinePreviewModel != null)
            {
                ActiveTimelinePreviewModel.SetSeekMonitor(monitor);
                ActiveTimelinePreviewModel.SetSimulateMode(simulatemode);
            }

        }
        /// <summary>
        /// Reads the timeline's video format directly, so a timeline model is required.
        /// </summary>
        public MTime FrameLength { get { return _timelineModel.VideoFormat.FrameLength; } }

        /// <summary>
        /// Unloads the active timeline preview and then clears it through the setter, which also
        /// detaches its handlers.
        /// </summary>
        private void ClosePlayer()
        {
            if (ActiveTimelinePreviewModel != null)
            {
                ActiveTimelinePreviewModel.Unload();
                ActiveTimelinePreviewModel = null;
            }
        }

        /// <summary>
        /// Used only when a document exists: viewers are stopped, and the active timeline preview
        /// is chosen again and attached, which opens the document's sequence in it.
        /// </summary>
        private void SetDocumentToPlayer()
        {
            if (Document != null)
            {
                StopActiveViewers();
                SwitchActiveTimelinePreviewModel();
            }
        }

        /// <summary>
        /// The sequence is opened at the timeline's scrubber time, or at 0 without a timeline.
        /// Virtual so derived editors can choose what to load.
        /// </summary>
        protected virtual void OpenPlayerWithDocument(IPreviewMediaPlayerModel preview, IDocument document)
        {
            var sequence = GetSequence(document);
            if (sequence != null)
            {
                preview.SetClip(sequence, TimelineModel != null ? TimelineModel.ScrubberTime : 0);
            }
        }

        /// <summary>
        /// The scrubber time is read before the bounds are removed, and the player is placed there
        /// after the bounds are cleared.
        /// </summary>
        private void InitPlayer(IGenericPreviewModel previewModel)
        {
            double scrubberTime = TimelineModel.ScrubberTime;

            // The player is opened without bounds, and the real start and end come later from
            // OnTransportGetStartEnd.
            previewModel.SetPlayerStart(MTime.MInfinity);
            previewModel.SetPlayerEnd(MTime.PInfinity);

            previewModel.Position = scrubberTime;
            AdjustPlayerTrimMode();
        }

        /// <summary>
        /// Example: with the scrubber at 5, a position of 5 or an unassigned position changes
        /// nothing, while 7 sets the scrubber and, with bMoveView, scrolls the timeline and the
        /// active storyline to it.
        /// </summary>
        private void MoveScrubber(MTime position, bool bMoveView)
        {
            // Unassigned, infinite, or unchanged positions are ignored, so the scrubber never gets
            // an unbounded value.
            if (position.IsAssigned
                && position < MTime.PInfinity
                && position > MTime.MInfinity
                && position != TimelineModel.ScrubberTime)
            {
                TimelineModel.ScrubberTime = position;
                if (bMoveView)
                {
                    TimelineModel.MoveView(position);
                    if (IsStorylineActive)
                    {
                        StorylineModel.MoveView(position);
                    }
                }
            }
        }

        /// <summary>
        /// Each view receives the document looked up again by id from the manager, or null when
        /// there is no document. Nothing is updated when the document manager is missing.
        /// </summary>
        private void SwitchDocument()
        {
            IDocumentManager documentManager = PublicInterface.Get<IDocumentManager>();
            if (documentManager == null)
            {
                return;
            }

            if (TimelineModel != null)
            {
                TimelineModel.Document = Document != null ? documentManager.GetDocument(Document.DocumentId) : null;
            }
            if (StorylineModel != null)
            {
                StorylineModel.Document = Document != null ? documentManager.GetDocument(Document.DocumentId) : null;
            }
            // MaxValue means there is no baseline version, so Dirty falls back to
            // _document.Modified until a baseline is set.
            _initialDocumentVersion = UInt32.MaxValue;

            RefreshUsedMedia();

        }

        bool _isInitializingMetadata;

        /// <summary>
        /// Restores the new sequence's navigation metadata and then gives each view its sequence
        /// resolved from its own document through GetSequence, so a custom sequence id applies to
        /// both.
        /// </summary>
        private void SwitchSequence()
        {
            // The flag stays set while the sequence is being switched, so restoring metadata does
            // not queue a store command against the sequence it is restoring from.
            _isInitializingMetadata = true;
            if (Sequence == null)
            {
                DefineCustomSequenceId(null);
            }
            // Settings are saved before RestoreMetadata overwrites NavigationMode and
            // NavigationHeight with the new sequence's values, so the outgoing values reach
            // settings.
            SaveNavigationSettings();
            RestoreMetadata();
            if (TimelineModel != null)
            {
                TimelineModel.Sequence = TimelineModel.Document != null ? GetSequence(TimelineModel.Document) : null;
            }
            if (StorylineModel != null)
            {
                StorylineModel.Sequence = StorylineModel.Document != null ? GetSequence(StorylineModel.Document) : null;
            }
            _isInitializingMetadata = false;
        }

        /// <summary>
        /// Set for embedded sequences. Save and SaveProjectToNewLocation then report success
        /// without writing, and SetName uses the sub-movie name.
        /// </summary>
        public bool DoNotSave { get; set; }

        /// <summary>
        /// We consider a document empty when it has a duration of 0 frames. This is regardless if tracks are created and audiotracks are expanded)
        /// If the document is not empty and inside temp directory we should consider the document Dirty.
        /// </summary>
        private bool IsEmptyDocument
        {
            // Needs a timeline model; a sequence end of 0 counts as empty.
            get { return TimelineModel.SequenceEnd == 0; }
        }

        /// <summary>
        /// Example: a document passed by id is saved and gets baseline 0, so it is dirty once it
        /// changes from version 0. A temp-folder project at version 0 with content is dirty by the
        /// first rule regardless.
        /// </summary>
        public override bool Dirty
        {
            get
            {
                // A project in the temp folder that has never been versioned (version 0) but has
                // content is reported dirty, so it is offered for saving even though no edit has
                // been recorded.
                if (_document != null && _document.DocumentVersion == 0 && !IsEmptyDocument && IsProjectInTempFolder)
                {
                    return true;
                }
                if (_document != null)
                {
                    // UInt32.MaxValue means no baseline version is set; otherwise dirtiness is
                    // measured against the version recorded when the document was adopted.
                    if (_initialDocumentVersion == UInt32.MaxValue)
                    {
                        return _document.Modified;
                    }
                    return _document.IsChangedFromVersion(_initialDocumentVersion);
                }
                return false;
            }
        }

        /// <summary>
        /// The dirty state is pushed to the player, for display as IsClipDirty, before listeners
        /// are told.
        /// </summary>
        private void NotifyDirtyStateChanged()
        {
            if (ActiveTimelinePreviewModel != null)
            {
                ActiveTimelinePreviewModel.IsClipDirty = Dirty;
            }

            OnPropertyChanged("Dirty");
        }

        /// <summary>
        /// False without a document; otherwise the document's own read-only flag.
        /// </summary>
        public bool IsReadOnly
        {
            get { return _document != null && _document.IsReadOnly; }
        }

        /// <summary>
        /// Returns true for DoNotSave editors and for saved documents that were not modified. Temp
        /// and unnamed projects go through the Save As dialog, and its result is returned.
        /// </summary>
        public override bool Save()
        {
            if (DoNotSave)
            {
                return true;
            }

            // Projects with no path, or only a temp path, go through Save As. After a successful
            // Save As, the temp file is deleted.
            if (FilePath == String.Empty)
            {
                return SaveProjectToNewLocation(null);
            }

            String oldfileName = FilePath;
            if (IsProjectInTempFolder)
            {
                bool result = SaveProjectToNewLocation(null);
                if (result)
                {
                    File.Delete(oldfileName);
                }
                return result;
            }
            // An unmodified saved document is not written, but the save still reports success.
            if (Document.Modified)
                SaveProjectErrorHandler(SaveProjectCore);
            return true;
        }

        //================================================================================================================
        // OVERRIDE:
        ////// Same as save, but asks the user if he wants to save in dead cases.
        //================================================================================================================
        public override bool Save(bool bAskToSave)
        {
            //=============================================================================================================
            // This is a new document without files, and it's empty: no need to save it.
            // This happens when a new Movie just got opened and it's empty and no changes were made (Dirty is false)
            //=============================================================================================================
            if (_document == null || (IsProjectInTempFolder && !Dirty))
            {
                // An unnamed or unchanged temp project needs no save.
                return true;     // Pretend all OK
            }

            //=============================================================================================================
            // This is a saved document without changes.
            //=============================================================================================================
            if (!IsProjectInTempFolder && !Dirty)
            {
                return true;     // Pretend all OK
            }

            // Only a loaded document that is dirty reaches the base save logic.
            return base.ExecuteSaveLogic( bAskToSave );
        }

        /// <summary>
        /// Without a bundle name, the document is saved in place at FilePath through a save
        /// command. With one, it is packed as a bundle and imported into the asset database under
        /// the file's name.
        /// </summary>
        protected bool ExecuteSaveProject(string bundleFileName = "")
        {
            if (String.IsNullOrEmpty(bundleFileName))
            {
                ICommandRegistry commandRegistry = PublicInterface.Get<ICommandRegistry>();
                ISaveDocumentCommand saveDocumentCommand = commandRegistry.CreateCommand<ISaveDocumentCommand>();
                // Overwrite is allowed only when a file already exists at the target path.
                saveDocumentCommand.Overwrite = File.Exists(FilePath);
                saveDocumentCommand.DocumentId = Document.DocumentId;
                saveDocumentCommand.FilePath = FilePath;
                saveDocumentCommand.ProjectAssetTypeId = ProjectAssetTypeId;
                CommandSequence.Execute(saveDocumentCommand);
                // A successful save refreshes the dirty and read-only state, moves the file to the
                // front of the recent list and removes the render files.
                if (saveDocumentCommand.QuerySuccess())
                {
                    NotifyDirtyStateChanged();
                    OnPropertyChanged("IsReadOnly");
                    AddDocumenttoRecentList(FilePath);
                    CleanupRenderFiles();
                    return true;
                }
            }
            else
            {
                IAchiveRestoreModel achiveModel = PublicInterface.Get<IAchiveRestoreModel>();
                var bundleCreated = achiveModel.CreateBundle(Document.DocumentId, bundleFileName);
                if (!bundleCreated)
                {
                    // A bundle that was not created still returns true, so no save error is shown.
                    return true;
                }

                IAssetDbImport importer = PublicInterface.Get<IAssetDbImport>();
                if (importer != null)
                {
                    DbFileRecord importedRecord = null;
                    ImportInfo info = new ImportInfo();
                    String displayName = Path.GetFileName( bundleFileName );
                    if( String.IsNullOrEmpty(displayName) )
                    {
                        return false;
                    }
                    info.DisplayName = displayName;
                    bool result = false;
                    if (!String.IsNullOrEmpty(info.DisplayName))
                    {
                        result = importer.ImportFile(bundleFileName, true, info,
                                                     ref importedRecord);
                    }
                    return result;
                }
            }
            // False is reached when the save command fails or when the bundle branch has no
            // importer.
            return false;
        }

        /// <summary>
        /// Playback is paused before saving, and the metadata is written into the sequence first so
        /// it is stored with the document.
        /// </summary>
        protected bool SaveProjectCore()
        {
            if (TimelineModel.TimelinePlayer.State == PlayerStates.Playing)
            {
                TimelineModel.TimelinePlayer.Pause();
            }

            // store metadata in sequence
            TimelineModel.SequenceMetaDataStore();

            return ExecuteSaveProject();
        }

        /// <summary>
        /// The original document is left unchanged in both cases. The copy's sequence receives the
        /// timeline metadata before being saved or bundled.
        /// </summary>
        protected bool SaveAsProjectCore(string bundleFileName)
        {
            IDocumentManager documentManager = PublicInterface.Get<IDocumentManager>();
            if (documentManager == null)
            {
                return false;
            }

            // Save As works on a copy of the document. For a plain project, the copy replaces the
            // current document and is then saved. For a bundle, the copy is only bundled and the
            // editor stays on the original.
            uint CopyID = documentManager.CopyDocument(Document.DocumentId);
            IDocument copyDocument = documentManager.GetDocument(CopyID);
            ISequence sequence = GetSequence(copyDocument);

            TimelineModel.StoreMetadata(sequence);

            if (String.IsNullOrEmpty(bundleFileName))
            {
                // Make the timeline use the document copy. Simply change the current document file path and save it.
                copyDocument.Refresh();
                // The sequence is fetched again after Refresh, so SetDocumentAndSequence works on
                // the refreshed copy.
                sequence = GetSequence(copyDocument);
                SetDocumentAndSequence(copyDocument, sequence);
                return ExecuteSaveProject();
            }

            return ExecuteSaveProject(bundleFileName);
        }

        /// <summary>
        /// Both overloads show the same save error when the handler returns false.
        /// </summary>
        protected void SaveProjectErrorHandler(Func<String, bool> saveProjectHandler, String bundleFileName)
        {
            if (!saveProjectHandler(bundleFileName))
            {

                BraverenMessageBox.Show(StringTranslator.GetString("MNS.MovieEditor.SaveMovieErrorText"),
                                                StringTranslator.GetString("MNS.MovieEditor.SaveMovieErrorCaption"),
                                                MessageBoxButton.OK,
                                                System.Windows.MessageBoxImage.Hand);
            }
        }

        protected void SaveProjectErrorHandler(Func<bool> saveProjectHandler)
        {
            if (!saveProjectHandler())
            {

                BraverenMessageBox.Show(StringTranslator.GetString("MNS.MovieEditor.SaveMovieErrorText"),
                                                StringTranslator.GetString("MNS.MovieEditor.SaveMovieErrorCaption"),
                                                MessageBoxButton.OK,
                                                System.Windows.MessageBoxImage.Hand);
            }
        }
        #region private functions
        /// <summary>
        /// Removes the active timeline player's render files; nothing happens when there is no
        /// active preview.
        /// </summary>
        protected virtual void CleanupRenderFiles()
        {
            if (ActiveTimelinePreviewModel != null)
            {
                ActiveTimelinePreviewModel.Player.CleanupRenderFiles();
            }
        }

        /// <summary>
        /// Asset type under which saved projects are recorded; virtual so derived editors can save
        /// other project types.
        /// </summary>
        protected virtual UInt32 ProjectAssetTypeId
        {
            get { return AssetDbHelper.GetTypeId("MovieProject"); }
        }

        /// <summary>
        /// The name is mirrored into the active timeline preview so the player shows the same
        /// title.
        /// </summary>
        public override string Name
        {
            get => base.Name;
            set
            {
                base.Name = value;
                if (ActiveTimelinePreviewModel != null)
                {
                    ActiveTimelinePreviewModel.Name = value;
                }
            }
        }

        /// <summary>
        /// Priority: the sub-movie name for DoNotSave editors, then the file name of FilePath, then
        /// the new-movie name.
        /// </summary>
        protected virtual void SetName()
        {
            string name = StringTranslator.GetString("MNS.Newmovie");
            if (DoNotSave)
            {
                name = StringTranslator.GetString("MNS.SubMovie");
            }
            else if (!String.IsNullOrEmpty(FilePath))
            {
                name = Path.GetFileName(FilePath);
            }
            Name = name;
        }
        /// <summary>
        /// False when there is no path or the file does not exist on disk. Otherwise the file's
        /// directory is compared with the temp documents folder, case-insensitively.
        /// </summary>
        private bool IsProjectInTempFolder
        {
            get
            {
                if (String.IsNullOrEmpty(FilePath))
                {
                    return false;
                }

                IFolderSettingsInspectorControlPanelModel folderSettings =
                    PublicInterface.Get<IFolderSettingsInspectorControlPanelModel>();
                string fileName = FilePath;
                string directory = Path.GetDirectoryName(fileName);
                // GetDirectoryName is applied to the temp folder setting as well, so a setting
                // that ends with a separator compares equal to the file's directory.
                string tempDocumentsFolder = Path.GetDirectoryName(folderSettings.TempDocumentsFolder);

                return (File.Exists(fileName) && !String.IsNullOrEmpty(directory) &&  directory.Equals(tempDocumentsFolder, StringComparison.InvariantCultureIgnoreCase));
            }
        }

        /// <summary>
        /// Example: for a two-part extension such as ".a.b", "movie.a.b" matches, while "movie.b"
        /// does not.
        /// </summary>
        private static bool HasFileExtendedExtension(string fileName, string inputExtension)
        {
            string name = Path.GetFileName(fileName);
            if (String.IsNullOrEmpty(name) || String.IsNullOrEmpty(inputExtension)) return false;
            // The name must end with the whole extension (case-insensitive), for example a bundle
            // extension. A single Path.GetExtension part would not be enough.
            return name.EndsWith(@"" + inputExtension, true, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Only the last extension is replaced. For example, "clip.a.b" with ".c" becomes
        /// "clip.a.c" in the same directory, because GetFileNameWithoutExtension removes ".b" only.
        /// </summary>
        private static string CorrectExtension(string fileName, string extension)
        {
            string directory = Path.GetDirectoryName(fileName);
            string name = Path.GetFileName(fileName);
            // An empty name or extension gives an empty string, not a path.
            if (String.IsNullOrEmpty(name) || String.IsNullOrEmpty(extension)) return "";

            if (!HasFileExtendedExtension(name, extension))
            {
                string corrected = Path.GetFileNameWithoutExtension(fileName);
                corrected = Path.Combine(directory, corrected + extension);
                return corrected;
            }

            return fileName;
        }

        /// <summary>
        /// The preference is an extension string; a bundle extension preselects the second dialog
        /// filter. Cancelling the dialog returns false, while every path that saves returns true
        /// and shows its own error when saving fails.
        /// </summary>
        private bool SaveProjectToNewLocation(object preference)
        {
            if (DoNotSave)
            {
                return true;
            }

            //
            // Create dialog for asking for the project file name
            //
            IFolderSettingsInspectorControlPanelModel settings =
                PublicInterface.Get<IFolderSettingsInspectorControlPanelModel>();

            string inputExtension = preference as string;

            int inputFilterIdx = 1;
            if (!String.IsNullOrEmpty(inputExtension))
            {
                if (inputExtension.Equals(ProjectFileTypes.ProjectBundleExt, StringComparison.InvariantCultureIgnoreCase))
                {
                    inputFilterIdx = 2;
                }
            }
            else
            {
                inputExtension = ProjectFileTypes.ProjectExt;
            }

            // The suggested name is the current file name with the expected extension.
            string fileName = Path.GetFileName(FilePath);
            if (!HasFileExtendedExtension(fileName, inputExtension))
            {
                fileName = CorrectExtension(fileName, inputExtension);
            }

            string documentFolder = GetDocumentsFolder(settings);

            // Filter 1 is the project type and filter 2 the bundle type. AddExtension is off
            // because the extension is corrected after the dialog.
            SaveFileDialog aDialog = new SaveFileDialog()
            {
                Filter = String.Format(@"{0}|*{1}", ProjectName, ProjectFileTypes.ProjectExt) + "|" + String.Format(@"{0}|*{1}", StringTranslator.GetString(@"ElromexTools.ProjectBundle.FileExtFilterName"), ProjectFileTypes.ProjectBundleExt),
                OverwritePrompt = true,
                InitialDirectory = documentFolder,
                AddExtension = false,
                FileName = fileName,
                FilterIndex = inputFilterIdx
            };
            // Keyboard focus is saved before the modal WinForms dialog and restored afterwards.
            IInputElement inputElement = Keyboard.FocusedElement;

            DialogResult res = aDialog.ShowDialog();

            Keyboard.Focus(inputElement);

            if (res != DialogResult.OK)
            {
                return false;
            }

            // The extension comes from the filter the user picked, so the typed name is corrected
            // to match it.
            fileName = CorrectExtension(aDialog.FileName, GetProjectFileExtensionWhPrefix((aDialog.FilterIndex == 2) ? ProjectFileTypes.ProjectBundleExt : ProjectFileTypes.ProjectExt));

            string dir = Path.GetDirectoryName(fileName);
            string ext = Path.GetExtension(fileName);

            // The chosen directory becomes the new movie documents folder and is saved at once.
            SetDocumentsFolder(settings, dir);
            if (settings != null)
            {
                settings.SaveChanges();
            }

            // Save bundle
            if (!String.IsNullOrEmpty(fileName) 
                && !String.IsNullOrEmpty(ext) 
                && ext.Equals(ProjectFileTypes.ProjectBundleExt, StringComparison.InvariantCultureIgnoreCase))
            {

                // Bundles are written from a copy, so FilePath and the editor name stay as they
                // were.
                SaveProjectErrorHandler(SaveAsProjectCore, fileName);
                return true;
            }

            // Save project
            if (!String.IsNullOrEmpty(fileName))
            {
                // From here on, FilePath names the chosen project file, and SetName at the end
                // shows it.
                FilePath = fileName;
            }

            // A plain save is done when the chosen path is the document's own. Any other path goes
            // through the copying Save As.
            if (!String.IsNullOrEmpty(Document.FileName) && Document.FileName.Equals(FilePath, StringComparison.InvariantCultureIgnoreCase))
                SaveProjectErrorHandler(SaveProjectCore);
            else
                SaveProjectErrorHandler(SaveAsProjectCore, "");

            SetName();
            return true;
        }

        /// <summary>
        /// Resolves the movie documents folder, falling back to the default folder, and creates it
        /// if needed. An empty string is returned when there are no settings.
        /// </summary>
        protected virtual string GetDocumentsFolder(IFolderSettingsInspectorControlPanelModel settings)
        {
            if (settings == null)
            {
                return String.Empty;
            }

            string documentsFolder = settings.MovieDocumentsFolder;
            string defaultFolder = settings.DefaultDocumentsFolder;
            return GetOrCreateDocumentsFolder(documentsFolder, defaultFolder);
        }

        /// <summary>
        /// Example: with the movie folder on a drive that is not ready, the default folder is used
        /// instead and created if it is missing.
        /// </summary>
        protected string GetOrCreateDocumentsFolder(string directory, string defaultDir)
        {
            // The default folder is used when the configured folder's drive is not ready. The
            // chosen folder is created if it does not exist.
            System.IO.DriveInfo driveInfo = new System.IO.DriveInfo(System.IO.Directory.GetDirectoryRoot(directory));
            string tempDir = defaultDir;
            if (driveInfo.IsReady)
            {
                tempDir = directory;
            }

            return EnsureDirectory(tempDir);
        }

        private string EnsureDirectory(string currentFolder)
        {
            if (!Directory.Exists(currentFolder))
            {
                Directory.CreateDirectory(currentFolder);
            }
            return currentFolder;
        }

        /// <summary>
        /// Virtual so derived editors can store their chosen folder under a different setting.
        /// </summary>
        protected virtual void SetDocumentsFolder(IFolderSettingsInspectorControlPanelModel settings, string documentFolder)
        {
            if (settings != null)
                settings.MovieDocumentsFolder = documentFolder;
        }

        protected virtual string ProjectName
        {
            get { return StringTranslator.GetString("MNS.FilterASM"); }
        }

        /// <summary>
        /// The prefix from ProjectFileTypes is put in front of the extension before the name is
        /// corrected.
        /// </summary>
        protected virtual string GetProjectFileExtensionWhPrefix(string extension)
        {
            return (ProjectFileTypes.ProjectExtPrefix + extension);
        }
        #endregion

        #region Commands
        /// <summary>
        /// Returns IsActive, so the main-menu commands can only run in the active editor.
        /// </summary>
        private bool CaxExecuteShowMainMenu(object param)
        {
            return IsActive;
        }

        ModelCommand _saveCommand;
        public ICommand SaveCommand
        {
            get { return _saveCommand; }
        }

        private void ExecuteSave(object parameter)
        {
            Save();
        }

        ModelCommand _saveAsCommand;
        public ICommand SaveAsCommand
        {
            get { return _saveAsCommand; }
        }

        private void ExecuteSaveAs(object parameter)
        {
            SaveProjectToNewLocation(parameter);
        }

        ModelCommand _closeCommand;
        public ICommand CloseCommand
        {
            get { return _closeCommand; }
        }

        /// <summary>
        /// Closing runs the factory's new-movie command instead of closing the editor directly;
        /// nothing happens if that command is null.
        /// </summary>
        private void ExecuteClose(object parameter)
        {
            ICommand aCommand = GetNewCommand();
            if (aCommand != null)
            {
                aCommand.Execute(null);
            }
        }

        /// <summary>
        /// Virtual so derived editors can supply their own new command.
        /// </summary>
        virtual protected ICommand GetNewCommand()
        {
            ICommand aCommand = MovieEditorModelFactory.NewCommand;
            return aCommand;
        }

        private void CancelCommandExecute(object parameter)
        {
            CancelAndClose();
        }

        private void OkCommandExecute(object parameter)
        {
            SaveAndClose(false);
        }

        ModelCommand _createDiscFromMovieCommand;
        public ICommand CreateDiscFromMovieCommand
        {
            get { return _createDiscFromMovieCommand; }
        }
        /// <summary>
        /// An IDbObject parameter becomes the disc menu; any other parameter gives a null menu. A
        /// desktop and a sequence are both required.
        /// </summary>
        private void ExecuteCreateDiscFromMovieCommand(object parameter)
        {
            IDesktop desktop = PublicInterface.Get<IDesktop>();
            if (desktop != null)
            {
                if (Sequence != null)
                {
					ICreateDVDFromSequence m = ClassTypeImplementingInterface.CreateInstance<ICreateDVDFromSequence>();
					m.Sequence = Sequence;
					m.InsertMenu = parameter as IDbObject;
					desktop.OpenNewEditor(m, @"DVD", false, null, false, null);
                }
            }
        }

        ModelCommand _exportCommand;
        public ICommand ExportCommand
        {
            get { return _exportCommand; }
        }
        /// <summary>
        /// Opens the export tool on the current document, when that tool is available.
        /// </summary>
        private void ExecuteExport(object parameter)
        {
            IExportTool exportTool = PublicInterface.Get<IExportTool>();
            if (exportTool != null)
            {
                exportTool.Open(Document);
            }
        }

        ModelCommand _toggleTrimCommand;
        public ICommand ToggleTrimCommand
        {
            get { return _toggleTrimCommand; }
        }
        /// <summary>
        /// Trim mode is toggled on the timeline, and IsTrimMode here follows through the timeline's
        /// property notification.
        /// </summary>
        private void ToggleTrimCommandExecute(object parameter)
        {
            _timelineModel.ToggleTrimModeCommand.Execute(null);
        }

        ModelCommand _insertToTimelineCommand;
        public ICommand InsertToTimelineCommand
        {
            get { return _insertToTimelineCommand; }
        }

        /// <summary>
        /// Each read builds a new data object, so CanExecuteInsertToTimeline builds one on every
        /// evaluation.
        /// </summary>
        protected System.Windows.IDataObject SourcePlayerData
        {
            get
            {
                // This clipboard is used for drag/drop operations
                var data = new System.Windows.DataObject();
                GetSourcePlayerData(data);
                return data;
            }
        }

        /// <summary>
        /// Puts the source clip into the data object as a database object list, trying its guid
        /// first and then a virtual record for that guid. The insert hint is set even when no clip
        /// was found.
        /// </summary>
        public void GetSourcePlayerData(System.Windows.IDataObject targetDataObject)
        {
            List<IDbObject> data = new List<IDbObject>();

            if (SourcePreviewModel != null && SourcePreviewModel.Clip != null)
            {
                IAssetDbQuery dbQuery = PublicInterface.Get<IAssetDbQuery>();
                if (dbQuery != null)
                {
                    IDbObject dbObject = dbQuery.GetDbObject(_sourcePreviewModel.ClipGuid);
                    if (dbObject != null)
                    {
                        data.Add(dbObject);
                    }
                    else
                    {
                        DbRecord virtualRecord = dbQuery.GetVirtualRecord(dbQuery.VirtualIdForGuid(_sourcePreviewModel.ClipGuid));
                        if (virtualRecord != null)
                        {
                            dbObject = dbQuery.GetDbObject(virtualRecord.Id);
                            if (dbObject != null)
                            {
                                data.Add(dbObject);
                            }
                        }
                    }
                }
            }

            if (data.Count != 0) 
            {
                targetDataObject.SetData(DragDropFormats.DbObjectList, data);
            }
            targetDataObject.SetData(DragDropFormats.InsertClipHint, InsertClipHint);
        }

        /// <summary>
        /// Hint put into the data object with the source clip or transition.
        /// </summary>
        private static String InsertClipHint = @"UseSourceMarkInMarkOut";

        /// <summary>
        /// The timeline player is resumed first, so it can follow the insert, and then the source
        /// clip is inserted.
        /// </summary>
        protected virtual void ExecuteInsertToTimeline(object parameter)
        {
            if (ActiveTimelinePreviewModel != null)
            {
                ActiveTimelinePreviewModel.Resume();
            }
            InsertToTimeline(SourcePlayerData);
        }

        bool _isInsertedNewObject;
        MTime _scrubberPosBeforeInsert;
        /// <summary>
        /// Inserts at the scrubber on the main track through DoEditActionHandleErrors, unlike
        /// InsertMediaToTimeline and ExecuteSendToTimeline, which call DoEditAction.
        /// </summary>
        private void InsertToTimeline(object insertObject)
        {
            if (ActiveTimelinePreviewModel != null)
                ActiveTimelinePreviewModel.SetSeekMonitor(eSeekMonitor.SM_SeekAudio);
            _timelineModel.DoEditActionHandleErrors(EditActions.clipInsert,
                                                   EditActionType.doIt,
                                                   new MovieEditorComponents.EditActionParameterClipInsert(TimelineModel.Sequence.GetMainTrackIndex(), insertObject, TimelineModel.ScrubberTime, false, false, false));
         }

        /// <summary>
        /// False without a timeline or sequence; otherwise the result of simulating the same insert
        /// that ExecuteInsertToTimeline would perform.
        /// </summary>
        virtual protected bool CanExecuteInsertToTimeline(object parameter)
        {
            bool retVal = false;
            if (TimelineModel != null && TimelineModel.Sequence != null)
            {
                retVal = _timelineModel.CanDoEditAction(EditActions.clipInsert,
                                                   EditActionType.doIt,
                                                   new MovieEditorComponents.EditActionParameterClipInsert(TimelineModel.Sequence.GetMainTrackIndex(), SourcePlayerData, TimelineModel.ScrubberTime, false, false, false)).CanDo;
            }

            return retVal;
        }

        /// <summary>
        /// Both views take mark in, mark out and source category from the source preview when
        /// inserting, so a source preview model is required.
        /// </summary>
        private void OnGetMarkInMarkOut(out MTime markIn, out MTime markOut, out SourceCategories sourceCategory)
        {
            markIn = SourcePreviewModel.MarkIn;
            markOut = SourcePreviewModel.MarkOut;
            sourceCategory = SourcePreviewModel.SourceCategoryMode;
        }

        /// <summary>
        /// The single transition is packed like a source clip and inserted through
        /// InsertToTimeline.
        /// </summary>
        private void OnBrowserTransitionItemAction(IDbObject dbObject, object tag, IMediaLibraryModel libraryModel)
        {
            // This clipboard is used for drag/drop operations
            var data = new System.Windows.DataObject();

            List<IDbObject> dbObjects = new List<IDbObject>();
            dbObjects.Add(dbObject);

            data.SetData(DragDropFormats.DbObjectList, dbObjects);
            data.SetData(DragDropFormats.InsertClipHint, InsertClipHint);

            InsertToTimeline(data);
        }

        /// <summary>
        /// Inserts the library's whole selection, not only the item the action was invoked on.
        /// </summary>
        private void OnBrowserItemAction(IDbObject dbObject, object tag, IMediaLibraryModel libraryModel)
        {
            if (ActiveTimelinePreviewModel != null)
                ActiveTimelinePreviewModel.SetSeekMonitor(eSeekMonitor.SM_SeekAudio);

            _timelineModel.DoEditActionHandleErrors(EditActions.clipInsert,
                                                    EditActionType.doIt,
                                                    new MovieEditorComponents.EditActionParameterClipInsert(TimelineModel.Sequence.GetMainTrackIndex(), 
                                                                                                            libraryModel.SelectedDbObjects, TimelineModel.ScrubberTime, false, false, false));
        }


        /// <summary>
        /// For a sub-record whose clip in and out points can be read, the search is limited to that
        /// range; otherwise the whole object is searched.
        /// </summary>
        private void OnFindMediaActionCallBack(IDbObject dbObject, object tag, IMediaLibraryModel libraryModel)
        {
            if (libraryModel != null && dbObject != null)
            {
                EditActionParameterBase parameter;
                DbSubRecord dbSubRecord = dbObject.Record as DbSubRecord;
                MTime clipInPoint = MTime.Unassigned;
                MTime clipOutPoint = MTime.Unassigned;

                if (dbSubRecord != null && libraryModel.GetSubRecordClipInOut(dbSubRecord, out clipInPoint, out clipOutPoint))
                {
                    parameter = new MovieEditorComponents.EditActionParameterFindMedia(dbObject, clipInPoint, clipOutPoint);
                }
                else
                {
                    parameter = new MovieEditorComponents.EditActionParameterFindMedia(dbObject);
                }
                _timelineModel.DoEditAction(EditActions.findMedia, EditActionType.doIt, parameter);
            }
        }

        /// <summary>
        /// Returns an empty list for unused media, so the dynamic item shows no entry.
        /// </summary>
        private List<ItemAction> OnFindMediaAction(IDbObject dbObject, ItemAction action)
        {
            List<Braveren.NGStudio.Api.ItemAction> actions = new List<ItemAction>();

            if (dbObject != null && dbObject.Record != null && _browserModel.LibraryModel.IsMediaUsed(dbObject.Record))
            {
                ItemAction findInTimelineAction = new ItemAction();
                findInTimelineAction.Label = (string)Application.Current.FindResource("FindMediaInTimeline_String");
                findInTimelineAction.ActionCallback = OnFindMediaActionCallBack;
                actions.Add(findInTimelineAction);
            }
            return actions;
        }

        ModelCommand _sendToTimelineCommand;
        public ICommand SendToTimelineCommand
        {
            get { return _sendToTimelineCommand; }
        }

        /// <summary>
        /// Inserts the browser's current selection at the scrubber on the main track.
        /// </summary>
        protected virtual void ExecuteSendToTimeline(object parameter)
        {
            if (ActiveTimelinePreviewModel != null)
                ActiveTimelinePreviewModel.SetSeekMonitor(eSeekMonitor.SM_SeekAudio);
            _timelineModel.DoEditAction(EditActions.clipInsert,
                                        EditActionType.doIt,
                                        new MovieEditorComponents.EditActionParameterClipInsert(TimelineModel.Sequence.GetMainTrackIndex(), _browserModel.LibraryModel.SelectedDbObjects, TimelineModel.ScrubberTime, false, false, false));
        }

        ModelCommand _toggleDualModeCommand;
        public ICommand ToggleDualModeCommand
        {
            get { return _toggleDualModeCommand; }
        }

        private void ExecuteToggleDualModeCommand(object parameter)
        {
            IsDualMode = !IsDualMode;
        }

        ModelCommand _createSnapshotCommand;
        public ICommand CreateSnapshotCommand
        {
            get { return _createSnapshotCommand; }
        }

        /// <summary>
        /// Example: FilePath ".../Movie1.x" gives base "Movie1", and the name becomes
        /// SnapshotPath/Movie1_&lt;SnapshotFileDefaultName&gt;.&lt;format&gt;, made unique by
        /// FileUtil.AutonameFile. Nothing is queued without a snapshot path or a document.
        /// </summary>
        private void ExecuteCreateSnapshotCommand(object Parameter)
        {
            IImporterControlPanelModel snapshotSettings = PublicInterface.Get<IImporterControlPanelModel>();
            if (snapshotSettings == null || String.IsNullOrEmpty(snapshotSettings.SnapshotPath))
            {
                return;
            }

            // Use the current filename if the file has been given a name before, else autoname
            string snapshotBasename;
            if (Document == null)
            {
                return;
            }

            snapshotBasename = FilePath;
            if (String.IsNullOrEmpty(snapshotBasename))
                snapshotBasename = Document.FileName;

            if (String.IsNullOrEmpty(snapshotBasename))
                snapshotBasename = GetAutoNamedFilePath();

            snapshotBasename = Path.GetFileNameWithoutExtension(snapshotBasename);

            string snapshotFormat = snapshotSettings.SnapshotFormat;
            // The 3D snapshot format is used whenever the timeline's stereoscopic type is not the
            // default.
            if (_timelineModel.VideoFormat.StereoscopicType != default(StereoscopicType))
            {
                snapshotFormat = snapshotSettings.Snapshot3DFormat;
            }

            string fileName = Path.Combine(snapshotSettings.SnapshotPath,
                                                 snapshotBasename + @"_" + snapshotSettings.SnapshotFileDefaultName + @"." + snapshotFormat);

            snapshotBasename = FileUtil.AutonameFile(fileName);
            _snapshotDetailsList.Add(new SnapshotDetails(snapshotBasename, _timelineModel.ScrubberTime));

            // While the timeline plays, the snapshot is only queued. The IsPlaying handler takes
            // it when playback stops.
            if (!ActiveTimelinePreviewModel.IsPlaying)
            {
                CreateSnapshot();
            }
        }

        /// <summary>
        /// Takes every queued snapshot, imports each successful one as its own single-file job and
        /// then clears the queue. It returns false, leaving the queue as it is, when there is no
        /// sequence id, no snapshot service or no import service.
        /// </summary>
        private bool CreateSnapshot()
        {
            // The current view filter is read before importing. If it already shows the latest
            // collection, no new collection is started.
            bool newLatestImportCollection = !IsCurrentViewFilterIsLatestCollection();

            Braveren.TaltaNia.ISequenceToSnapshot sequenceToSnapshot = PublicInterface.Get<Braveren.TaltaNia.ISequenceToSnapshot>();
            if ((SequenceId == null) || (sequenceToSnapshot == null))
            {
                return false;
            }

            foreach (SnapshotDetails snapshotDetails in _snapshotDetailsList)
            {
                bool ok = sequenceToSnapshot.CreateSnapshot(SequenceId, snapshotDetails.Position, snapshotDetails.FileName);
                if (ok)
                {
                    IMediaImportAccess myMediaImportAccess = PublicInterface.Get<IMediaImportAccess>();
                    if (myMediaImportAccess == null)
                    {
                        return false;
                    }

                    MediaImportJobSummary jobSummary = new MediaImportJobSummary();
                    jobSummary.TotalFileCount = 1;
                    jobSummary.KeepLatestImportCollection = _keepLatestImportCollection;
                    jobSummary.AddToLatestImportCollection = true;
                    jobSummary.NewLatestImportCollection = newLatestImportCollection;
                    myMediaImportAccess.BeginJob(jobSummary);

                    myMediaImportAccess.PrepareFileImport(snapshotDetails.FileName, null);

                    try
                    {
                        // A MediaImportException is ignored, and the job is still ended so the
                        // import service is not left with an open job.
                        myMediaImportAccess.ImportFile(null);
                    }
                    catch (MediaImportException)
                    {
                    }

                    myMediaImportAccess.EndJob();
                    // Once one snapshot has been imported, later imports keep the latest-import
                    // collection instead of replacing it.
                    _keepLatestImportCollection = true;
                }
                // Only the first snapshot of a batch may start a new latest-import collection.
                // Later snapshots are added to that same collection.
                newLatestImportCollection = false;
            }

            _snapshotDetailsList.Clear();

            return true;
        }

        ModelCommand _ViewerModeToggleCommand;
        public ICommand ViewerModeToggleCommand
        {
            get { return _ViewerModeToggleCommand; }
        }

        /// <summary>
        /// Toggles between the source and timeline viewers and asks the timeline to take focus.
        /// </summary>
        private void ExecuteViewerModeToggle(object parameter)
        {
            _timelineModel.DoFocusOnTimeline = true;
            ViewerMode = (ViewerMode == MovieEditorComponents.PlayerBarViewModes.Source) ? MovieEditorComponents.PlayerBarViewModes.Timeline : MovieEditorComponents.PlayerBarViewModes.Source;
        }

        /// <summary>
        /// Dual mode as it was before trim mode turned it on; read when trim mode is left.
        /// </summary>
        bool _dualModeBeforeTrimModeOn;
        public IList<IDbObject> BrowserSelectedDbObjects
        {
            get
            {
                if (_browserModel == null)
                    return null;
                return _browserModel.LibraryModel.SelectedDbObjects;
            }
        }

        /// <summary>
        /// In trim mode the four jump values trim by one step or by ten steps to either side;
        /// otherwise they go to the previous or next edit, or to the home or end position. Other
        /// values do nothing, and true is returned in every case.
        /// </summary>
        private bool OnExecuteJump(int Jump)
        {
            if (IsTrimMode)
            {
                switch (Jump)
                {
                    case -1: _timelineModel.TrimLeftCommand.Execute(null); break;
                    case -2: _timelineModel.Trim10LeftCommand.Execute(null); break;
                    case 1: _timelineModel.TrimRightCommand.Execute(null); break;
                    case 2: _timelineModel.Trim10RightCommand.Execute(null); break;
                }
            }
            else
            {
                switch (Jump)
                {
                    case -1:
                        _timelineModel.GotoPreviousEditCommand.Execute(null); break;
                    case -2:
                        _timelineModel.GotoHomeCommand.Execute(null); break;

                    case 1: _timelineModel.GotoNextEditCommand.Execute(null); break;
                    case 2: _timelineModel.GotoEndCommand.Execute(null); break;
                }
            }
            return true;
        }


        private void OnTransportGetStartEnd(ref MTime start, ref MTime end, ref bool isLoop)
        {
            // In loop or trim mode, playback covers a window of 3 around the focus position, with
            // the start clamped at 0. For example, a focus of 2 gives a window from 0 to 5.
            // Outside trim mode, a set range or selection replaces that window, and with neither
            // the whole sequence is used.
            if (isLoop || _timelineModel.IsTrimMode)
            {
                AdjustPlayerTrimMode();
                double pPosition = _timelineModel.ScrubberTime;
                if (_timelineModel.IsTrimMode)
                {
                    pPosition = Sequence.GetTrimFocusPosition();
                    isLoop = true;
                }

                // The start is clamped so the window never begins before time 0.
                start = (MTime)Math.Max(pPosition - 3, 0);
                end = (MTime)pPosition + 3;

                if (_timelineModel.IsTrimMode)
                {
                    // During trim, a scrubber outside the loop window is moved back to the trim
                    // focus so playback stays around the trim point.
                    if (_timelineModel.ScrubberTime <= start || _timelineModel.ScrubberTime >= end)
                    {
                        _timelineModel.ScrubberTime = pPosition;
                    }
                }

                if (_timelineModel.IsTrimMode)
                {
                    return;
                }

                MTime rangeStart;
                MTime rangeEnd;
                // This part runs only for loop playback outside trim mode: a set range wins, then
                // the selection, then the whole timeline.
                bool found = _timelineModel.GetRange(out rangeStart, out rangeEnd);

                if (found)
                {
                    start = rangeStart;
                    end = rangeEnd;
                    return;
                }

                MTime selectionStart;
                MTime selectionEnd;
                bool selFound = _timelineModel.GetSelectionStartEnd(out selectionStart, out selectionEnd);
                if (selFound)
                {
                    start = selectionStart;
                    end = selectionEnd;
                    return;
                }

                start = _timelineModel.TimelineStart;
                end = _timelineModel.SequenceEnd;

                return;
            }


            // For normal playback the end is one frame past the sequence end, so the last frame is
            // included. An empty sequence plays to TimelineEnd instead.
            start = _timelineModel.ScrubberTime;
            if (_timelineModel.SequenceEnd <= 0)
            {
                end = _timelineModel.TimelineEnd;
                return;
            }
            else
            {
                end = _timelineModel.GetCurrentSequenceEnd();
            }

            MTime frameLength = _timelineModel.VideoFormat.FrameLength;
            if (frameLength.IsAssigned)
            {
                end += _timelineModel.VideoFormat.FrameLength;
            }
        }

        /// <summary>
        /// With KeepExistingTrimPoints, the new point is added to the existing ones through
        /// TrimSelectType.Add; otherwise the plain form of the parameter is used.
        /// </summary>
        private void OnTrimEditorSetTrimPoint(object sender, SetTrimPointEventArgs e)
        {
            if (_timelineModel != null)
            {
                EditActionParameterBase parameterBase = e.KeepExistingTrimPoints ?
                    new MovieEditorComponents.EditActionParameterSetTrimPoint(e.Position, e.TrackIndex, false, true, TrimSelectType.Add)
                    :
                    new MovieEditorComponents.EditActionParameterSetTrimPoint(e.Position, e.TrackIndex, false, true);

            _timelineModel.DoEditAction(EditActions.setTrimPoint, EditActionType.doIt, parameterBase);
            }
        }

        /// <summary>
        /// Trim edits from the trim editor reach the timeline with the action type the editor
        /// chose.
        /// </summary>
        private void OnTrimEditorDoTrim(object sender, DoTrimEventArgs e)
        {
            if (_timelineModel != null)
            {
                _timelineModel.DoEditAction(EditActions.clipTrim, e.ActionType, new MovieEditorComponents.EditActionParameterTrim(e.TrimmedTime, null, e.FocusPosition, e.TrackIndex));
            }
        }


        /// <summary>
        /// Picks the trim editor or the plain timeline preview as the active timeline preview, and
        /// connects the trim editor's callbacks only while it is the active one.
        /// </summary>
        private void SwitchActiveTimelinePreviewModel()
        {
            bool trimMode = IsTrimMode && IsDualMode && TrimEditorModel != null;

            ActiveTimelinePreviewModel = trimMode ? (IGenericPreviewModel)TrimEditorModel : TimelinePreviewModel;

            if (trimMode)
            {
                // The trim editor works against the version protected when trim mode was entered.
                TrimEditorModel.Activate(Sequence, _trimReferenceDocVersion);
                TrimEditorModel.OnSetTrimPoint = OnTrimEditorSetTrimPoint;
                TrimEditorModel.OnDoTrim = OnTrimEditorDoTrim;
            }
            else
            {
                if (TrimEditorModel != null)
                {
                    TrimEditorModel.OnSetTrimPoint = null;
                    TrimEditorModel.OnDoTrim = null;
                }
            }
        }

        /// <summary>
        /// The baseline version used by Dirty, and the document version protected while trim mode
        /// is on.
        /// </summary>
        UInt32 _initialDocumentVersion;
        uint _trimReferenceDocVersion;



        /// <summary>
        /// A document must be present when this changes, since the version protection is applied to
        /// it. Entering trim mode with Feature0000000111 also forces dual mode on and remembers the
        /// earlier dual state.
        /// </summary>
        public bool IsTrimMode
        {
            get => _isTrimMode;
            set
            {
				if (_isTrimMode != value)
                {
					_isTrimMode = value;

					// Leaving or re-entering trim mode first releases the protected reference
					// version and purges the versions created since, so trim history does not
					// build up.
					if (_trimReferenceDocVersion != UInt32.MaxValue)
					{
						Document.SetVersionProtection (_trimReferenceDocVersion, false);
						Document.PurgeBetween (_trimReferenceDocVersion, Document.DocumentVersion);
					}

					// On entering trim, the previous version is protected and kept as the trim
					// reference. On leaving, MaxValue marks that no reference exists.
					_trimReferenceDocVersion = _isTrimMode ? Document.GetPreviousVersion () : UInt32.MaxValue;

					if (_trimReferenceDocVersion != UInt32.MaxValue)
					{
						Document.SetVersionProtection (_trimReferenceDocVersion, true);
					}

					OnPropertyChanged("IsTrimMode");

                    if (this.IsFeatureEnabled[PixieFeatureenum.Feature0000000111.ToString()])
                    {
                        if (_isTrimMode)
                        {
                            _dualModeBeforeTrimModeOn = IsDualMode;
                            IsDualMode = _isTrimMode;
                        }
                        else
                        {
                            // When trim mode is switched off, the dual mode that was active before
                            // trim is restored only if dual mode is still on. If dual mode was
                            // turned off during trim, it stays off.
                            IsDualMode = ! IsDualMode ? IsDualMode : _dualModeBeforeTrimModeOn;
                        }
                    }

					if (ActiveTimelinePreviewModel != null)
					{
						ActiveTimelinePreviewModel.IsTrimMode = _isTrimMode;
					}

					// This runs last so the active preview is chosen from the updated trim and
					// dual flags: the trim editor only when both are on and it exists.
					SwitchActiveTimelinePreviewModel();
				}
            }
        }

        /// <summary>
        /// When another editor becomes current, playback in this editor's viewers stops.
        /// </summary>
        private void OnDesktopPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == @"CurrentEditor")
            {
                //a different editor got activated. switch desktop state
                if (this != (sender as IDesktop).CurrentEditor)
                {
                    StopActiveViewers();
                }
            }
        }

        /// <summary>
        /// Any activated desktop feature makes both views rebuild their display.
        /// </summary>
        private void OnDesktopFeatureActivated(uint featureId)
        {
            if (StorylineModel != null)
            {
                StorylineModel.RefreshView();
            }

            if (TimelineModel != null)
            {
                TimelineModel.RefreshView();
            }
        }

        bool _isActiveChanging = false;
        /// <summary>
        /// Leaving full screen on both previews happens on every change, whether the editor is
        /// activated or deactivated.
        /// </summary>
        public override bool IsActive
        {
            get
            {
                return base.IsActive;
            }
            set
            {
                // The flag is set while activation changes, so selection handling can tell these
                // updates apart from user selections.
                _isActiveChanging = true;

                base.IsActive = value;
                if (SourcePreviewModel != null && SourcePreviewModel.IsFullScreen)
                {
                    SourcePreviewModel.IsFullScreen = false;
                }
                if (ActiveTimelinePreviewModel != null && ActiveTimelinePreviewModel.IsFullScreen) {
                    ActiveTimelinePreviewModel.IsFullScreen = false;
                }

                ISettings settings = PublicInterface.Get<ISettings>();
                if (value)
                {
                    if (settings != null)
                    {
                        // The recent transitions are loaded from settings on activation and
                        // written back on deactivation.
                        _recentTransitionCollection = settings.ReadObjectBin<IList<uint>>("Timeline", "RecentTransitionCollection", new List<uint>());
                    }

                    // Activation resumes the viewers, refreshes the main-menu commands, reloads
                    // the source selection if the source viewer is active, and refreshes both
                    // views.
                    SuspendClosed = false;

                    this._saveCommand.OnCanExecuteChanged();
                    this._saveAsCommand.OnCanExecuteChanged();
                    this._exportCommand.OnCanExecuteChanged();
                    this._closeCommand.OnCanExecuteChanged();
                    if (_activeViewers.Contains(MovieEditorComponents.PlayerBarViewModes.Source))
                    {
                        SetSourceViewer(false);
                    }

                    if (StorylineModel != null)
                    {
                        StorylineModel.RefreshView();
                    }

                    if (TimelineModel != null)
                    {
                        TimelineModel.RefreshView();
                    }
                }
                else
                {
                    // The viewers stay suspended while another editor is active.
                    SuspendClosed = true;
                    if (settings != null)
                    {
                        settings.WriteObjectBin("Timeline", "RecentTransitionCollection", this.OnGetRecentTransitionCollection());
                    }
                }

                _isActiveChanging = false;
            }
        }

        /// <summary>
        /// Simulated inserts are ignored. For a real insert, the clip, its track and the sequence
        /// are offered to the editor manager, and the first matching editor opens if its factory
        /// accepts the clip.
        /// </summary>
        private void OnTimelineClipInserted(object sender, ClipInsertedEventArgs e)
        {
            if (e.IsSimulating)
            {
                return;
            }

            ITrack track = Sequence.GetTrack(e.TrackIndex);
            if (track != null)
            {
                IEditorModelManager emm = PublicInterface.Get<IEditorModelManager>();
                ObjectsInDocument dataToEdit =
                    new ObjectsInDocument(TimelineModel.Document, new[] {e.ClipId, track.ObjectId, Sequence.ObjectId}, MTime.Unassigned);
                IList<IEditorModelFactory> matchingEditors = emm.GetMatchingEditors(dataToEdit, null);
                if (matchingEditors != null && matchingEditors.Count > 0)
                {
                    // The hint tells the matching editor whether this clip came from
                    // InsertNewObject.
                    string hint = _isInsertedNewObject ? @"InsertedNewObject" : String.Empty;

                    if (matchingEditors[0].CanOpenWhenAdded(track.GetClip(e.ClipIndex), hint))
                    {
                        TimelineModel.OpenObjectEditor(dataToEdit, hint);
                        e.Handled = true;
                    }
                }
            }
        }

        #endregion

        #region INestedObjectEditorHost
        /// <summary>
        /// The host name shown to nested editors is the editor's current name.
        /// </summary>
        public string HostName
        {
            get { return Name; }
        }
        
        /// <summary>
        /// Opens a nested editor for the data with a browser context navigator. When a timeline
        /// exists, the shutdown hook clears the inserted-object marker. Returns false without a
        /// manager or a matching editor.
        /// </summary>
        public bool OpenObjectEditor(object objData, string hint)
        {
            IEditorModelManager emm = PublicInterface.Get<IEditorModelManager>();
            if (emm != null)
            {
                var eModel = emm.GetEditorModel(objData, hint, null);
                if (eModel == null)
                {
                    return false;
                }
                
                IModel contextModel = _browserModel.CreateContextNavigator();
                eModel.SetContextNavigationModel(contextModel, true);
                if(!eModel.IsInitialized)
                    eModel.Initialize(new MVCInfo());
                if (TimelineModel != null)
                {
                    ((IModel)eModel).ShuttingDown += OnEditorShuttingDown;
                }
                AddNestedEditorModel(eModel);

                return true;
            }

            return false;
        }

        /// <summary>
        /// The handler removes itself, so each nested editor clears the marker once.
        /// </summary>
        void OnEditorShuttingDown(object sender, ModelShuttingDownEventArgs e)
        {
            ((sender as IEditorModel) as IModel).ShuttingDown -= OnEditorShuttingDown;
            _isInsertedNewObject = false;
        }

        /// <summary>
        /// Delegated to the timeline's host implementation; unassigned without a timeline.
        /// </summary>
        public MTime GetSuggestedDuration()
        {
            if (TimelineModel != null)
            {
                return ((INestedObjectEditorHost)TimelineModel).GetSuggestedDuration();
            }

            return MTime.Unassigned;
        }

        /// <summary>
        /// The viewer is switched to the timeline, and the scrubber position is kept before the
        /// insert. The insert result is stored in _isInsertedNewObject, which decides whether a
        /// cancelled nested editor undoes it.
        /// </summary>
        public bool InsertNewObject(object objData)
        {
            if (TimelineModel != null)
            {
                if (ViewerMode == MovieEditorComponents.PlayerBarViewModes.Source)
                {
                    ViewerMode = MovieEditorComponents.PlayerBarViewModes.Timeline;
                }
                if (ActiveTimelinePreviewModel != null)
                    ActiveTimelinePreviewModel.SetSeekMonitor(eSeekMonitor.SM_SeekAudio);

                // The scrubber position is kept so that a cancelled nested editor can restore it.
                _scrubberPosBeforeInsert = _timelineModel.ScrubberTime;
                _isInsertedNewObject = ((INestedObjectEditorHost)TimelineModel).InsertNewObject(objData);
                return _isInsertedNewObject;
            }

            return false;
        }

        #endregion

        #region Save Metadata in the sequence

        #region MetaData
        /// <summary>
        /// Tag under which the editor state is stored in the sequence's metadata.
        /// </summary>
        protected const string MOVIEEDITORMETADATATAG = @"MovieEditorMetadata";
        
        /// <summary>
        /// Reads the navigation mode and optional height from the sequence's metadata, or from
        /// settings when the sequence has none. Nothing is changed without a sequence or a
        /// document.
        /// </summary>
        protected virtual void RestoreMetadata()
        {
            if (Sequence == null || Document == null)
            {
                return;
            }

            IObjectSnapshot sequenceObj = Document.GetObject(Sequence.ObjectId);
            if (sequenceObj != null)
            {
                String metaDataString = sequenceObj.GetMetadata(MOVIEEDITORMETADATATAG);
                if (metaDataString != null)
                {
                    ValuePropertyBag metadataBag = CreateMetaDataBag();
                    metadataBag.XMLMerge(metaDataString);

                    // The NavigationMode property is expected to be present whenever metadata
                    // exists. The height is optional.
                    NavigationMode = ((ValueProperty<string>)(metadataBag.GetProperty("NavigationMode") as ValuePropertyString)).Value;
                    ValuePropertyBase navigationHeightProperty = metadataBag.GetProperty("NavigationHeight");
                    if (navigationHeightProperty is ValuePropertyDouble)
                    {
                        NavigationHeight = ((ValueProperty<double>)(navigationHeightProperty as ValuePropertyDouble)).Value;
                    }
                    else
                    {
                        NavigationHeight = Double.NaN;
                    }
                }
                else
                {
                    // A sequence without editor metadata takes its navigation state from settings.
                    LoadNavigationSettings();
                }
            }
        }

        /// <summary>
        /// Command form of StoreMetadata for bindings; it takes no parameter into account.
        /// </summary>
        public ModelCommand StoreMetadataCommand { get; protected set; }
        protected void StoreMetadataExec(object param)
        {
            StoreMetadata();
        }

        /// <summary>
        /// Writes the current navigation state into the sequence through a metadata command on the
        /// command sequence. It is skipped while metadata is being restored.
        /// </summary>
        protected void StoreMetadata()
        {

            if (Sequence == null || _isInitializingMetadata)
            {
                return;
            }

            ValuePropertyBag metadataBag = CreateMetaDataBag();

            var metadataCmd = CreateCommand<Braveren.TaltaNia.Commands.IObjectSetMetadataCommand>();
            metadataCmd.Metadata = metadataBag.XMLValueTree;
            metadataCmd.SetObject(Sequence.ObjectId);
            ResDebug.wPrintf(RD.User, RD.EditAction, "MovieEditorModel::StoreMetadata(" + metadataBag.XMLValueTree + ")\n");
            // A failed metadata store is ignored so that it cannot interrupt editing.
            try { CommandSequence.Execute(metadataCmd); } catch { }
        }

        /// <summary>
        /// The result is a bag tagged MOVIEEDITORMETADATATAG that wraps one "MovieEditorModel" bag.
        /// It always holds NavigationMode and holds NavigationHeight only when the height is not
        /// NaN.
        /// </summary>
        protected virtual ValuePropertyBag CreateMetaDataBag()
        {
            ValuePropertyBag metaData1 = new ValuePropertyBag(@"MovieEditorModel");
            ValuePropertyString navigationMode = new ValuePropertyString("NavigationMode", @"Navigation Mode", @"Hint");

            navigationMode.Value = NavigationMode;

            metaData1.AddProperty(navigationMode);
            // A NaN height is left out of the metadata, so restoring it gives NaN again.
            if (!Double.IsNaN(NavigationHeight))
            {
                ValuePropertyDouble navigationHeight = new ValuePropertyDouble("NavigationHeight");
                navigationHeight.Value = NavigationHeight;
                metaData1.AddProperty(navigationHeight);
            }

            ValuePropertyBag m = new ValuePropertyBag(MOVIEEDITORMETADATATAG);
            m.Add(metaData1);
            return m;
        }
        #endregion
        #endregion

        /// <summary>
        /// Created on first use with the "MovieToolbarVisibleItems" key and then reused; derived
        /// editors can override it.
        /// </summary>
        public virtual ToolBarVisibleItemsCollection ToolBarVisibleItems
        {
            get
            {
                if (_toolBarVisibleItems == null)
                {
                    _toolBarVisibleItems = new ToolBarVisibleItemsCollection(@"MovieToolbarVisibleItems");
                }
                return _toolBarVisibleItems;
            }
        }

        protected ToolBarVisibleItemsCollection _toolBarVisibleItems;

        /// <summary>
        /// Explicit interface member that exposes the inherited feature lookup to IFeatureService
        /// callers.
        /// </summary>
        IPixieHelper IFeatureService.IsFeatureEnabled
        {
            get { return this.IsFeatureEnabled; }
        }
    }
}
