/*
 * Runs a smart project as an abstract WPF model. It owns a collection document with two
 * sub-collections (video and pictures in slot 0, audio in slot 1) and mirrors that document into
 * VideoList, AudioList, the selections, the status text and the output state. It also drives a
 * transformer service that turns the collection into an output document. Most edits go through
 * CommandHelper into the document; its Changed event is queued on the UI dispatcher, refreshed and
 * parsed back into model state by ParseDocumentChanges. InitModel must follow Initialize, and
 * document-change parsing waits until it has set ModelState to Inited. Preview, editor and export
 * actions call StartTransformation, which subscribes to the service for one run and reports the
 * outcome through TransformationFinished; subclasses supply the mode, target type, media filter
 * and rejection message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.IO;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.LocalizationTools;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;
using Braveren.TaltaNia.Commands.Sequence;
using VideoStandard = Braveren.NGStudio.ElromexTools.VideoStandard;
namespace Braveren.NGStudio.EditorComponents.Smart
{
    /// <summary>
    /// Holds one project document at a time: InitModel creates it, and CloseSmartDocument and
    /// Shutdown release its id. It also acts as host for nested object editors and as a
    /// context-navigation source, so clip editors can be opened from it and navigation can ask
    /// which object is active.
    /// </summary>
    public abstract class SmartModel : Braveren.AppFramework.WPF.Model, ISmartModel, INestedObjectEditorHost, IContextNavigationModel
    {
        /// <summary>
        /// Signature used by SendNotifyPropertyChanged to marshal a single property name onto the
        /// UI dispatcher.
        /// </summary>
        private delegate void NotifyPropertyChangedDelegate(string arg);
        /// <summary>
        /// Signature used by OnDocument_Changed to queue OnDocumentChangedUIThread; the document
        /// goes in as the first argument and the event args as the second.
        /// </summary>
        protected delegate void OnDocumentChangedDelegate(Braveren.TaltaNia.IDocument Document, DocumentChangedEventArgs changedArgs);
        
        /// <summary>
        /// Extension appended to the default project name when GetAutoNamedFilePath builds the
        /// temporary document path.
        /// </summary>
        public static readonly string SmartFileType = ".AXP";        
        /// <summary>
        /// Fallback name used when the translated name lookup in the constructor returns null or
        /// empty.
        /// </summary>
        private const string DefaultSmartProjectName = "New Smart Project";
        /// <summary>
        /// Number of sub-collections InitSmartCollection asks for in each new collection document;
        /// the two index constants below address them and must stay below this count.
        /// </summary>
        private const uint SUB_COLLECTION_COUNT = 2;
        /// <summary>
        /// Slot of the video and picture sub-collection inside the root collection, read by
        /// VideoCollection.
        /// </summary>
        private const uint VIDEO_COLLECTION_INDEX = 0;
        /// <summary>
        /// Slot of the audio sub-collection, read by AudioCollection.
        /// </summary>
        private const uint AUDIO_COLLECTION_INDEX = 1;

        /// <summary>
        /// Shared comparer that lets SetVideoList and SetAudioList detect an unchanged list and
        /// keep the existing MediaItem instances.
        /// </summary>
        private static IEqualityComparer<MediaItem> MediaItemComparer = new MediaItemEqualityComparer();

        /// <summary>
        /// Localized texts are resolved once per instance at construction; these two are the idle
        /// messages SetDefaultInfoText picks according to Mode.
        /// </summary>
        public readonly string SmartSlideText = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Smart.Info.SmartSlideText");
        public readonly string SmartMovieText = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Smart.Info.SmartMovieText");
        /// <summary>
        /// Message templates chosen by the transformer's MessageId in UpdateUserInfo; those passed
        /// to String.Format take durations or counts from the message parameters.
        /// </summary>
        public readonly string TransformerMessage00 = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Smart.Info.TransformerMessage00");
        public readonly string TransformerMessage01 = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Smart.Info.TransformerMessage01");
        public readonly string TransformerMessage02 = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Smart.Info.TransformerMessage02");
        public readonly string TransformerMessage03 = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Smart.Info.TransformerMessage03");
        public readonly string TransformerMessage04 = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Smart.Info.TransformerMessage04");
        public readonly string TransformerMessage05 = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Smart.Info.TransformerMessage05");
        public readonly string TransformerMessage06 = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Smart.Info.TransformerMessage06");
        public readonly string TransformerMessage07 = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Smart.Info.TransformerMessage07");
        public readonly string TransformerMessage08 = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Smart.Info.TransformerMessage08");
        public readonly string TransformerMessage09 = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Smart.Info.TransformerMessage09");
        public readonly string TransformerMessage10 = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Smart.Info.TransformerMessage10");
        /// <summary>
        /// Shown instead of any template when a message parameter from the transformer is null or
        /// empty.
        /// </summary>
        public readonly string TransformerAdjustmentErrorInfo = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Smart.Info.TransformerAdjustmentErrorInfo");

        /// <summary>
        /// Brushes are looked up in application resources when the model is constructed, so
        /// Application.Current must exist and hold these keys, or FindResource throws.
        /// UpdateUserInfo uses Stop when the project cannot be transformed, Attention when it can,
        /// and Go for ready-to-go messages.
        /// </summary>
        public readonly Brush DefaultInfoTextBrush = (Brush)Application.Current.FindResource("Skin02_DefaultInfoText_Brush");
        public readonly Brush StopInfoTextBrush = (Brush)Application.Current.FindResource("Skin02_StopInfoText_Brush");
        public readonly Brush AttentionInfoTextBrush = (Brush)Application.Current.FindResource("Skin02_AttentionInfoText_Brush");
        public readonly Brush GoInfoTextBrush = (Brush)Application.Current.FindResource("Skin02_GoInfoText_Brush");

        /// <summary>
        /// Upper bound in milliseconds that OnDocumentChangedUIThread waits for ModelState to reach
        /// Inited. With the 200 ms step the thread sleeps at most ten times before it gives up
        /// without parsing the refreshed changes.
        /// </summary>
        private int _sleepLimit = 2000;
        /// <summary>
        /// Polling step for that wait, in milliseconds between checks of ModelState.
        /// </summary>
        private int _sleepCheckInterval = 200;




        #region Fields

        /// <summary>
        /// Backing fields for the status line; their setters notify through
        /// SendNotifyPropertyChanged.
        /// </summary>
        private string _infoText;
        private Brush _infoBrush;

        /// <summary>
        /// Id of the last transformed output document. Null means there is no output, and assigning
        /// a value through OutputDocumentId marks the output Ready.
        /// </summary>
        private uint? _outputDocumentId = null;
        /// <summary>
        /// Id of the collection document from the document manager; CloseSmartDocument resets it to
        /// 0.
        /// </summary>
        private uint _documentId = 0;
        /// <summary>
        /// Current collection document. InitSmartCollection hooks its Changed event and unhooks it
        /// before creating a replacement.
        /// </summary>
        private IDocument _document = null;

        /// <summary>
        /// Command sequence bound to the document's context. Editors opened by SendToEditor receive
        /// it, and settings edits are ignored while it is null.
        /// </summary>
        private ICommandSequence _comSequence;
        private ICommandRegistry _comRegistry = null;

        /// <summary>
        /// Fetched lazily by IsFeatureEnabled.
        /// </summary>
        private IPixieHelper _isFeatureEnabled;

        /// <summary>
        /// Last output format reported back from the collection. Only SetVideoSettings writes it;
        /// the VideoSettings setter does not.
        /// </summary>
        private VideoFormat _videoSettings;
        /// <summary>
        /// Cleared when the project is reset, when the video collection is empty on activation, or
        /// when the format falls back to default. UpdateVideoList re-derives the format from a new
        /// first clip only while this is false.
        /// </summary>
        private bool _isVideoSettingsDefined;

        /// <summary>
        /// Transformer saved by SaveLastTheme. Empty means RestoreLastTheme leaves the service's
        /// current transformer as it is.
        /// </summary>
        private OperatorId _lastUsedTheme = OperatorId.Empty;

        /// <summary>
        /// Base name for new temporary project files, set in the constructor.
        /// </summary>
        private string _defaultName;
        #endregion Fields

        #region Events

        /// <summary>
        /// Raised with null event args after each parsed batch of document changes.
        /// </summary>
        public event EventHandler DocumentChanged;

        /// <summary>
        /// Raised once the work has been handed to the transformer service, not when the run
        /// completes.
        /// </summary>
        public event EventHandler TransformationStarted;
        /// <summary>
        /// Raised with Success at once when the output is already Ready; otherwise raised when the
        /// service finishes, fails or is cancelled.
        /// </summary>
        public event EventHandler<TransformationResultEventArgs> TransformationFinished;

        /// <summary>
        /// Passes the changed objects and a view state to listeners; RefreshView sends null changes
        /// with refreshall.
        /// </summary>
        public event Action<IEnumerable<ObjectChangedInfo>, ViewChangeStates> ViewRefreshEvent;

        #endregion Events
        #region Constructor

        /// <summary>
        /// The commands must exist before HasMinumumAsset or IsOutputEnabled is set, because those
        /// setters raise CanExecuteChanged on four of them.
        /// </summary>
        public SmartModel()
        {
            // CommandHelper receives this model and carries out the document edits, such as
            // adding, moving and deleting clips and changing theme, format and parameters.
            CommandHelper = new CommandHelper(this);

            OpenPreviewCommand = new ModelCommand(ExecuteOpenPreviewCommand, CanOpenPreviewCommand);
            OpenEditorCommand = new ModelCommand(ExecuteOpenEditorCommand, CanOpenEditorCommand);
            OpenExportCommand = new ModelCommand(ExecuteOpenExportCommand, CanOpenExportCommand);
            SaveCommand = new ModelCommand(ExecuteSaveCommand, CanSaveCommand);
            DeleteMediaCommand = new ModelCommand(ExecuteDeleteMediaCommand, CanDeleteMediaCommand);

            SelectAllMediaCommand = new ModelCommand(ExecuteSelectAllMediaCommand, CanSelectAllMediaCommand);
            SelectAllAudioCommand = new ModelCommand(ExecuteSelectAllAudioCommand, CanSelectAllAudioCommand);

            ClearContentCommand = new ModelCommand(ExecuteClearContentCommand, CanClearContentCommand);

            // Falls back to the built-in name when no translation exists.
            _defaultName = StringTranslator.GetString("Desktop.NewSmartProjectName");
            if (string.IsNullOrEmpty(_defaultName))
            {
                _defaultName = DefaultSmartProjectName;
            }
        }
        #endregion Constructor

        /// <summary>
        /// Creates the two selection models and registers them as nested models before base
        /// initialization. The state stays NeedInit until InitModel runs, so document changes
        /// arriving in between wait in OnDocumentChangedUIThread.
        /// </summary>
        public override void Initialize(MVCInfo info)
        {
            _selectionVideoModel = new SelectionModel<uint>();
            AddNestedModel(_selectionVideoModel);

            _selectionAudioModel = new SelectionModel<uint>();
            AddNestedModel(_selectionAudioModel);

            ModelState = ModelStates.NeedInit;

            base.Initialize(info);           
        }

        /// <summary>
        /// Gate for document-change handling: OnDocumentChangedUIThread polls it until it is
        /// Inited.
        /// </summary>
        public ModelStates ModelState { get; set; }
        /// <summary>
        /// Mode of the concrete subclass. The info text, the duration display and the drop messages
        /// branch on SmartSlide versus SmartMovie.
        /// </summary>
        public abstract BarTool.Mode Mode { get; }

        /// <summary>
        /// Sets the service's target type for this mode. It is called before the current
        /// transformer is set and before the themes are enumerated.
        /// </summary>
        public abstract void InitTransformerTargetType();

        /// <summary>
        /// Decides whether an asset-database object belongs in the video and picture list for this
        /// mode. Drop handling and media separation both use it.
        /// </summary>
        public abstract bool GraphicFitWithMode(IDbObject dbObject);

        /// <summary>
        /// Message shown when a drop is rejected and the SmartSlide-specific message does not
        /// apply.
        /// </summary>
        public abstract string GetWrongSourcesMessage();
                
        #region Properties

        /// <summary>
        /// Status-line text. Its notification is marshalled synchronously to the UI dispatcher and
        /// is skipped when no dispatcher is set.
        /// </summary>
        public string InfoText
        {
            get { return _infoText; }
            set
            {
                _infoText = value;
                SendNotifyPropertyChanged("InfoText");
            }
        }

        public Brush InfoBrush
        {
            get { return _infoBrush; }
            set
            {
                _infoBrush = value;
                SendNotifyPropertyChanged("InfoBrush");
            }
        }

        /// <summary>
        /// Wraps document edits for this model; created once in the constructor.
        /// </summary>
        private CommandHelper CommandHelper { get; set; }

        /// <summary>
        /// Returns action that runs on "Out" to "Editor".
        /// </summary>
        public OutAction LastOutAction { get; set; }

        /// <summary>
        /// Resets the status line to the idle message for the current mode, using the default
        /// brush. Any mode other than SmartSlide gets the movie text.
        /// </summary>
        public void SetDefaultInfoText()
        {
            InfoBrush = DefaultInfoTextBrush;

            if (Mode == BarTool.Mode.SmartSlide)
                InfoText = SmartSlideText;
            else
                InfoText = SmartMovieText;
        }

        /// <summary>
        /// Assigning a value sets OutputDocumentState to Ready and notifies. Assigning null changes
        /// neither, so callers such as UpdateTheme and UpdateMedia reset the state themselves.
        /// </summary>
        public uint? OutputDocumentId
        {
            get
            {
                return _outputDocumentId;
            }
            set
            {
                _outputDocumentId = value;
                if (_outputDocumentId.HasValue)
                {
                    OutputDocumentState = SmartDocumetState.Ready;
                    SendNotifyPropertyChanged("OutputDocument");
                }
            }
        }


        /// <summary>
        /// Exposes the document's command sequence to code in this assembly; null until InitModel
        /// has run.
        /// </summary>
        internal ICommandSequence ComSequence
        {
            get
            {
                return _comSequence;
            }
        }


        internal ICommandRegistry ComRegistry
        {
            get { return _comRegistry; }
        }

        /// <summary>
        /// Root collection of the current document, read fresh from the document's root object on
        /// each access.
        /// </summary>
        internal ISmartCollection SmartCollection
        {
            get
            {
                return _document.GetObject(_document.RootObjectId).As<ISmartCollection>();
            }
        }

        /// <summary>
        /// Sub-collection in slot 0 of the root. Callers such as UpdateVideoList and Activate check
        /// it for null.
        /// </summary>
        internal ISmartCollection VideoCollection
        {
            get
            {
                return SmartCollection.GetObject(VIDEO_COLLECTION_INDEX).As<ISmartCollection>();
            }
        }

        /// <summary>
        /// Sub-collection in slot 1 of the root, holding the audio clips.
        /// </summary>
        internal ISmartCollection AudioCollection
        {
            get
            {
                return SmartCollection.GetObject(AUDIO_COLLECTION_INDEX).As<ISmartCollection>();
            }
        }

        /// <summary>
        /// The setter raises its notification under the name IsVideoFormatDefined.
        /// </summary>
        public bool IsVideoSettingsDefined
        {
            get
            {
                return _isVideoSettingsDefined;
            }

            set
            {
                _isVideoSettingsDefined = value;
                OnPropertyChanged("IsVideoFormatDefined");
            }
        }

        /// <summary>
        /// Reads the cached format. Writing skips formats with any of the four key fields missing;
        /// otherwise it queues the change on the document through ChangeVideoSettings. The getter
        /// keeps the old value until ParseDocumentChanges sees a differing format in the collection
        /// and calls SetVideoSettings.
        /// </summary>
        public VideoFormat VideoSettings
        {
            get
            {
                return _videoSettings;
            }

            set
            {
                // Without a collection there is no document to write into.
                if (SmartCollection == null)
                    return;

                if (!IsVideoFormatEmpty(value))
                {
                    ChangeVideoSettings(value);
                }
            }
        }

        /// <summary>
        /// True once the video list holds at least one item; audio alone is not enough.
        /// </summary>
        public bool IsTransformationPossible
        {
            get
            {
                return VideoList.Count > 0;
            }
        }
        #endregion Properties

        #region Public methods

        /// <summary>
        /// Starts a fresh project. Selections and the theme index are reset, the transformer
        /// service is fetched before InitThemes needs it, and a new settings bag and collection
        /// document are created before the first theme is selected. ModelState becomes Inited last,
        /// which releases any document-change handling that is waiting for it.
        /// </summary>
        public void InitModel()
        {
            _selectionVideoModel.ClearSelectedItems();
            _selectionAudioModel.ClearSelectedItems();
            _themeCurrentIndex = 0;
            _outputDocumentId = null;
            // Fetched again on each call; the theme, transformation and info code all dereference
            // this field.
            _transformerService = PublicInterface.Get<ITransformerService>();

            // The handlers come off the previous bag before it is replaced, so that bag stops
            // forwarding edits into this model.
            if (_settingsBag != null)
            {
                _settingsBag.BagChanged -= this.BagChanged;
                _settingsBag.DefaultPropertyCreated -= this.BagDefaultPropertyCreated;
            }

            _settingsBag = new OperatorPropertyBag();
            _settingsBag.BagChanged += this.BagChanged;
            _settingsBag.DefaultPropertyCreated += this.BagDefaultPropertyCreated;
            // Detaches the old document's Changed handler, then creates the new document and its
            // command sequence.
            InitSmartCollection();

            // No output exists yet for the new document.
            OutputDocumentState = SmartDocumetState.NotReady;
            InitThemes();
            if (ThemeItems.Count > 0)
            {
                // Setting the index only issues a select-theme command. The stored index changes
                // when a resulting document change is parsed and reaches SetTheme.
                ThemeCurrentIndex = 0;
            }
            else
            {
                Dbg.Write(DbgLevel.Warning, "Smart model", "We have not any transformers.");
            }

            // Any feature activation on the desktop triggers a full RefreshView; Shutdown removes
            // this handler.
            IDesktop desktop = PublicInterface.Get<IDesktop>();
            if (desktop != null)
            {
                desktop.FeatureActivated += OnDesktopFeatureActivated;
            }

            // Releases OnDocumentChangedUIThread, which waits for this state before it parses
            // changes.
            ModelState = ModelStates.Inited;
            IsEnableUI = true;
        }

        /// <summary>
        /// Handles the action from the toolbar.
        /// </summary>
        /// <param name="outAction">Action from the bartool.</param>
        public void ExecBarToolAction(OutAction outAction, IBaseClip clip)
        {
            // The action is recorded even when none of the cases below runs anything.
            this.LastOutAction = outAction;
            BarToolActionEventArgs args = new BarToolActionEventArgs(clip, this.LastOutAction);

            switch (outAction)
            {
                // Preview, Editor and Export start the same transformation and differ only in the
                // LastOutAction recorded above. Nothing starts while the project is Empty.
                case OutAction.Preview:
                case OutAction.Editor:
                case OutAction.Export:
                    if (this.OutputDocumentState != SmartDocumetState.Empty)
                    {
                        StartTransformation();
                    }
                    break;

                // Save writes the collection document back under its own file name without
                // transforming it.
                case OutAction.Save:
                    SaveSmartDocument();
                    break;
            }
        }

        /// <summary>
        /// Closes the current collection document through the document manager and resets the id to
        /// 0.
        /// </summary>
        public void CloseSmartDocument()
        {
            IDocumentManager documentManager = PublicInterface.Get<IDocumentManager>();
            documentManager.CloseDocument(_documentId);
            _documentId = 0;
        }

        /// <summary>
        /// Closes the document and detaches the desktop handler added by InitModel before base
        /// shutdown.
        /// </summary>
        public override bool Shutdown()
        {
            this.CloseSmartDocument();

            IDesktop desktop = PublicInterface.Get<IDesktop>();
            if (desktop != null)
            {
                desktop.FeatureActivated -= OnDesktopFeatureActivated;
            }

            return base.Shutdown();
        }

        /// <summary>
        /// Issues a select-theme command for the theme at the current index, then points the
        /// service at that theme unless the service already uses it. ThemeCurrentIndex must be
        /// within ThemeItems.
        /// </summary>
        public void ChangeSmartModel()
        {
            CommandHelper.SelectTheme(ThemeItems[ThemeCurrentIndex].ID);

            if (_transformerService.CurrentTransformer == CurrentTheme.ID)
                return;

            // The target type is set before the transformer, the same order RestoreLastTheme uses.
            InitTransformerTargetType();
            _transformerService.CurrentTransformer = CurrentTheme.ID;
        }

        /// <summary>
        /// Sets the service's target engine to the unmanaged smart engine while this model is
        /// active; Deactivate sets it back to empty.
        /// </summary>
        public void Activate()
        {
            _transformerService.TargetEngine = SmartGeneratorDefines.UnmanagedEngineGuid;

            // An empty or missing video collection lets the next first clip define the output
            // format again.
            if (VideoCollection == null || VideoCollection.Count == 0)
            {
                IsVideoSettingsDefined = false;
            }
        }

        /// <summary>
        /// Clears both the engine and the current transformer on the shared service.
        /// </summary>
        public void Deactivate()
        {
            _transformerService.TargetEngine = Guid.Empty;
            _transformerService.CurrentTransformer = OperatorId.Empty;
        }

        /// <summary>
        /// Remembers the service's current transformer for RestoreLastTheme.
        /// </summary>
        public void SaveLastTheme()
        {
            _lastUsedTheme = _transformerService.CurrentTransformer;
        }

        /// <summary>
        /// Sets the engine and target type again before restoring the saved transformer. If nothing
        /// was saved, the service keeps whatever transformer it has.
        /// </summary>
        public void RestoreLastTheme()
        {
            _transformerService.TargetEngine = SmartGeneratorDefines.UnmanagedEngineGuid;
            InitTransformerTargetType();
            if (_lastUsedTheme != OperatorId.Empty)
            {
                _transformerService.CurrentTransformer = _lastUsedTheme;
            }
        }

        /// <summary>
        /// Writes the target type straight to the transformer service.
        /// </summary>
        public void SetTargetType(Guid targetId)
        {
            _transformerService.TargetType = targetId;
        }

        /// <summary>
        /// Clears the other list's selection so that only one kind of item stays selected, then
        /// opens an editor only when exactly one item of the requested kind is selected.
        /// isJustAdded is false, so the factory's add-time check is skipped.
        /// </summary>
        public void TryToEditMediaSource(bool isAudio)
        {
            if (isAudio)
            {
                ClearVideoSelection();
            }
            else
            {
                ClearAudioSelection();
            }
            IBaseClip clip = GetFirstSelectedClipObject(isAudio);
            if (clip != null)
            {
                SendToEditor(clip, false);
            }
        }

        /// <summary>
        /// Raises ViewRefreshEvent when there are listeners.
        /// </summary>
        private void OnRefreshView(IEnumerable<ObjectChangedInfo> changedInfos, ViewChangeStates changeState)
        {
            if (this.ViewRefreshEvent != null)
            {
                this.ViewRefreshEvent(changedInfos, changeState);
            }
        }

        /// <summary>
        /// Refreshes the smart model. Needs for the EditorModel to communicate with the ImageTransformation ListView to refresh.
        /// </summary>
        public void RefreshView()
        {
            // Rebuilds both lists from the collection with no change info, which also clears both
            // selections, and then asks views to redraw everything.
            Refresh(false);
            this.OnRefreshView(null, ViewChangeStates.refreshall);
        }

        #endregion Public methods

        #region Private Methods



        /// <summary>
        /// Every activated feature id triggers the same full refresh.
        /// </summary>
        private void OnDesktopFeatureActivated(uint featureId)
        {
            RefreshView();
        }

        /// <summary>
        /// Returns null unless exactly one item is selected, so two selected items give null just
        /// as none do.
        /// </summary>
        private IBaseClip GetFirstSelectedClipObject(bool isAudio)
        {
            IBaseClip resultClip = null;
            if (!isAudio)
            {
                if (SelectedVideoItems.Count == 1)
                {
                    resultClip = GetClipObjectByIndex(SelectedVideoItems[0], isAudio);
                }
            }
            else
            {
                if (SelectedAudioItems.Count == 1)
                {
                    resultClip = GetClipObjectByIndex(SelectedAudioItems[0], isAudio);
                }
            }
            return resultClip;
        }

        /// <summary>
        /// Clip indices are positions in the sub-collection, as stored in the selection models.
        /// </summary>
        private IBaseClip GetClipObjectByIndex(uint clipIndex, bool isAudio)
        {
            IBaseClip resultClip = null;
            if (!isAudio)
            {
                resultClip = VideoCollection.GetObject(clipIndex).As<IBaseClip>();
            }
            else
            {
                resultClip = AudioCollection.GetObject(clipIndex).As<IBaseClip>();
            }
            return resultClip;
        }

        /// <summary>
        /// Builds the temp folder path plus the default name and .AXP, lets FileUtil.AutonameFile
        /// derive a name from it, and keeps only that result's file name inside the temp folder.
        /// Returns null if the folder settings panel is not registered.
        /// </summary>
        private string GetAutoNamedFilePath()
        {
            IFolderSettingsInspectorControlPanelModel folderSettingsInspectorControlPanelModel = PublicInterface.Get<IFolderSettingsInspectorControlPanelModel>();
            if (folderSettingsInspectorControlPanelModel == null)
            {
                return null;
            }
            string tmpPath = Path.Combine(folderSettingsInspectorControlPanelModel.TempDocumentsFolder, _defaultName + SmartFileType);
            tmpPath = Path.Combine(folderSettingsInspectorControlPanelModel.TempDocumentsFolder, Path.GetFileName(Braveren.AppFramework.FileUtil.AutonameFile(tmpPath)));
            return tmpPath;
        }

        /// <summary>
        /// Replaces the document. It detaches the old Changed handler, creates a collection
        /// document with two sub-collections at the auto-named path, hooks Changed, and fetches the
        /// command registry.
        /// </summary>
        private void InitSmartCollection()
        {
            if (_document != null)
            {
                _document.Changed -= OnDocument_Changed;
            }
            IDocumentManager docManager = PublicInterface.Get<IDocumentManager>();
            _documentId = docManager.NewSmartCollectionDocument(SUB_COLLECTION_COUNT, GetAutoNamedFilePath());
            _document = docManager.GetDocument(_documentId);
            _document.Changed += OnDocument_Changed;

            // A new sequence is created on each new document's context, so ComSequence always
            // belongs to the current _document.
            ICommandSequenceManager csManager = PublicInterface.Get<ICommandSequenceManager>();
            _comSequence = csManager.CreateCommandSequence(_document.Context, "SmartCollection Sequence");
            _comRegistry = PublicInterface.Get<ICommandRegistry>();
        }

        /// <summary>
        /// Event handler function for docuemnt changed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDocument_Changed(object sender, DocumentChangedEventArgs e)
        {
            // Events from any other document, or arriving before UiDispatcher is set, are dropped.
            // Accepted ones are queued at Send priority, and this handler returns without waiting
            // for them.
            IDocument document = sender as IDocument;
            if (_document != null && _document == document && UiDispatcher != null)
            {
                UiDispatcher.BeginInvoke(DispatcherPriority.Send, new OnDocumentChangedDelegate(OnDocumentChangedUIThread), document, new object[] { e });
            }
        }

        /// <summary>
        /// Runs on the UI thread for each queued change of the current document. It pulls the
        /// pending changes with Document.Refresh, waits for InitModel to finish, parses the changes
        /// into model state, and finally notifies views with the same change list.
        /// </summary>
        private void OnDocumentChangedUIThread(IDocument Document, DocumentChangedEventArgs changedArgs)
        {
            // Notifications are handled in every output state, so an Empty project is rebuilt as
            // soon as new media arrives.
            if (Document == null)
            {
                return;
            }
            if (changedArgs != null)
            {
                Dbg.Write(DbgLevel.General, "OnDocumentChangedUIThread", changedArgs.ChangeType.ToString());
            }
            // An empty change list ends handling without a view refresh.
            IList<ObjectChangedInfo> changes = Document.Refresh();
            if (changes.Count == 0)
            {
                // nothing changed
                return;
            }
            // Blocks the UI thread in 200 ms sleeps for up to 2000 ms in total. sleepTotal goes 0,
            // 200 and so on up to 1800, with a sleep after each check, and reaching 2000 returns
            // without parsing after ten sleeps.
            int sleepTotal = 0;
            while (ModelState != ModelStates.Inited)
            {
                if (sleepTotal >= _sleepLimit)
                {
                    return;
                }
                sleepTotal += _sleepCheckInterval;
                System.Threading.Thread.Sleep(_sleepCheckInterval);
            }
            // Parsing happens before the view refresh, so listeners see the updated lists and
            // selections.
            ParseDocumentChanges(changes);

            if (changes.Count > 0)
            {
                OnRefreshView(changes, ViewChangeStates.notspecified);
            }
        }

        /// <summary>
        /// Parses changes occurred in document and updates necessary parts of model.
        /// </summary>
        /// <param name="changes">Collection of object change event data.</param>
        private void ParseDocumentChanges(IList<ObjectChangedInfo> changes)
        {
            // A single change is read as an edit of the root collection. A collection theme that
            // differs from the service's transformer means a theme switch; otherwise a differing
            // output format is stored; otherwise it counts as a parameter edit.
            if (changes.Count == 1)
            {
                OperatorId theme = SmartCollection.Theme;
                if (_transformerService.CurrentTransformer != theme)
                {
                    UpdateTheme(theme);
                    UpdateSettings();
                }
                else
                {
                    VideoFormat videoFormat = SmartCollection.VideoSettings;
                    if (!videoFormat.Equals(VideoSettings))
                    {
                        SetVideoSettings(videoFormat);
                    }
                    else
                    {
                        // A parameter edit only downgrades an existing output; the
                        // OutputDocumentState setter ignores ParametersChanged when there is no
                        // output id or the state is NotReady.
                        OutputDocumentState = SmartDocumetState.ParametersChanged;
                        UpdateUserInfo();
                        UpdateSettings();
                    }
                }
            }
            else if (changes.Count > 1)
            {
                // Several changes mean clips were added, removed or moved. Settings are refreshed
                // first, then the lists are rebuilt, the info text is recomputed, and the output
                // format is re-read.
                UpdateSettings();
                UpdateMedia(changes);

                UpdateUserInfo();
                VideoFormat videoFormat = SmartCollection.VideoSettings;
                if (!videoFormat.Equals(VideoSettings))
                {
                    SetVideoSettings(videoFormat);
                }
            }
            // Listeners get null event args after each parsed batch.
            if (DocumentChanged != null)
            {
                DocumentChanged(this, null);
            }
        }

        /// <summary>
        /// Opens an editor for one clip, with this model as host and the document's command
        /// sequence. When isJustAdded is true, only the first matching factory decides whether
        /// opening is allowed. With no matching factory nothing opens; an editor that does open is
        /// kept as a nested model.
        /// </summary>
        private void SendToEditor(IBaseClip clip, bool isJustAdded)
        {
            ObjectsInDocument objToEdit = GetObjectsInDocument(clip);
            IEditorModelManager editorModelManager = PublicInterface.Get<IEditorModelManager>();
            IList<IEditorModelFactory> factories = editorModelManager.GetMatchingEditors(objToEdit, null);
            if (factories != null && factories.Any())
            {
                bool canOpen = true;
                if (isJustAdded)
                {
                    canOpen = factories.First().CanOpenWhenAdded(clip, null);
                }
                if (canOpen)
                {
                    IDesktop desktop = PublicInterface.Get<IDesktop>();
                    IEditorModel editorModel = desktop.OpenNewEditor(objToEdit, null, true, this, false, ComSequence);
                    if (editorModel != null)
                        AddNestedModel(editorModel);
                }
            }
        }

        /// <summary>
        /// Wraps the document together with a three-slot ID array whose first slot holds the clip's
        /// object id.
        /// </summary>
        private ObjectsInDocument GetObjectsInDocument(IBaseClip clip)
        {
            Braveren.TaltaNia.ID[] ids = new Braveren.TaltaNia.ID[3];
            ids[0] = clip.ObjectId;
            return new ObjectsInDocument(_document, ids);
        }

        /// <summary>
        /// Copies the collection's current parameter values into the settings bag, building the
        /// bag's content first if it has none. Does nothing before InitModel has created the bag.
        /// </summary>
        private void UpdateSettings()
        {
            if (_settingsBag == null)
            {
                return;
            }


            if (_settingsBag.TheBag == null)
            {
                InitSettings();
            }

            IOperatorProperty opProperty = SmartCollection.ParameterSet;
            _settingsBag.UpdateValues(opProperty);
        }

        /// <summary>
        /// Builds the settings bag from the collection's parameter set and the current
        /// transformer's editor id. Without an editor description the bag stays empty, and
        /// UpdateSettings tries again on its next call.
        /// </summary>
        private void InitSettings()
        {
            if (_settingsBag == null)
            {
                return;
            }

            IOperatorProperty opProperty = SmartCollection.ParameterSet;
            IOperatorEditorDescription opEditorDesc = _transformerService.CurrentTransformerEditorDescription;
            if (opEditorDesc == null)
            {
                return;
            }

            _settingsBag.Init(opProperty, opEditorDesc.EditorID, false, false);

            // Views bound to TheBag read it again, and its getter then applies the expanded,
            // non-collapsible layout.
            OnPropertyChanged("TheBag");
        }

        /// <summary>
        /// A theme switch invalidates any output: the state goes to NotReady and the output id is
        /// cleared before the index, transformer and demo path follow the new theme.
        /// </summary>
        private void UpdateTheme(OperatorId themeId)
        {
            OutputDocumentState = SmartDocumetState.NotReady;
            OutputDocumentId = null;
            SetTheme(themeId);
        }

        /// <summary>
        /// Clip changes invalidate the output the same way. If the video list is empty afterwards,
        /// the state becomes Empty, which stops ExecBarToolAction from transforming, and the
        /// remembered sub-records are discarded.
        /// </summary>
        private void UpdateMedia(IList<ObjectChangedInfo> changes)
        {
            OutputDocumentState = SmartDocumetState.NotReady;
            OutputDocumentId = null;

            UpdateVideoList(changes);
            UpdateAudioList(changes);

            if (VideoCollection.Count == 0)
            {
                OutputDocumentState = SmartDocumetState.Empty;
                _usedDbSubRecords.Clear();
            }
        }

        /// <summary>
        /// Stores the format reported by the collection. A real format forces a new transformation,
        /// while the default value marks the format as undefined so that the next first clip can
        /// define it.
        /// </summary>
        private void SetVideoSettings(VideoFormat value)
        {
            _videoSettings = value;
            if (!_videoSettings.Equals(default(VideoFormat)))
            {
                OutputDocumentState = SmartDocumetState.NotReady;
            }
            else
            {
                IsVideoSettingsDefined = false;
            }
        }

        /// <summary>
        /// Recomputes the duration summaries, output availability, brush and message from the
        /// transformer's verdict on the current document. If both lists are empty it shows zero
        /// durations and the idle text without asking the service.
        /// </summary>
        private void UpdateUserInfo()
        {
            Dbg.Write(DbgLevel.General, "SmartModel.SetDropAreaInfo()", "Start");

            if (VideoList.Count == 0 && AudioList.Count == 0)
            {
                VideoInfo = "(0:00)";
                AudioInfo = "(0:00)";
                SetDefaultInfoText();
                return;
            }

            // The service must be pointed at this document before CanDo reports on it.
            TransformerService.SetDocument(_documentId);

            PluginMediaInfo pluginMediaInfo;
            // canDo decides the brush and whether the output commands are enabled; pluginMediaInfo
            // carries the message id and its parameters.
            bool canDo = TransformerService.CanDo(out pluginMediaInfo);
            double audioDuration = 0;
            // Audio durations are summed and rounded to whole seconds. Example: 30.4 + 45.7 = 76.1
            // s becomes 76, shown as (1:16).
            foreach (MediaItem audio in AudioList)
            {
                audioDuration += audio.Duration;
            }
            AudioInfo = GetFormattedDurationStr(Convert.ToInt32(audioDuration), true);

            IProjectSettingsInspectorControlPanelModel projectSettings;
            double picturesDuration;
            // SmartMovie shows the total running time. Clips add their duration and pictures add
            // the default stills duration, or nothing when project settings are unavailable. If
            // every item is a picture, the item count is shown instead. Example: one 12 s clip
            // plus two pictures at 5 s each gives (0:22); three pictures give (3).
            if (Mode == BarTool.Mode.SmartMovie)
            {
                projectSettings = PublicInterface.Get<IProjectSettingsInspectorControlPanelModel>();
                picturesDuration = 0;
                bool allPictures = true;
                foreach (MediaItem mediaItem in VideoList)
                {
                    if (!mediaItem.IsPicture)
                    {
                        picturesDuration += mediaItem.Duration;
                        allPictures = false;
                    }
                    else if (projectSettings != null)
                    {
                        picturesDuration += projectSettings.DefaultStillsDuration;
                    }
                }
                VideoInfo = allPictures ? String.Format("({0})", VideoList.Count) : GetFormattedDurationStr(Convert.ToInt32(picturesDuration), true);
            }
            else
            {
                // Other modes show only the item count, for example (4).
                VideoInfo = String.Format("({0})", VideoList.Count);
            }

            if (canDo)
            {
                InfoBrush = AttentionInfoTextBrush;
                IsOutputEnabled = true;
            }
            else
            {
                InfoBrush = StopInfoTextBrush;
                IsOutputEnabled = false;
            }

            // Any null or empty parameter replaces the message with the adjustment error in the
            // stop brush and ends here, leaving IsOutputEnabled as set above.
            if (pluginMediaInfo.MessageParams != null && pluginMediaInfo.MessageParams.Count > 0)
            {
                foreach (string param in pluginMediaInfo.MessageParams)
                {
                    if (String.IsNullOrEmpty(param))
                    {
                        InfoBrush = StopInfoTextBrush;
                        SetAdjustmentErrorInfo();
                        return;
                    }
                }
            }

            // MessageId picks the template. Ids that need parameters update InfoText only when the
            // expected count arrives; otherwise the previous text stays. Ids outside 0 to 10 fall
            // back to the idle text.
            switch (pluginMediaInfo.MessageId)
            {
                case 0:
                    InfoText = TransformerMessage00;
                    break;

                case 1:
                    // The parameters are whole seconds in invariant format, shown without
                    // brackets. Example: "90" and "600" become 1:30 and 10:00.
                    if (pluginMediaInfo.MessageParams.Count > 1)
                    {
                        string mMin = GetFormattedDurationStr(Convert.ToInt32(pluginMediaInfo.MessageParams[0], CultureInfo.InvariantCulture), false);
                        string mMax = GetFormattedDurationStr(Convert.ToInt32(pluginMediaInfo.MessageParams[1], CultureInfo.InvariantCulture), false);
                        InfoText = String.Format(TransformerMessage01, mMin, mMax);
                    }
                    break;

                case 2:
                    if (pluginMediaInfo.MessageParams.Count > 1)
                    {
                        InfoText = String.Format(TransformerMessage02, pluginMediaInfo.MessageParams[0], pluginMediaInfo.MessageParams[1]);
                    }
                    break;

                case 3:
                    InfoText = TransformerMessage03;
                    break;

                case 4:
                    // Exactly one parameter, the duration, which SetReadyToGoInfo formats and
                    // shows in the go brush.
                    if (pluginMediaInfo.MessageParams.Count == 1)
                    {
                        SetReadyToGoInfo(TransformerMessage04, pluginMediaInfo.MessageParams[0]);
                    }
                    break;

                case 5:
                    if (pluginMediaInfo.MessageParams.Count > 0)
                    {
                        InfoText = String.Format(TransformerMessage05, pluginMediaInfo.MessageParams[0]);
                    }
                    break;

                case 6:
                    InfoText = TransformerMessage06;
                    break;

                case 7:
                    if (pluginMediaInfo.MessageParams.Count == 1)
                    {
                        SetReadyToGoInfo(TransformerMessage07, pluginMediaInfo.MessageParams[0]);
                    }
                    break;

                case 8:
                    InfoText = TransformerMessage08;
                    break;

                case 9:
                    if (pluginMediaInfo.MessageParams.Count == 1)
                    {
                        // Example: "45" becomes (0:45).
                        string minText = GetFormattedDurationStr(Convert.ToInt32(pluginMediaInfo.MessageParams[0], CultureInfo.InvariantCulture), true);
                        InfoText = String.Format(TransformerMessage09, minText);
                    }
                    break;

                case 10:
                    if (pluginMediaInfo.MessageParams.Count == 1)
                    {
                        string maxText = GetFormattedDurationStr(Convert.ToInt32(pluginMediaInfo.MessageParams[0], CultureInfo.InvariantCulture), true);
                        InfoText = String.Format(TransformerMessage10, maxText);
                    }
                    break;

                default:
                    this.SetDefaultInfoText();
                    break;
            }
        }

        /// <summary>
        /// Puts the adjustment error text in the status line; the caller has already set the brush.
        /// </summary>
        private void SetAdjustmentErrorInfo()
        {
            InfoText = TransformerAdjustmentErrorInfo;
        }

        /// <summary>
        /// Formats seconds as m:ss below one hour and in the default TimeSpan form otherwise,
        /// optionally in brackets. Example: 125 gives 2:05 or (2:05); 3725 gives 01:02:05.
        /// </summary>
        private string GetFormattedDurationStr(double seconds, bool isBracketsNeed)
        {
            string durationStr;
            TimeSpan ts = TimeSpan.FromSeconds(seconds);
            if (ts.Hours == 0)
            {
                durationStr = String.Format("{0}:{1:00}", ts.Minutes, ts.Seconds);
            }
            else
            {
                durationStr = ts.ToString();
            }
            if (isBracketsNeed)
            {
                durationStr = "(" + durationStr + ")";
            }
            return durationStr;
        }

        /// <summary>
        /// Parses the duration with the current culture, formats it without brackets and switches
        /// to the go brush. Example: "75" fills the template with 1:15.
        /// </summary>
        private void SetReadyToGoInfo(string readyToGoMessage, string durationStr)
        {
            double seconds = Convert.ToDouble(durationStr);
            string formattedMin = GetFormattedDurationStr(seconds, false);
            InfoText = String.Format(readyToGoMessage, formattedMin);
            InfoBrush = GoInfoTextBrush;
        }

        /// <summary>
        /// Saves the document under its current file name; the three flags are passed through to
        /// the document manager.
        /// </summary>
        private void SaveSmartDocument()
        {
            IDocumentManager dm = PublicInterface.Get<IDocumentManager>();
            dm.SaveDocument(_documentId, _document.FileName, false, true, true);
        }

        /// <summary>
        /// A format counts as empty if its interlacing, pixel aspect, width or height is missing.
        /// The VideoSettings setter skips such formats, and DoTransformation applies a preset in
        /// their place.
        /// </summary>
        private bool IsVideoFormatEmpty(VideoFormat vf)
        {
            if (vf.InterlacedType == null ||
                vf.PixelAspect == null ||
                vf.PixelX == null ||
                vf.PixelY == null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reloads ThemeItems from the service's transformer list.
        /// </summary>
        private void InitThemes()
        {
            ThemeItems = GetThemes();
        }

        public string Description
        {
            get { return "Smart model"; }
        }

        /// <summary>
        /// Raised by OnEditingObjectChanged with the wrapped clip and an empty hint.
        /// </summary>
        public event Action<IContextNavigationModel, object, string> EditingObjectChanged;

        /// <summary>
        /// Last clip wrapper sent through EditingObjectChanged and returned by CurrentActiveObject;
        /// null until a clip has been reported.
        /// </summary>
        private ObjectsInDocument _objectsToEdit;
        /// <summary>
        /// Reports a clip as the object being edited. An index with no clip ends silently;
        /// otherwise the wrapper is cached and the event is raised.
        /// </summary>
        public void OnEditingObjectChanged(uint clipIndex, bool isAudio)
        {
            IBaseClip clip = GetClipObjectByIndex(clipIndex, isAudio);
            if (clip == null)
            {
                return;
            }
            _objectsToEdit = GetObjectsInDocument(clip);
            if (_objectsToEdit == null)
            {
                return;
            }

            if (this.EditingObjectChanged != null)
            {
                this.EditingObjectChanged(this, _objectsToEdit, "");
            }
        }

        public object CurrentActiveObject
        {
            get
            {
                return _objectsToEdit;
            }
        }

        public string HostName
        {
            get { return "Smart"; }
        }

        /// <summary>
        /// Opens an editor for arbitrary object data without a host or command sequence, unlike
        /// SendToEditor, and keeps it as a nested model. Returns false if there is no desktop or no
        /// editor opened.
        /// </summary>
        public bool OpenObjectEditor(object objData, string hint)
        {
            IDesktop desktop = PublicInterface.Get<IDesktop>();
            if (desktop != null)
            {
                IEditorModel model = desktop.OpenNewEditor(objData, hint, true, null, false, null);
                if (model != null)
                {
                    AddNestedModel(model);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Always returns Unassigned, so no duration is suggested.
        /// </summary>
        public MTime GetSuggestedDuration()
        {
            return MTime.Unassigned;
        }

        /// <summary>
        /// Accepts a list of asset-database objects or a list of document IDs; both become audio
        /// insert commands queued on the UI dispatcher. Any other type is refused with false.
        /// </summary>
        public bool InsertNewObject(object objData)
        {
            if (objData is IList<Braveren.TaltaNia.AssetDb.IDbObject>)
            {
                return ReceiveNewIDbObjects(objData as IList<Braveren.TaltaNia.AssetDb.IDbObject>);
            }
            else if (objData is IList<Braveren.TaltaNia.ID>)
            {
                return ReceiveNewIDs(objData as IList<Braveren.TaltaNia.ID>);
            }
            return false;
        }

        /// <summary>
        /// Packs the objects into a DataObject with an insert hint, reads the list back through
        /// DataObjectHelper, and turns each entry into a record insert with unassigned in and out
        /// times. Returns false only if the read-back gives null; an empty list returns true
        /// without inserting anything.
        /// </summary>
        private bool ReceiveNewIDbObjects(IList<Braveren.TaltaNia.AssetDb.IDbObject> objData)
        {
            // create and init IDataObject
            DataObject newDataObj = new DataObject();
            String InsertHint = "UseSourceMarkInMarkOut";
            newDataObj.SetData(DragDropFormats.DbObjectList, objData);
            newDataObj.SetData(DragDropFormats.InsertClipHint, InsertHint);

            IList<Braveren.TaltaNia.AssetDb.IDbObject> dbObjects = null;
            // try to read DbObjects from the object
            if (newDataObj != null)
            {
                dbObjects = DataObjectHelper.GetData(newDataObj, DragDropFormats.DbObjectList) as IList<Braveren.TaltaNia.AssetDb.IDbObject>;
            }

            if (dbObjects != null)
            {
                List<RecordInsertInfo> insertInfos = new List<RecordInsertInfo>();

                foreach (Braveren.TaltaNia.AssetDb.IDbObject dbObject in dbObjects)
                {
                    RecordInsertInfo info = new RecordInsertInfo(dbObject.Record.Guid, MTime.Unassigned, MTime.Unassigned);
                    insertInfos.Add(info);
                }
                if (insertInfos.Count > 0)
                {
                    AddDbAudio(insertInfos, objData);
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same path for document IDs: each ID becomes an ID insert with unassigned in and out
        /// times, queued as audio. Returns false only when the read-back gives null.
        /// </summary>
        private bool ReceiveNewIDs(IList<Braveren.TaltaNia.ID> objData)
        {
            // create and init IDataObject
            DataObject newDataObj = new DataObject();
            newDataObj.SetData(DragDropFormats.ObjectIdList, objData);

            IList<Braveren.TaltaNia.ID> ids = null;
            // try to read IDs from the object
            if (newDataObj != null)
            {
                ids = DataObjectHelper.GetData(newDataObj, DragDropFormats.ObjectIdList) as IList<Braveren.TaltaNia.ID>;
            }

            if (ids != null)
            {
                List<IDInsertInfo> insertInfos = new List<IDInsertInfo>();

                foreach (Braveren.TaltaNia.ID id in ids)
                {
                    IDInsertInfo info = new IDInsertInfo(id, MTime.Unassigned, MTime.Unassigned);
                    insertInfos.Add(info);
                }
                if (insertInfos.Count > 0)
                {
                    AddDbAudio(insertInfos);
                }
            }
            else
            {
                return false;
            }

            return true;
        }
        #endregion Menu commands

        #region OpenPreview command

        /// <summary>
        /// Enabled only when there is at least one video item and the transformer's verdict allows
        /// output; both of those setters raise CanExecuteChanged.
        /// </summary>
        public ModelCommand OpenPreviewCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// The four output commands each pass a null clip to ExecBarToolAction.
        /// </summary>
        protected virtual void ExecuteOpenPreviewCommand(object parameter)
        {
            ExecBarToolAction(OutAction.Preview, null);
        }

        protected virtual bool CanOpenPreviewCommand(object parameter)
        {
            return HasMinumumAsset && IsOutputEnabled;
        }

        #endregion OpenPreview command

        #region OpenEditor command

        public ModelCommand OpenEditorCommand
        {
            get;
            private set;
        }

        protected virtual void ExecuteOpenEditorCommand(object parameter)
        {
            ExecBarToolAction(OutAction.Editor, null);
        }

        protected virtual bool CanOpenEditorCommand(object parameter)
        {
            return HasMinumumAsset && IsOutputEnabled;
        }

        #endregion OpenEditor command

        #region OpenExport command

        public ModelCommand OpenExportCommand
        {
            get;
            private set;
        }

        protected virtual void ExecuteOpenExportCommand(object parameter)
        {
            ExecBarToolAction(OutAction.Export, null);
        }

        protected virtual bool CanOpenExportCommand(object parameter)
        {
            return HasMinumumAsset && IsOutputEnabled;
        }

        #endregion OpenExport command

        #region Save command

        public ModelCommand SaveCommand
        {
            get;
            private set;
        }

        protected virtual void ExecuteSaveCommand(object parameter)
        {
            ExecBarToolAction(OutAction.Save, null);
        }

        /// <summary>
        /// Saving is gated like the output commands, so a project without video or with output
        /// disabled cannot be saved from here.
        /// </summary>
        protected virtual bool CanSaveCommand(object parameter)
        {
            return HasMinumumAsset && IsOutputEnabled;
        }

        #endregion Save command

        #region DeleteMedia command

        public ModelCommand DeleteMediaCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Deletes the selected video items, then the selected audio items. Each selection is
        /// copied first, so the delete works on a snapshot that later selection updates cannot
        /// change.
        /// </summary>
        protected virtual void ExecuteDeleteMediaCommand(object parameter)
        {
            if (SelectedVideoItems.Count > 0)
            {
                List<uint> selectedMedia = new List<uint>(this.SelectedVideoItems);
                DeleteVideoClips(selectedMedia);
            }
            if (SelectedAudioItems.Count > 0)
            {
                List<uint> selectedAudio = new List<uint>(this.SelectedAudioItems);
                DeleteAudioClips(selectedAudio);
            }
        }

        protected virtual bool CanDeleteMediaCommand(object parameter)
        {
            return (SelectedVideoItems.Count > 0 || SelectedAudioItems.Count > 0);
        }

        #endregion DeleteMedia command

        #region SelectAllMedia command

        public ModelCommand SelectAllMediaCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Selects every video item by its index through the SelectedVideoItems setter, which also
        /// makes the first one current.
        /// </summary>
        protected virtual void ExecuteSelectAllMediaCommand(object parameter)
        {
            SelectedVideoItems = VideoList.Select(d => d.Index).ToList();
        }

        protected virtual bool CanSelectAllMediaCommand(object parameter)
        {
            return true;
        }

        #endregion SelectAllMedia command

        #region SelectAllAudio command

        public ModelCommand SelectAllAudioCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Selects every audio item by its index through the SelectedAudioItems setter.
        /// </summary>
        protected virtual void ExecuteSelectAllAudioCommand(object parameter)
        {
            SelectedAudioItems = AudioList.Select(d => d.Index).ToList();
        }

        protected virtual bool CanSelectAllAudioCommand(object parameter)
        {
            return true;
        }

        #endregion SelectAllAudio command

        #region Additional accessors

        /// <summary>
        /// Fetched on first use. While no service is registered it stays null and is requested
        /// again on each access.
        /// </summary>
        public IPixieHelper IsFeatureEnabled
        {
            get
            {
                if (null == _isFeatureEnabled)
                {
                    _isFeatureEnabled = PublicInterface.Get<IPixieHelper>();
                }
                return _isFeatureEnabled;
            }
        }

        #endregion Additional accessors

        #region Transformation

        /// <summary>
        /// Public accessor for ITransformerService
        /// </summary>
        public ITransformerService TransformerService
        {
            // Null until InitModel has fetched the service.
            get { return _transformerService; }
        }

        /// <summary>
        /// Start transformation.
        /// </summary>
        public void StartTransformation()
        {
            // An existing Ready output is reused: listeners get Success at once and the service is
            // not called.
            if (this.OutputDocumentState == SmartDocumetState.Ready)
            {
                if (TransformationFinished != null)
                {
                    TransformationFinished(this, new TransformationResultEventArgs(TransformationResult.Success));
                }
                return;
            }
            // Points the service at this document and subscribes for this one run; the finish and
            // error handlers detach themselves.
            TransformerService.SetDocument(_documentId);
            SubscribeTransformerServiceEvents();

            // Tags the current clips as the last used collection before the run starts.
            UpdateLastUsedSmartCollection();

            // Saved so that a failed or cancelled run can put the state back; for example,
            // ParametersChanged stays ParametersChanged after a cancel.
            _previousOutputDocumentState = OutputDocumentState;
            // NotReady, which is set on a new project and after media, theme or format changes,
            // asks for recompilation; ParametersChanged and other states run without it.
            if (OutputDocumentState == SmartDocumetState.NotReady)
            {
                DoTransformation(true);
            }
            else
            {
                DoTransformation(false);
            }

            // Signals that the run was handed to the service.
            if (TransformationStarted != null)
            {
                TransformationStarted(this, null);
            }
        }

        /// <summary>
        /// Cancels transformation process.
        /// </summary>
        public void CancelTransformation()
        {
            // Only sets a flag. OnTransformerProgress hands it to the service through
            // CancelTransform on the next update, and OnTransformationFinished then reports Cancel
            // instead of Error.
            _needCancelTransformating = true;
        }
        /// <summary>
        /// Performs transformation.
        /// </summary>
        /// <param name="isRecompilationNeed">Recompilation needed or not.</param>
        private void DoTransformation(bool isRecompilationNeed)
        {
            // A collection without a usable format first gets the preset chosen in project
            // settings.
            if (IsVideoFormatEmpty(SmartCollection.VideoSettings))
            {
                SetDefaultVideoSettings();
            }
            // Progress is shown and the UI disabled before the state becomes Transforming.
            StartProgress();
            OutputDocumentState = SmartDocumetState.Transforming;

            // GBMess objects for the whole run and for media analysis start here.
            // OnTransformerProgress replaces them as stages advance, and the finish and error
            // handlers dispose the movie-creation and total ones.
            CreateSmartGBMess(ref _totalTransformation, "Smart: total transformation", "Smart_TotalTransformation");
            CreateSmartGBMess(ref _analyzingMedia, "Smart: analyze media", "Smart_AnalyzeMedia");

            // OnTransformerProgress compares each incoming stage against this starting value.
            _currentTransformationStage = UpdateEventArgs.SMARTStage.Transforming;
            TransformerService.Do(isRecompilationNeed);
        }

        /// <summary>
        /// Subscribe to ITransformerService events
        /// </summary>
        private void SubscribeTransformerServiceEvents()
        {
            // The cancel flag is reset with each subscription, that is, at the start of each run.
            _needCancelTransformating = false;
            _transformerService.DisplayError += OnTransformerError;
            _transformerService.Update += OnTransformerProgress;
            _transformerService.TransformationFinished += OnTransformationFinished;
        }

        /// <summary>
        /// Unsubscribe from ITransformerService events
        /// </summary>
        private void UnSubscribeTransformerServiceEvents()
        {
            // Called by both the finish and the error handler, so handlers from one run do not
            // stay attached for the next.
            _transformerService.DisplayError -= OnTransformerError;
            _transformerService.Update -= OnTransformerProgress;
            _transformerService.TransformationFinished -= OnTransformationFinished;
        }

        /// <summary>
        /// Handles ITransformerService.TransformationFinished event
        /// </summary>
        /// <param name="sender">ITransformerService instance which is sender of event</param>
        /// <param name="e">Event data</param>
        private void OnTransformationFinished(object sender, TransformationFinishedEventArgs e)
        {
            // Disposes the remaining GBMess objects and detaches from the service before judging
            // the result.
            DisposeGBMess(_movieCreation);
            DisposeGBMess(_totalTransformation);
            _currentTransformationStage = UpdateEventArgs.SMARTStage.Completed;
            UnSubscribeTransformerServiceEvents();

            TransformationResult result = TransformationResult.Success;
            // A zero document id counts as failure even if IsSucceed is true; the cancel flag then
            // decides between Cancel and Error.
            if (e.NewDocumentID == 0 || e.IsSucceed == false)
            {
                StopProgress();
                if (_needCancelTransformating)
                {
                    result = TransformationResult.Cancel;
                }
                else
                {
                    result = TransformationResult.Error;
                }

                // Error shows the generic message box and Cancel raises CancelProgress on the UI
                // thread; both then restore the state saved in StartTransformation.
                if (result == TransformationResult.Error)
                {
                    GenericErrorMessage = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Smart.TransformationError");
                }
                else if (result == TransformationResult.Cancel)
                {
                    FireCancelProgress();
                }
                OutputDocumentState = _previousOutputDocumentState;
            }
            else
            {
                // Success reports 100 percent, closes the progress display and stores the new
                // output id, which sets the state to Ready.
                ReportProgress(SmartProgress.Stage.CreatingMovie, 100);
                StopProgress();
                OutputDocumentId = e.NewDocumentID;
            }

            // Raised synchronously on the UI dispatcher whatever the outcome.
            FireTransformationFinished(result);
        }

        /// <summary>
        /// Handles ITransformerService.DisplayError event
        /// </summary>
        /// <param name="sender">ITransformerService instance which is sender of event</param>
        /// <param name="e">Event data</param>
        private void OnTransformerError(object sender, DisplayErrorEventArgs e)
        {
            // An error ends the run much like a finish: the GBMess objects are disposed, progress
            // stops, the handlers are detached, and listeners are told Error before any message
            // box appears.
            DisposeGBMess(_movieCreation);
            DisposeGBMess(_totalTransformation);

            _currentTransformationStage = UpdateEventArgs.SMARTStage.Failure;
            StopProgress();
            UnSubscribeTransformerServiceEvents();
            FireTransformationFinished(TransformationResult.Error);

            string message = string.Empty;
            // Adjustment errors show the generic message; plugin loading and initialization
            // failures show a specific one. Any other error type leaves the message empty, which
            // the SpecificErrorMessage setter ignores.
            switch (e.ErrorType)
            {
                case DisplayErrorType.AdjustmentError:
                    GenericErrorMessage = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Smart.TransformationError");
                    return;

                case DisplayErrorType.Smart_PluginLoadingFailed:
                    {
                        message = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Smart.PluginLoadingFailed");
                    }
                    break;

                case DisplayErrorType.Smart_PluginInitializationFailed:
                    {
                        message = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Smart.PluginInitializationFailed");
                    }
                    break;
            }
            SpecificErrorMessage = message;
        }

        /// <summary>
        /// Handles ITransformerService.Update event and provides transformation progress info
        /// </summary>
        /// <param name="sender">ITransformerService instance which is sender of event</param>
        /// <param name="e">Event data</param>
        private void OnTransformerProgress(object sender, UpdateEventArgs e)
        {
            // On the first update of a later stage the GBMess objects move on. Reaching
            // AnalyzingMedia disposes the analyze-media one and starts the theme-algorithm one;
            // reaching EDL compilation or creation disposes that and starts movie creation.
            if (e.SmartStage > _currentTransformationStage)
            {
                switch (e.SmartStage)
                {
                    case UpdateEventArgs.SMARTStage.AnalyzingMedia:
                        DisposeGBMess(_analyzingMedia);
                        CreateSmartGBMess(ref _themeAlgoProcessing, "Smart: theme algo processing", "Smart_ThemeAlgoProcessing");
                        break;

                    case UpdateEventArgs.SMARTStage.EDLCompilation:
                    case UpdateEventArgs.SMARTStage.EDLCreation:
                        DisposeGBMess(_themeAlgoProcessing);
                        CreateSmartGBMess(ref _movieCreation, "Smart: movie creation", "Smart_MovieCreation");
                        break;
                }
            }
            _currentTransformationStage = e.SmartStage;

            // A pending cancel is handed to the service through the event args, and no progress is
            // reported for this update.
            if (_needCancelTransformating)
            {
                e.CancelTransform = true;
                return;
            }

            // Permille becomes percent. Example: 537 permille is reported as 53.7.
            SmartProgress.Stage progressStage = SmartProgress.GetStageFromThemeProgress(_currentTransformationStage);
            ReportProgress(progressStage, e.Permille / 10);
        }

        /// <summary>
        /// ref lets the caller's field receive the new GBMess object.
        /// </summary>
        private void CreateSmartGBMess(ref GBMess mess, string text, string id)
        {
            mess = new GBMess(DebugUser.Perf.Misc.SmartTransformation, text, TAUManager.TauMessResult, id);
        }

        /// <summary>
        /// Disposes the given GBMess object; null is ignored.
        /// </summary>
        private void DisposeGBMess(GBMess mess)
        {
            if (mess != null)
            {
                mess.Dispose();
                mess = null;
            }
        }

        /// <summary>
        /// Set default output video settings if they are not yet choosen
        /// </summary>
        protected void SetDefaultVideoSettings()
        {
            // An out-of-range preset number falls back to preset 0. Example: with 5 presets,
            // number 7 becomes 0.
            IProjectSettingsInspectorControlPanelModel pmodel = PublicInterface.Get<IProjectSettingsInspectorControlPanelModel>();
            int selectedPresetNumber = pmodel.SelectedPresetNumber;
            if (VideoFormatPresets.Presets.Count <= selectedPresetNumber)
            {
                selectedPresetNumber = 0;
            }

            VideoFormat selectedVf = VideoFormatPresets.Presets[selectedPresetNumber].VideoSourceInfo.VideoFormat;
            // Applied at once, so the collection has the format when the transformation starts.
            CommandHelper.SetVideoSettings(selectedVf);
        }

        /// <summary>
        /// This method provides a event firing for TransformationFinished event in the UI thread
        /// </summary>        
        private void FireTransformationFinished(TransformationResult result)
        {
            // Invoke blocks the caller until the listeners have run on the UI thread.
            UiDispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(() =>
            {
                if (TransformationFinished != null)
                {
                    TransformationFinished(this, new TransformationResultEventArgs(result));
                }
            }));
        }

        /// <summary>
        /// This method provides a event firing for CancelProgress event in the UI thread
        /// </summary>        
        private void FireCancelProgress()
        {
            // Same synchronous UI-thread pattern, used for CancelProgress.
            UiDispatcher.Invoke(DispatcherPriority.Send, new ThreadStart(() =>
            {
                if (CancelProgress != null)
                {
                    CancelProgress(this, null);
                }
            }));
        }
        #endregion Tranformation

 
        #region Themes

        /// <summary>
        /// Filled by InitThemes in the service's order; ThemeCurrentIndex and SetTheme refer to
        /// positions in this collection.
        /// </summary>
        public ObservableCollection<SmartTheme> ThemeItems
        {
            get;protected set;
        }

        /// <summary>
        /// Reading returns the stored index. Writing -1 clears DemoPath; any other value only
        /// issues a select-theme command for ThemeItems[value] and leaves the stored index to
        /// SetTheme once the document reports the change. Writing while SmartCollection is null is
        /// ignored.
        /// </summary>
        public int ThemeCurrentIndex
        {
            get
            {
                return _themeCurrentIndex;
            }
            set
            {
                if (value != -1)
                {
                    if (SmartCollection == null)
                    {
                        return;
                    }

                    CommandHelper.SelectTheme(ThemeItems[value].ID);
                }
                else
                {
                    DemoPath = String.Empty;
                }
            }
        }

        /// <summary>
        /// Null when the stored index lies outside ThemeItems, for example -1.
        /// </summary>
        public SmartTheme CurrentTheme
        {
            get
            {
                if (ThemeCurrentIndex >= 0 && ThemeCurrentIndex < ThemeItems.Count)
                {
                    return ThemeItems[ThemeCurrentIndex];
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Demo movie path of the current transformer, set by SetTheme.
        /// </summary>
        public string DemoPath
        {
            get;
            private set;
        }

        /// <summary>
        /// Applies a theme reported by the document: it stores the theme's index, makes it the
        /// service's transformer, takes its demo movie and refreshes the info text. First throws if
        /// no theme has this id, so themeId must belong to ThemeItems.
        /// </summary>
        public void SetTheme(OperatorId themeId)
        {
            SmartTheme theme = ThemeItems.First(theme1 => theme1.ID == themeId);
            _themeCurrentIndex = ThemeItems.IndexOf(theme);

            SynchronizeCurrentTransformer(_themeCurrentIndex);

            DemoPath = _transformerService.CurrentTransformerEditorDescription.DemoMovie;

            UpdateUserInfo();
            OnPropertyChanged("ThemeCurrentIndex");
        }

        /// <summary>
        /// Out-of-range indices are ignored.
        /// </summary>
        public void SynchronizeCurrentTransformer(int themeCurrentIndex)
        {
            if (themeCurrentIndex >= 0 && themeCurrentIndex < ThemeItems.Count)
                _transformerService.CurrentTransformer = ThemeItems[themeCurrentIndex].ID;
        }

        /// <summary>
        /// Only issues the command; the model follows when the document change arrives.
        /// </summary>
        public void SelectTheme(OperatorId theme)
        {
            CommandHelper.SelectTheme(theme);
        }

        /// <summary>
        /// Sets the engine and target type on the service, then numbers its transformers from 1 in
        /// enumeration order. Example: three transformers become themes 1, 2 and 3.
        /// </summary>
        private ObservableCollection<SmartTheme> GetThemes()
        {
            ObservableCollection<SmartTheme> items = new ObservableCollection<SmartTheme>();

            ITransformerService service = _transformerService;
            service.TargetEngine = SmartGeneratorDefines.UnmanagedEngineGuid;
            InitTransformerTargetType();

            int pos = 1;
            foreach (IOperatorTypeDescription transformer in _transformerService.Transformers)
            {
                items.Add(new SmartTheme(pos, transformer));
                ++pos;
            }
            return items;
        }
        #endregion Themes

        #region Progress

        /// <summary>
        /// Raised on the UI thread when a run ends as cancelled.
        /// </summary>
        public event EventHandler CancelProgress;

        /// <summary>
        /// Without it, document changes and notifications sent through SendNotifyPropertyChanged
        /// are dropped, and members that call Invoke or BeginInvoke on it directly cannot run.
        /// </summary>
        public Dispatcher UiDispatcher
        {
            get
            {
                return _uiDispatcher;
            }
            set
            {
                _uiDispatcher = value;
            }
        }

        /// <summary>
        /// Setting non-empty text shows it in a message box over the main window through a
        /// synchronous Invoke, so the setter returns only after the box is done. Null or empty
        /// values are ignored and the old text is kept.
        /// </summary>
        public string SpecificErrorMessage
        {
            get
            {
                return _specificErrorMessage;
            }
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    _specificErrorMessage = value;
                    UiDispatcher.Invoke(DispatcherPriority.Send, (ThreadStart)(() =>
                    {
                        BraverenMessageBox.Show(Application.Current.MainWindow, _specificErrorMessage, LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Smart.SpecificErrorCaption"), MessageBoxButton.OK);
                    }));
                }
            }
        }

        /// <summary>
        /// Same rule as SpecificErrorMessage, with the generic caption.
        /// </summary>
        public string GenericErrorMessage
        {
            get
            {
                return _genericErrorMessage;
            }
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    _genericErrorMessage = value;
                    UiDispatcher.Invoke(DispatcherPriority.Send, (ThreadStart)(() =>
                    {
                        BraverenMessageBox.Show(Application.Current.MainWindow, _genericErrorMessage, LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Smart.GenericErrorCaption"), MessageBoxButton.OK);
                    }));
                }
            }
        }

        /// <summary>
        /// Unlike the error messages, every assignment shows a box, including empty text.
        /// </summary>
        public string InfoMessage
        {
            get
            {
                return _infoMessage;
            }
            set
            {
                _infoMessage = value;
                UiDispatcher.Invoke(DispatcherPriority.Send, (ThreadStart)(() =>
                {
                    BraverenMessageBox.Show(Application.Current.MainWindow, _infoMessage, LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Smart.Info"), MessageBoxButton.OK);
                }));
            }
        }


        #endregion Progress

        #region Property

        /// <summary>
        /// Formatted total audio duration such as (1:16), set by UpdateUserInfo.
        /// </summary>
        public string AudioInfo
        {
            get { return _audioInfo; }
            set
            {
                _audioInfo = value;
                SendNotifyPropertyChanged("AudioInfo");
            }
        }

        /// <summary>
        /// Video count or duration summary such as (3) or (0:22), set by UpdateUserInfo.
        /// </summary>
        public string VideoInfo
        {
            get { return _videoInfo; }
            set
            {
                _videoInfo = value;
                SendNotifyPropertyChanged("VideoInfo");
            }
        }


        /// <summary>
        /// Each type id is looked up by name once and cached; drop handling and media separation
        /// compare record asset types against them.
        /// </summary>
        public uint AudioAssetType
        {
            get
            {
                if (!_audioAssetType.HasValue)
                {
                    _audioAssetType = AssetDbHelper.GetTypeId("Audio");
                }
                return _audioAssetType.Value;
            }
        }

        public uint SoundStageAssetType
        {
            get
            {
                if (!_soundStageAssetType.HasValue)
                {
                    _soundStageAssetType = AssetDbHelper.GetTypeId("SoundStage");
                }
                return _soundStageAssetType.Value;
            }
        }

        public uint VideoAssetType
        {
            get
            {
                if (!_videoAssetType.HasValue)
                {
                    _videoAssetType = AssetDbHelper.GetTypeId("Video");
                }
                return _videoAssetType.Value;
            }
        }

        public uint PictureAssetType
        {
            get
            {
                if (!_pictureAssetType.HasValue)
                {
                    _pictureAssetType = AssetDbHelper.GetTypeId("Picture");
                }
                return _pictureAssetType.Value;
            }
        }

        /// <summary>
        /// True when the video list is non-empty, as set by UpdateVideoList; each assignment makes
        /// the four output commands re-evaluate.
        /// </summary>
        public bool HasMinumumAsset
        {
            get { return _hasMinumumAsset; }
            set
            {
                _hasMinumumAsset = value;

                OpenPreviewCommand.OnCanExecuteChanged();
                OpenEditorCommand.OnCanExecuteChanged();
                OpenExportCommand.OnCanExecuteChanged();
                SaveCommand.OnCanExecuteChanged();
            }
        }

        /// <summary>
        /// Set from the transformer's CanDo verdict in UpdateUserInfo.
        /// </summary>
        public bool IsOutputEnabled
        {
            get { return _isOutputEnabled; }
            set
            {
                _isOutputEnabled = value;

                OpenPreviewCommand.OnCanExecuteChanged();
                OpenEditorCommand.OnCanExecuteChanged();
                OpenExportCommand.OnCanExecuteChanged();
                SaveCommand.OnCanExecuteChanged();
            }
        }

        /// <summary>
        /// ParametersChanged is accepted only when an output id exists and the state is not
        /// NotReady, so it cannot hide a pending recompilation. Example: after a theme switch
        /// (NotReady, no id) a parameter edit leaves NotReady; after a successful run (Ready, id
        /// set) it becomes ParametersChanged.
        /// </summary>
        public SmartDocumetState OutputDocumentState
        {
            get
            {
                return _outputDocumentState;
            }
            set
            {
                if (value == SmartDocumetState.ParametersChanged)
                {
                    if (!OutputDocumentId.HasValue || _outputDocumentState == SmartDocumetState.NotReady)
                    {
                        return;
                    }
                }
                _outputDocumentState = value;
            }
        }

        /// <summary>
        /// Set false while transformation progress is shown.
        /// </summary>
        public bool IsEnableUI
        {
            get { return _isEnableUI; }
            set
            {
                _isEnableUI = value;
                SendNotifyPropertyChanged("IsEnableUI");
            }
        }

        /// <summary>
        /// Reading it creates the progress display if none exists yet.
        /// </summary>
        public bool IsProgressRunning
        {
            get
            {
                return this.ProgressDisplay.IsRunning;
            }
        }

        private ProgressDisplay ProgressDisplay
        {
            get
            {
                if (_progressDisplay == null)
                {
                    _progressDisplay = new ProgressDisplay();
                }
                return _progressDisplay;
            }
        }

        /// <summary>
        /// Pairs with StopProgress: the cancel handler is attached here and removed there, and the
        /// UI is disabled in between.
        /// </summary>
        public void StartProgress()
        {
            this.ProgressDisplay.JobCanceling += ProgressDisplay_JobCanceling;
            this.ProgressDisplay.JobStarted(true);
            IsEnableUI = false;
        }

        public void StopProgress()
        {
            this.ProgressDisplay.JobCanceling -= ProgressDisplay_JobCanceling;
            this.ProgressDisplay.JobEnded();
            IsEnableUI = true;
            // Resetting the stage makes any later cancel request from the display do nothing.
            _currentProgressStage = SmartProgress.Stage.None;
        }

        /// <summary>
        /// Records the stage for cancel handling and shows its localized text with the completed
        /// percentage; stages without a case, such as None, show empty text.
        /// </summary>
        public void ReportProgress(SmartProgress.Stage progressStage, double completed)
        {
            string msg = string.Empty;
            _currentProgressStage = progressStage;
            switch (_currentProgressStage)
            {
                case SmartProgress.Stage.Transforming:
                    msg = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Smart.TransformationInProgress");
                    break;

                case SmartProgress.Stage.AnalyzingMedia:
                    msg = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Smart.AnalyzingMedia");
                    break;

                case SmartProgress.Stage.CreatingMovie:
                    msg = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Smart.CreatingMovie");
                    break;

                case SmartProgress.Stage.Completed:
                    msg = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Smart.TransformationCompleted");
                    break;

                case SmartProgress.Stage.Canceled:
                    msg = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Smart.TransformationCanceled");
                    break;

                case SmartProgress.Stage.Failure:
                    msg = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Smart.TransformationFailure");
                    break;
            }
            ProgressDisplay.ProgressChanged(completed, msg);
        }

        /// <summary>
        /// Marshals OnPropertyChanged synchronously onto the UI dispatcher; with no dispatcher set,
        /// the notification is dropped.
        /// </summary>
        public void SendNotifyPropertyChanged(string propName)
        {
            if (_uiDispatcher != null)
            {
                _uiDispatcher.Invoke(DispatcherPriority.Send, new NotifyPropertyChangedDelegate(NotifyPropertyChanged), propName);
            }
        }

        private void NotifyPropertyChanged(string info)
        {
            OnPropertyChanged(info);
        }

        /// <summary>
        /// Cancel from the progress display takes effect only while media is analyzed or the movie
        /// is created; in any other stage it is ignored.
        /// </summary>
        private void ProgressDisplay_JobCanceling(object sender, EventArgs e)
        {
            if (_currentProgressStage == SmartProgress.Stage.AnalyzingMedia ||
                _currentProgressStage == SmartProgress.Stage.CreatingMovie)
            {
                this.CancelTransformation();
            }
        }
        #endregion Property

        #region Media & Audio

        /// <summary>
        /// Items rebuilt from the video sub-collection; the setter keeps the old list when the new
        /// one compares equal item by item.
        /// </summary>
        public List<MediaItem> VideoList
        {
            get
            {
                return _videoList;
            }
            set
            {
                SetVideoList(value);
            }
        }

        /// <summary>
        /// Returns false and keeps the current items when the new list equals the old one under
        /// MediaItemComparer; otherwise it replaces the list and notifies. On false, callers
        /// refresh the existing items instead.
        /// </summary>
        private bool SetVideoList(List<MediaItem> list)
        {
            if (_videoList != null)
            {
                if (_videoList.SequenceEqual(list, MediaItemComparer))
                {
                    return false;
                }
            }

            _videoList = list;
            OnPropertyChanged("VideoList");
            return true;
        }

        public List<MediaItem> AudioList
        {
            get
            {
                return _audioList;
            }
            set
            {
                SetAudioList(value);
            }
        }

        /// <summary>
        /// Audio counterpart of SetVideoList, with the same return contract.
        /// </summary>
        private bool SetAudioList(List<MediaItem> list)
        {
            if (_audioList != null)
            {
                if (_audioList.SequenceEqual(list, MediaItemComparer))
                {
                    return false;
                }
            }

            _audioList = list;
            OnPropertyChanged("AudioList");
            return true;
        }

        public SelectionModel<uint> SelectionVideoModel
        {
            get
            {
                return _selectionVideoModel;
            }
        }

        public SelectionModel<uint> SelectionAudioModel
        {
            get
            {
                return _selectionAudioModel;
            }
        }

        /// <summary>
        /// Reading returns the live selection list. Writing replaces its contents, makes the first
        /// new item current and notifies; null clears the selection.
        /// </summary>
        public IList<uint> SelectedVideoItems
        {
            get
            {
                return _selectionVideoModel.SelectedItems;
            }
            set
            {
                _selectionVideoModel.SelectedItems.Clear();
                if (value != null)
                {
                    _selectionVideoModel.AddItems(value);
                }

                if (_selectionVideoModel.SelectedItems.Count > 0)
                {
                    _selectionVideoModel.CurrentItem = _selectionVideoModel.SelectedItems[0];
                }

                OnPropertyChanged("SelectedVideoItems");
            }
        }

        /// <summary>
        /// Audio counterpart of SelectedVideoItems, with the same rules.
        /// </summary>
        public IList<uint> SelectedAudioItems
        {
            get
            {
                return _selectionAudioModel.SelectedItems;
            }
            set
            {
                _selectionAudioModel.SelectedItems.Clear();
                if (value != null)
                {
                    _selectionAudioModel.AddItems(value);
                }

                if (_selectionAudioModel.SelectedItems.Count > 0)
                {
                    _selectionAudioModel.CurrentItem = _selectionAudioModel.SelectedItems[0];
                }

                OnPropertyChanged("SelectedAudioItems");
            }
        }

        /// <summary>
        /// Clears the selection without touching CurrentItem.
        /// </summary>
        public void ClearVideoSelection()
        {
            _selectionVideoModel.SelectedItems.Clear();
            OnPropertyChanged("SelectedVideoItems");
        }

        public void ClearAudioSelection()
        {
            _selectionAudioModel.SelectedItems.Clear();
            OnPropertyChanged("SelectedAudioItems");
        }

        /// <summary>
        /// Refreshes the view model.
        /// </summary>
        /// <param name="clearModel">Flag that indicates to clear model.</param>
        public void Refresh(bool clearModel)
        {
            // With no change info no added items can be found, so both selections end up cleared.
            UpdateVideoList(null);
            UpdateAudioList(null);
        }

        /// <summary>
        /// Adds the db video to the smart collection
        /// </summary>
        /// <param name="dbObjects">List of the db objects.</param>
        public void AddDbVideo(IList<IDbObject> dbObjects)
        {
            // Sub-records are remembered only when the add command reports success;
            // UpdateLastUsedSmartCollection later matches clips against them.
            if (!CommandHelper.AddDbVideo(dbObjects))
                return;
            AppendUsedDbSubRecords(dbObjects);
        }

        /// <summary>
        /// Adds the db audio to the smart collection.
        /// </summary>
        /// <param name="dbObjects">List of the db objects.</param>
        public void AddDbAudio(IList<IDbObject> dbObjects)
        {
            // Audio inserts do not record sub-records.
            CommandHelper.AddDbAudio(dbObjects);
        }

        /// <summary>
        /// Adds the db audio to the smart collection.
        /// </summary>
        /// <param name="insertInfos">List of the IDInsertInfo</param>
        public void AddDbAudio(List<IDInsertInfo> insertInfos)
        {
            // Queued rather than run at once, so the insert happens after the caller has returned.
            UiDispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(() =>
            {
                CommandHelper.AddDbAudio(insertInfos);
            }));
        }

        /// <summary>
        /// Adds the db audio to the smart collection.
        /// </summary>
        /// <param name="insertInfos">List of RecordInsertInfo</param>
        /// <param name="dbObjects">List of the db objects.</param>
        public void AddDbAudio(List<RecordInsertInfo> insertInfos, IList<IDbObject> dbObjects)
        {
            // Only the insert infos are used; the command is queued on the UI dispatcher like the
            // ID overload.
            UiDispatcher.BeginInvoke(DispatcherPriority.Send, new ThreadStart(() =>
            {
                CommandHelper.AddDbAudio(insertInfos);
            }));
        }

        /// <summary>
        /// Inserts the DB video to the smart collection
        /// </summary>
        /// <param name="dbObjects">List of the db objects.</param>
        public void InsertDbVideo(IList<IDbObject> dbObjects, int index)
        {
            // Inserts at the given list position; sub-records are recorded only when the insert
            // succeeds.
            if (!CommandHelper.InsertDbVideo(dbObjects, index))
                return;
            AppendUsedDbSubRecords(dbObjects);
        }

        /// <summary>
        /// Inserts the db audio to the smart collection.
        /// </summary>
        /// <param name="dbObjects">List of the db objects.</param>
        public void InsertDbAudio(IList<IDbObject> dbObjects, int index)
        {
            // Inserts audio at the given position without recording sub-records.
            CommandHelper.InsertDbAudio(dbObjects, index);
        }

        /// <summary>
        /// Deletes the video clips.
        /// </summary>
        /// <param name="clipIndices">List of the clip indices.</param>
        public void DeleteVideoClips(List<uint> clipIndices)
        {
            CommandHelper.DeleteVideoClips(clipIndices);
        }

        /// <summary>
        /// Deletes the audio clips.
        /// </summary>
        /// <param name="clipIndices">List of the clip indices.</param>
        public void DeleteAudioClips(List<uint> clipIndices)
        {
            CommandHelper.DeleteAudioClips(clipIndices);
        }

        /// <summary>
        /// Clears the content.
        /// </summary>
        public void ClearContent()
        {
            // The command reports whether the project was actually reset; only then is the output
            // format marked undefined, so the next first clip can define it.
            bool needToReset = CommandHelper.ClearContentCommand();
            if (!needToReset)
                return;

            IsVideoSettingsDefined = false;
        }

        /// <summary>
        /// Moves a set of the video items.
        /// </summary>
        /// <param name="clipIndices">List of the clip indices. Must be sorted in descending order to correctly move items.</param>
        /// <param name="index">Index of the item where the first element of the items should be moved.  Must be the last item index in order change order items!</param>
        public void MoveVideoClips(List<uint> clipIndices, uint index)
        {
            CommandHelper.MoveVideoClips(clipIndices, index);
        }

        /// <summary>
        /// Moves a set of the audio items.
        /// </summary>
        /// <param name="index">Index of the item where the first element of the items should be moved.  Must be the last item index in order change order items!</param>
        /// <param name="clipIndices">List of the clip indices. Must be sorted in descending order to correctly move items.</param>
        public void MoveAudioClips(List<uint> clipIndices, uint index)
        {
            CommandHelper.MoveAudioClips(clipIndices, index);
        }

        /// <summary>
        /// Rebuilds the last-used collection tag. The tag is deleted and added again; the method
        /// returns at that point if the query service is missing. Otherwise the records behind the
        /// current clips are collected: video clips that came from a sub-record are matched against
        /// the remembered sub-records and get a newly added copy, while other clips use their
        /// primary record.
        /// </summary>
        public void UpdateLastUsedSmartCollection()
        {
            IAssetDb assetdb = PublicInterface.Get<IAssetDb>();
            string latestSmartCollectionReservatStr = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Smart.LatestSmartCollection");
            assetdb.DeleteSystemTag(SystemTagsClass.Collection, latestSmartCollectionReservatStr);
            assetdb.AddSystemTag(SystemTagsClass.Collection, latestSmartCollectionReservatStr);

            IAssetDbQuery udbQuery = PublicInterface.Get<IAssetDbQuery>();
            if (udbQuery == null)
            {
                return;
            }

            // For object System.Collections.Generic.List SubRecord-Tag cannot be stored
            // spec: For super record, instead of sub record, is stored.
            IList<DbSubRecord> checkedSubrecords = new List<DbSubRecord>();
            IList<uint> recordIds = new List<uint>();
            uint recordId = 0;
            uint videoClipCount = VideoCollection.Count;
            uint audioClipCount = AudioCollection.Count;
            // A clip without a sub-id path uses its primary record id.
            for (uint clipIndex = 0; clipIndex < videoClipCount; ++clipIndex)
            {
                uint primaryDbRecordId = VideoCollection.GetPrimaryDbRecordId(clipIndex);
                uint[] idPath = VideoCollection.GetSubIdPath(clipIndex);
                if (idPath == null || idPath.Length == 0)
                {
                    recordId = primaryDbRecordId;
                }
                else
                {
                    if (_usedDbSubRecords != null)
                    {
                        // Each remembered sub-record serves one clip at most, because
                        // checkedSubrecords excludes it once used. A match needs the super
                        // record's id to equal the clip's primary id and the paths to agree
                        // element by element. Example: clip path [2,5] matches a stored [2,5] but
                        // not [2] or [2,6].
                        foreach (DbSubRecord subrecord in _usedDbSubRecords)
                        {
                            if (!checkedSubrecords.Contains(subrecord))
                            {
                                IDbObject dbObject = udbQuery.GetDbObject(subrecord.SuperRecordId);
                                if (dbObject != null)
                                {
                                    if (dbObject.Record.Id == primaryDbRecordId && idPath.Length == subrecord.SubIdPath.Length)
                                    {
                                        bool equal = true;
                                        for (int i = 0; i < idPath.Length; ++i)
                                        {
                                            if ((int)idPath[i] != subrecord.SubIdPath[i])
                                            {
                                                equal = false;
                                                break;
                                            }
                                        }
                                        if (equal)
                                        {
                                            // A new record is added with the same type, super
                                            // record, path and display names; its id is collected
                                            // only if the add succeeds.
                                            DbSubRecord dbSubRecord = new DbSubRecord(subrecord.AssetType, subrecord.SuperRecordId, subrecord.SubIdPath);
                                            dbSubRecord.DisplayName = subrecord.DisplayName;
                                            dbSubRecord.DisplayGroupName = subrecord.DisplayGroupName;
                                            if (assetdb.AddRecord(dbSubRecord))
                                            {
                                                checkedSubrecords.Add(subrecord);
                                                recordId = dbSubRecord.Id;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Zero ids are skipped.
                if (recordId != 0)
                {
                    recordIds.Add(recordId);
                }
            }

            // Audio clips contribute their primary record id whenever it is non-zero.
            for (uint clipIndex = 0; clipIndex < audioClipCount; ++clipIndex)
            {
                recordId = AudioCollection.GetPrimaryDbRecordId(clipIndex);
                if (recordId != 0)
                {
                    recordIds.Add(recordId);
                }
            }

            // Tags all collected ids through a single CommandHelper call.
            CommandHelper.AddLastUsedSmartCollectionTags(recordIds);
        }
        #endregion Media & Audio

        #region Process DropEventArgs

        /// <summary>
        /// Sets the drag effect for a drop onto the project and explains rejections. Any offline
        /// item triggers the relink offer and refuses the whole drop. Otherwise the drop is
        /// accepted as a copy if at least one item fits this mode or is audio; file-system drops
        /// and other data are refused.
        /// </summary>
        public void ProcessDropEventArgs(DropEventArgs e)
        {
            bool isIllegalAccepted = false;
            // if AssetDb item
            if (e.DragEventArgs.Data.GetDataPresent(DragDropFormats.DbObjectList))
            {
                IList<IDbObject> dbObjects = DataObjectHelper.GetData(e.DragEventArgs.Data, DragDropFormats.DbObjectList) as IList<IDbObject>;
                if (dbObjects != null && dbObjects.Count > 0)
                {
                    // A single offline item is enough to refuse; the user may relink the media,
                    // but this drop still gets no effect.
                    if (dbObjects.FirstOrDefault(obj => (obj.Record.StatusFlags & DbRecordStatusFlags.Offline) != 0) != null)
                    {
                        IMissingMediaModel relinkModel = PublicInterface.Get<IMissingMediaModel>();
                        if (relinkModel != null)
                        {
                            if (relinkModel.ShowRelinkNotification())
                            { 
                                relinkModel.RelinkMedia(dbObjects);
                            }
                        }

                        e.DragEventArgs.Effects = DragDropEffects.None;
                        return;
                    }
                    // Acceptance needs only one suitable item; unsuitable ones are not filtered
                    // out here.
                    bool isAccepted = dbObjects.Any(dbObject => ((dbObject.Record.StatusFlags & DbRecordStatusFlags.Offline) == 0)
                                && (GraphicFitWithMode(dbObject) || dbObject.Record.AssetType == AudioAssetType || dbObject.Record.AssetType == SoundStageAssetType));

                    e.DragEventArgs.Effects = (isAccepted) ? DragDropEffects.Copy : DragDropEffects.None;
                    e.Handled = true;

                    // Leaves before the SmartSlide check when every item is offline.
                    if (IsAllMediaMissing(dbObjects))
                    {
                        return;
                    }

                    // In SmartSlide this records whether the items would suit a movie project,
                    // which picks the rejection message below.
                    if (Mode == BarTool.Mode.SmartSlide)
                    {                       
                        isIllegalAccepted = IsAcceptedWithSmartMovie(dbObjects);
                    }
                }
            }
            else
            {
                // Files dragged from outside the asset database are refused with an explanatory
                // message box.
                if (e.DragEventArgs.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    InfoMessage = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Smart.DragFromWrongSources");

                    e.DragEventArgs.Effects = DragDropEffects.None;
                    e.Handled = true;

                    return;
                }
                e.DragEventArgs.Effects = DragDropEffects.None;
                e.Handled = true;
            }

            // A rejected drop whose source allowed copying gets a message: the SmartSlide hint
            // when the items would suit a movie, otherwise the mode's own text.
            if (e.DragEventArgs.Effects == DragDropEffects.None && ((e.DragEventArgs.AllowedEffects & DragDropEffects.Copy) != 0))
            {
                InfoMessage = isIllegalAccepted ? LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Smart.SmartSlide.WrongSourcesForProject") : GetWrongSourcesMessage();                
            }
        }

        /// <summary>
        /// True if any online item is video, picture, audio or sound stage.
        /// </summary>
        public bool IsAcceptedWithSmartMovie(IList<IDbObject> dbObjects)
        {
            return dbObjects.Any(dbObject => ((dbObject.Record.StatusFlags & DbRecordStatusFlags.Offline) == 0)
                        && (dbObject.Record.AssetType == VideoAssetType
                        || dbObject.Record.AssetType == PictureAssetType
                        || dbObject.Record.AssetType == AudioAssetType
                        || dbObject.Record.AssetType == SoundStageAssetType));
        }

        /// <summary>
        /// True when every item is offline, which LINQ's All also reports for an empty list.
        /// </summary>
        public bool IsAllMediaMissing(IList<IDbObject> dbObjects)
        {
            return dbObjects.All(dbObject => ((dbObject.Record.StatusFlags & DbRecordStatusFlags.Offline) != 0));
        }

        /// <summary>
        /// Splits online objects into video/picture items and audio items. Mode-fitting objects go
        /// to media when they are sub-records of a file record, scenes, or recognized as video, and
        /// otherwise to audio if recognized as audio. Other objects go to audio only by asset type.
        /// Offline objects are dropped, and both lists stay empty if no media manager is
        /// registered.
        /// </summary>
        public void SeparateMediaObjects(IList<IDbObject> dbObjects, out IList<IDbObject> mediaObjects, out IList<IDbObject> audioObjects)
        {
            mediaObjects = new List<IDbObject>();
            audioObjects = new List<IDbObject>();

            IMediaManager mediaManager = PublicInterface.Get<IMediaManager>();
            if (mediaManager == null)
            {
                return;
            }

            foreach (IDbObject dbObject in dbObjects)
            {
                if (((dbObject.Record.StatusFlags & DbRecordStatusFlags.Offline) == 0)
                            && GraphicFitWithMode(dbObject))
                {
                    var superRecord = dbObject.Record as DbSubRecord;

                    if (superRecord != null && superRecord.SuperRecord is DbFileRecord
                        || (dbObject.Record.StatusFlags & DbRecordStatusFlags.Scene) != 0
                        || mediaManager.QueryMediaObject(dbObject.Record.Guid, SourceCategories.Video))
                    {
                        mediaObjects.Add(dbObject);
                    }
                    else if (mediaManager.QueryMediaObject(dbObject.Record.Guid, SourceCategories.Audio))
                    {
                        audioObjects.Add(dbObject);
                    }
                }
                else if ((dbObject.Record.StatusFlags & DbRecordStatusFlags.Offline) == 0)
                {
                    if (dbObject.Record.AssetType == AudioAssetType
                        || dbObject.Record.AssetType == SoundStageAssetType)
                    {
                        audioObjects.Add(dbObject);
                    }
                }
            }
        }

        /// <summary>
        /// Online, mode-fitting objects become record inserts by guid.
        /// </summary>
        public RecordInsertInfo[] GetAdmissibleVideos(IList<IDbObject> dbObjects)
        {
            return dbObjects
                .Where(dbObject => ((dbObject.Record.StatusFlags & DbRecordStatusFlags.Offline) == 0)
                        && GraphicFitWithMode(dbObject))
                        .Select(dbObject => new RecordInsertInfo(dbObject.Record.Guid))
                        .ToArray();
        }

        /// <summary>
        /// No offline or mode filtering happens here. Scene sub-records become scene inserts with
        /// the super record id and the path cast to uint; everything else becomes a record insert.
        /// Returns whether anything was produced.
        /// </summary>
        public bool GetAdmissibleMedia(IList<IDbObject> dbObjects, out List<RecordInsertInfo> insertInfos, out List<SceneInsertInfo> sceneInfos)
        {
            insertInfos = new List<RecordInsertInfo>();
            sceneInfos = new List<SceneInsertInfo>();

            foreach (IDbObject dbObject in dbObjects)
            {
                if (dbObject.Record is DbSubRecord && (dbObject.Record.StatusFlags & DbRecordStatusFlags.Scene) == DbRecordStatusFlags.Scene)
                {
                    DbSubRecord dbSubRec = (DbSubRecord)dbObject.Record;

                    uint[] sceneIds = new uint[dbSubRec.SubIdPath.Length];
                    for (uint i = 0; i < dbSubRec.SubIdPath.Length; ++i)
                    {
                        sceneIds[i] = (uint)dbSubRec.SubIdPath[i];
                    }
                    sceneInfos.Add(new SceneInsertInfo(dbSubRec.SuperRecordId, sceneIds));
                }
                else
                {
                    insertInfos.Add(new RecordInsertInfo(dbObject.Record.Guid));
                }
            }
            return insertInfos.Count > 0 || sceneInfos.Count > 0;
        }

        /// <summary>
        /// Returns null, not an empty array, when no media manager is registered; otherwise it
        /// returns the online items that are audio by asset type or by the media check.
        /// </summary>
        public RecordInsertInfo[] GetAdmissibleAudios(IList<IDbObject> dbObjects)
        {
            IMediaManager mediaManager = PublicInterface.Get<IMediaManager>();
            if (mediaManager == null)
            {
                return null;
            }

            return dbObjects
                .Where(dbObject => ((dbObject.Record.StatusFlags & DbRecordStatusFlags.Offline) == 0)
                        && (dbObject.Record.AssetType == AudioAssetType
                        || dbObject.Record.AssetType == SoundStageAssetType
                        || mediaManager.QueryMediaObject(dbObject.Record.Guid, SourceCategories.Audio)))
                .Select(dbObject => new RecordInsertInfo(dbObject.Record.Guid))
                .ToArray();
        }

        #endregion Process DropEventArgs

        #region Private methods

        /// <summary>
        /// Updates the video/media list.
        /// </summary>
        /// <param name="changes">Changes in the document.</param>
        private void UpdateVideoList(IList<ObjectChangedInfo> changes)
        {
            // There is nothing to mirror without a video sub-collection.
            if (VideoCollection == null)
            {
                return;
            }

            // The selection before the rebuild, used to pick a neighbour after deletions.
            IList<uint> prevMediaItems = SelectedVideoItems.ToList();

            // If the rebuilt list equals the current one, the existing items are kept and told to
            // refresh with the changes instead.
            if (!SetVideoList(GetUpdatedMediaList(VideoCollection)))
            {
                foreach (MediaItem item in VideoList)
                {
                    item.Refresh(changes, ViewChangeStates.notspecified);
                }
            }

            // Drives whether the output commands are available.
            HasMinumumAsset = VideoList.Count > 0;

            // The output format follows the first clip on the first update, while _prevFirstObjId
            // is still 0, and whenever the first clip's record changes while no format is defined.
            // Example: when record 23 replaces record 17 in front and IsVideoSettingsDefined is
            // false, the format is derived again from the new first clip.
            if (_prevFirstObjId == 0 || (_prevFirstObjId != VideoCollection.GetPrimaryDbRecordId(0) && !IsVideoSettingsDefined))
            {
                SetOutputVideoSettings();
            }
            _prevFirstObjId = VideoCollection.GetPrimaryDbRecordId(0);

            // Without change info the state stays None, which selects nothing.
            MediaObjectsChangedState state = MediaObjectsChangedState.None;
            if (changes != null)
            {
                state = GetObjectChangedState(VideoCollection, changes);
            }

            // Additions and moves select the added items; deletions select the item before the
            // lowest previously selected one.
            if (state == MediaObjectsChangedState.Moved || state == MediaObjectsChangedState.None)
            {
                SelectedVideoItems = SelectAddedMediaItems(VideoList, changes);
            }
            else if (state == MediaObjectsChangedState.Deleted)
            {
                SelectedVideoItems = GetSelectedMediaItemsAfterDelete(prevMediaItems, VideoCollection);
            }
        }

        /// <summary>
        /// Updates the audio list.
        /// </summary>
        /// <param name="changes">Changes in the document.</param>
        private void UpdateAudioList(IList<ObjectChangedInfo> changes)
        {
            // Same flow as UpdateVideoList, without the asset flag and the output format handling.
            if (AudioCollection == null)
            {
                return;
            }

            IList<uint> prevMediaItems = SelectedAudioItems.ToList();

            if (!SetAudioList(GetUpdatedMediaList(AudioCollection)))
            {
                foreach (MediaItem item in AudioList)
                {
                    item.Refresh(changes, ViewChangeStates.notspecified);
                }
            }

            MediaObjectsChangedState state = MediaObjectsChangedState.None;
            if (changes != null)
            {
                state = GetObjectChangedState(AudioCollection, changes);
            }

            if (state == MediaObjectsChangedState.Moved || state == MediaObjectsChangedState.None)
            {
                SelectedAudioItems = SelectAddedMediaItems(AudioList, changes);
            }
            else if (state == MediaObjectsChangedState.Deleted)
            {
                SelectedAudioItems = GetSelectedMediaItemsAfterDelete(prevMediaItems, AudioCollection);
            }
        }

        /// <summary>
        /// Gets the updated media list.
        /// </summary>
        /// <param name="coll">Smart collection.</param>
        /// <returns>Collection of the media items.</returns>
        private List<MediaItem> GetUpdatedMediaList(ISmartCollection coll)
        {
            List<MediaItem> items = new List<MediaItem>();

            // Each clip becomes a new MediaItem holding its position as index, so indices match
            // the sub-collection order.
            for (uint i = 0; i < coll.Count; ++i)
            {
                IBaseClip clip = coll.GetObject(i).As<IBaseClip>();
                MediaItem item = new MediaItem(this, clip, (uint)i);
                items.Add(item);
            }
            Dbg.Write(DbgLevel.General, "SmartModel.GetUpdatedMediaList", string.Concat("Add media/audio: ", items.Count));

            return items;
        }

        /// <summary>
        /// Gets the collection of the selected media after deleting clips.
        /// </summary>
        /// <param name="selectedMediaItems">List of the indices of selected media.</param>
        /// <param name="coll">Smart collection of the previous clips.</param>
        /// <returns>List of the indices of newly selected media after deletion.</returns>
        private IList<uint> GetSelectedMediaItemsAfterDelete(IList<uint> selectedMediaItems, ISmartCollection coll)
        {
            IList<uint> newMediaItems = new List<uint>();

            Dbg.Write(DbgLevel.General, "SmartModel.SelectMediaItemsAfterDelete", string.Concat("Items count: ", selectedMediaItems.Count));

            // Selects the item just before the lowest previously selected index, or index 0 when
            // that was the first item and items remain. Example: a selection of {3,5} gives {2};
            // {0} with items left gives {0}; {0} in an emptied list gives nothing.
            if (selectedMediaItems != null && selectedMediaItems.Count > 0)
            {
                uint index = selectedMediaItems.Min();
                if (index > 0)
                {
                    newMediaItems.Add(index - 1);
                }
                else if (coll.Count > 0)
                {
                    newMediaItems.Add(0);
                }
            }

            return newMediaItems;
        }

        /// <summary>
        /// Gets the object changed state.
        /// </summary>
        /// <param name="coll">Smart collection.</param>
        /// <param name="changes">Changes in the document.</param>
        /// <returns>Object change state.</returns>
        private MediaObjectsChangedState GetObjectChangedState(ISmartCollection coll, IList<ObjectChangedInfo> changes)
        {
            bool isDeleted = false;
            bool hasClipsChanges = false;
            // Scans the changes in order. The Modified entry for this collection marks the start
            // of its child changes, and the next Modified entry ends the scan. In that range an
            // Added change returns Moved if a Deleted came before it and None otherwise, and
            // deletions alone give Deleted. Example: [Modified(coll), Deleted, Added] is Moved;
            // [Modified(coll), Deleted] is Deleted; [Modified(coll), Added] is None.
            foreach (ObjectChangedInfo change in changes)
            {
                if (change.ChangeType == ObjectChangeType.Modified)
                {
                    if (hasClipsChanges)
                    {
                        // TransitionId is same as Audio Collection. We use this to identify when audio collection is changed.
                        break;
                    }
                    if (change.ObjectId == coll.ObjectId)
                    {
                        hasClipsChanges = true;
                        continue;
                    }
                }
                if (hasClipsChanges)
                {
                    // case new child added
                    if (change.ChangeType == ObjectChangeType.Added)
                    {
                        return (isDeleted) ? MediaObjectsChangedState.Moved : MediaObjectsChangedState.None;
                    }

                    // case child removed
                    if (change.ChangeType == ObjectChangeType.Deleted)
                    {
                        isDeleted = true;
                    }
                }
            }
            if (!isDeleted)
            {
                return MediaObjectsChangedState.None;
            }
            return MediaObjectsChangedState.Deleted;
        }

        /// <summary>
        /// Selects the added media items.
        /// </summary>
        /// <param name="MediaList">List of the media items.</param>
        /// <param name="changes">Changes in the document.</param>
        /// <returns>List of the indices of newly added media items.</returns>
        private List<uint> SelectAddedMediaItems(List<MediaItem> MediaList, IList<ObjectChangedInfo> changes)
        {
            if (changes == null)
            {
                return new List<uint>();
            }
            // Maps each Added change to the position of the item whose ClipId equals the changed
            // object id, and drops changes not found in this list. Example: an added clip at
            // position 4 yields [4], while an added audio clip is absent from the video list and
            // is skipped.
            return changes
                .Where(t => t.ChangeType == ObjectChangeType.Added)
                .Select(t => MediaList.FindIndex(mediaItem => mediaItem.ClipId == t.ObjectId))
                .Where(index => index > -1)
                .Select(index => (uint)index)
                .ToList();
        }

        /// <summary>
        /// Sets output video settings.
        /// </summary>
        /// <returns>Returns true if the output video settings changed, false otherwise.</returns>
        private bool SetOutputVideoSettings()
        {
            VideoFormat videoFormat;
            // Hands a first-clip format to the VideoSettings setter, which queues it as a document
            // command. Returns false when project settings do not ask for first-clip settings or
            // no format could be read.
            if (SetFirstClipBasedVideoSettings(out videoFormat))
            {
                VideoSettings = videoFormat;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Derives an output format from the first video item, but only when the project settings
        /// enable this. Any missing piece (settings, items, clip, resolution or source info)
        /// returns false with a default format.
        /// </summary>
        private bool SetFirstClipBasedVideoSettings(out VideoFormat videoFormat)
        {
            videoFormat = new VideoFormat();
            IProjectSettingsInspectorControlPanelModel settings = PublicInterface.Get<IProjectSettingsInspectorControlPanelModel>();
            if (settings == null)
            {
                return false;
            }
            if (!settings.IsUseFirstClipSettings)
            {
                return false;
            }
            if (VideoList.Count == 0)
            {
                return false;
            }
            IObjectSnapshot clip = VideoList[0].Clip;
            if (clip == null)
            {
                return false;
            }
            IResolution res = clip.As<IResolution>();
            if (res == null)
            {
                return false;
            }
            VideoSourceInfo vf;
            // Source info is read at time zero of the clip.
            if (res.GetVideoSourceInfo(new MTime(0), out vf) == false)
            {
                return false;
            }
            // For pictures the frame length comes from the default video standard instead of the
            // clip: about 0.0334 s for NTSC and 0.04 s otherwise.
            if (VideoList[0].IsPicture)
            {
                if (VideoStandard.Default == VideoStandard.NTSC)
                {
                    // Output video settings for NTSC:
                    // In case of Image FrameLength is set as 29.97.
                    videoFormat.FrameLength = (MTime)(1 / 29.97);
                }
                else
                {
                    // Output video settings for PAL:
                    // In case of Image FrameLength is set as 25.
                    videoFormat.FrameLength = (MTime)(1 / 25.0);
                }
            }
            else
            {
                // Output video settings:
                // In case of Video FrameLength is set as Video Frame Length.
                videoFormat.FrameLength = vf.VideoFormat.FrameLength;
            }

            // Interlacing, pixel aspect, size and stereo mode are copied from the source in both
            // cases.
            videoFormat.InterlacedType = vf.VideoFormat.InterlacedType;
            videoFormat.PixelAspect = vf.VideoFormat.PixelAspect;
            videoFormat.PixelX = vf.VideoFormat.PixelX;
            videoFormat.PixelY = vf.VideoFormat.PixelY;
            videoFormat.StereoscopicType = vf.VideoFormat.StereoscopicType;
            return true;
        }

        /// <summary>
        /// Remembers each sub-record once, compared by super record id and sub-id path, so the same
        /// source added twice is stored only once; plain records are ignored.
        /// </summary>
        private void AppendUsedDbSubRecords(IEnumerable<IDbObject> dbObjects)
        {
            foreach (IDbObject dbObject in dbObjects)
            {
                DbSubRecord subRec = dbObject.Record as DbSubRecord;
                if (subRec != null)
                {
                    if (!_usedDbSubRecords.Any(storedSubRec => storedSubRec.SuperRecordId.Equals(subRec.SuperRecordId) &&
                        storedSubRec.SubIdPath.SequenceEqual(subRec.SubIdPath)))
                    {
                        _usedDbSubRecords.Add(subRec);
                    }
                }
            }
        }
        #endregion

       #region ClearContent command 

        public ModelCommand ClearContentCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// Clears the content only after the user answers Yes, which is also the default button.
        /// </summary>
        protected virtual void ExecuteClearContentCommand(object parameter)
        {
            if (BraverenMessageBox.Show(Application.Current.MainWindow, LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Smart.ClearProjectDialogMessage"), "SmartMovie", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes) != MessageBoxResult.Yes)
            {
                return;
            }
            this.ClearContent();
        }

        protected virtual bool CanClearContentCommand(object parameter)
        {
            return true;
        }

        #endregion ClearMedia command

        #region Smart settings

        /// <summary>
        /// Each read forces the bag and the bags directly inside it open and non-collapsible before
        /// returning it; the result is null until InitSettings has filled the bag.
        /// </summary>
        public ValuePropertyBag TheBag
        {
            get
            {
                if (_settingsBag.TheBag != null)
                {
                    _settingsBag.TheBag.IsExpanded = true;
                    _settingsBag.TheBag.CanCollapse = false;

                    foreach (ValuePropertyBase valueProperty in _settingsBag.TheBag.ValuePropertyList)
                    {
                        if (valueProperty is ValuePropertyBag)
                        {
                            (valueProperty as ValuePropertyBag).IsExpanded = true;
                            (valueProperty as ValuePropertyBag).CanCollapse = false;
                        }
                    }
                }
                return _settingsBag.TheBag;
            }
        }

        /// <summary>
        /// Apply new video settings
        /// </summary>
        /// <param name="settings"></param>
        public void ChangeVideoSettings(VideoFormat settings)
        {
            // Queued at Normal priority, so the caller returns before the document changes, and
            // VideoSettings keeps its old value until the collection reports the new format.
            UiDispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
            {
                CommandHelper.SetVideoSettings(settings);
            }));
        }

        /// <summary>
        /// Change interpolation.
        /// </summary>
        /// <param name="actions"></param>
        /// <param name="commit"></param>
        public void Interpolation(OperatorInterpolationAction[] actions, bool commit)
        {
            CommandHelper.Interpolation(actions, commit);
        }

        /// <summary>
        /// Change parameter properties.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="parameter_ids"></param>
        public void ParametersChanged(OperatorParameterAction action, int[] parameter_ids)
        {
            CommandHelper.ParametersChanged(action, parameter_ids);
        }

        /// <summary>
        /// Turns an edited bag property into a command. Interpolation actions are committed only
        /// when the property is no longer Changing, so intermediate values go out uncommitted;
        /// parameter actions carry the affected parameter ids. Other action types are ignored.
        /// </summary>
        private void BagChanged(ValuePropertyBase sender, string propertyName)
        {
            object actions;
            object parameters;
            _settingsBag.GetActionsForModifiedProperty(sender, out actions, out parameters);
            if (actions is OperatorInterpolationAction[])
            {
                bool changing = (sender.Changing);
                OnInterpolationChanged((OperatorInterpolationAction[])actions, !changing);
            }
            else if (actions is OperatorParameterAction)
            {
                OnParametersChanged((OperatorParameterAction)actions, parameters as int[]);
            }
        }

        /// <summary>
        /// String properties created by the bag do not push an update on every keystroke.
        /// </summary>
        private void BagDefaultPropertyCreated(object sender, PropertyCreatedArgs e)
        {
            ValuePropertyString valPropS = e.ValueProperty as ValuePropertyString;
            if (valPropS != null)
            {
                valPropS.UpDateOnEveryKey = false;
            }
        }

        /// <summary>
        /// Ignored until both a collection and a command sequence exist.
        /// </summary>
        private void OnInterpolationChanged(OperatorInterpolationAction[] actions, bool commit)
        {
            if (SmartCollection != null && _comSequence != null)
            {
                CommandHelper.Interpolation(actions, commit);
            }
        }

        private void OnParametersChanged(OperatorParameterAction action, int[] parameter_ids)
        {
            if (SmartCollection == null || _comSequence == null)
            {
                return;
            }
            CommandHelper.ParametersChanged(action, parameter_ids);
        }
        #endregion Smart settings

        #region Variables

        /// <summary>
        /// Selection state for each list, created in Initialize and registered as nested models.
        /// </summary>
        private SelectionModel<uint> _selectionVideoModel;
        private SelectionModel<uint> _selectionAudioModel;
        /// <summary>
        /// Primary record id of the first video clip at the last list update; 0 means none has been
        /// seen yet.
        /// </summary>
        private uint _prevFirstObjId = 0;

        /// <summary>
        /// Settings editor bag; InitModel replaces it and moves its event handlers to the new bag.
        /// </summary>
        private OperatorPropertyBag _settingsBag;

        /// <summary>
        /// Shared transformer service fetched in InitModel; null before that.
        /// </summary>
        private ITransformerService _transformerService;
        /// <summary>
        /// Set by CancelTransformation and cleared when a run subscribes.
        /// </summary>
        private bool _needCancelTransformating;
        /// <summary>
        /// Output state before the current run, restored when the run fails or is cancelled.
        /// </summary>
        private SmartDocumetState _previousOutputDocumentState;
        /// <summary>
        /// Stage of the current run as last reported; incoming updates are compared with it to
        /// switch GBMess objects.
        /// </summary>
        private UpdateEventArgs.SMARTStage _currentTransformationStage;
        /// <summary>
        /// GBMess objects per stage, created and disposed as a run passes through its stages.
        /// </summary>
        private GBMess _analyzingMedia;
        private GBMess _themeAlgoProcessing;
        private GBMess _movieCreation;
        private GBMess _totalTransformation;

        /// <summary>
        /// Stored theme index, written only by InitModel and SetTheme.
        /// </summary>
        private int _themeCurrentIndex;

        private Dispatcher _uiDispatcher;
        private string _specificErrorMessage;
        private string _genericErrorMessage;
        private string _infoMessage;
        private ProgressDisplay _progressDisplay;

        private bool _hasMinumumAsset;
        private bool _isOutputEnabled;
        private uint? _audioAssetType;
        private uint? _soundStageAssetType;
        private uint? _videoAssetType;
        private uint? _pictureAssetType;
        private string _audioInfo;
        private string _videoInfo;
        /// <summary>
        /// Read and written only through OutputDocumentState, whose setter filters
        /// ParametersChanged.
        /// </summary>
        private SmartDocumetState _outputDocumentState;
        private bool _isEnableUI;
        /// <summary>
        /// Stage last sent to the progress display; the cancel handler reads it.
        /// </summary>
        private SmartProgress.Stage _currentProgressStage;

        /// <summary>
        /// Both lists start empty, so a first rebuild of an empty collection counts as unchanged
        /// and raises no notification.
        /// </summary>
        private List<MediaItem> _videoList = new List<MediaItem>();
        private List<MediaItem> _audioList = new List<MediaItem>();
        /// <summary>
        /// Sub-records of added video, kept for matching in UpdateLastUsedSmartCollection and
        /// cleared when the video list becomes empty.
        /// </summary>
        private readonly List<DbSubRecord> _usedDbSubRecords = new List<DbSubRecord>();
        #endregion Variables
    }
}
