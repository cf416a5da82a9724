/*
 * Drives an editor in which the user picks a Soundstage music variation through three chained
 * category selectors, previews it and writes it back into a document, a sequence or the asset
 * library. Assigning objData loads the variation, picks a state object that decides which main
 * command the UI offers, and builds one provider from the soundstage service that all three
 * CategoryViews share. A dispatcher timer polls the provider every 500 ms to keep IsPreviewPlaying
 * current, and duration or selection changes stop playback first. Save paths first push the
 * current selection into the document as a command, then ask the document manager to save the
 * variation to the library. The constructor must obtain all its services, or Initialize shuts the
 * model down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Input;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.Smart;
using Braveren.NGStudio.Editors.SoundstageExtEditor;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;
using Braveren.TaltaNia.Commands.Sequence;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using ICommand = System.Windows.Input.ICommand;

namespace Braveren.NGStudio.Editors.SoundstageEditor
{
    #region SoundstageEditorModel

    /// <summary>
    /// Implements both the editor model and the state interface, forwarding the state members to
    /// whichever ISoundstageEditorState object SetState installed.
    /// </summary>
    internal class SoundstageEditorModel : EditorModel, ISoundstageEditorModel, ISoundstageEditorState
    {
        #region fields

        /// <summary>
        /// Set to true only as the last step of a constructor that obtained all four services;
        /// Initialize checks it.
        /// </summary>
        private readonly bool _isConstructed;

        private ISoundstageProvider _provider;
        private DispatcherTimer _timer;
        private bool _isPreviewPlaying;
        private readonly IErrorHandler _errorHandler;
        private ISoundstageVariation _currentVariation;
        private ISoundstageEditorState _state;
        private ICommand _getMoreCommand;
        /// <summary>
        /// Set to 3 seconds in the constructor; within this class it is only read and written
        /// through MinDuration.
        /// </summary>
        private MTime _min_duration;
        /// <summary>
        /// Starts at 0, so until a valid rate or length is assigned, FrameLength computes 1/0.0 and
        /// returns positive infinity.
        /// </summary>
        private double _frameRate;


        #endregion

        #region Implementation of ISoundstageEditorModel
        public string Description { get { return "SoundstageEditor model"; } }

        public CategoryView Category0 { get; private set; }
        public CategoryView Category1 { get; private set; }
        public CategoryView Category2 { get; private set; }

        /// <summary>
        /// The provider owns the duration; the setter does nothing when the value is unchanged, so
        /// no reload or notification happens.
        /// </summary>
        public MTime Duration
        {
            get { return Provider.SelectionDuration; }
            set
            {
                if (Provider.SelectionDuration != value)
                {
                    // Preview is stopped because the selection is about to be reloaded under a
                    // different duration.
                    StopPreview();

                    // Category2 is the last selector in the chain; its selection is remembered
                    // before the reload because LoadItemsAndResetSelection clears it, then
                    // restored if the item still exists.
                    Category2.RememberSelection();
                    Provider.SelectionDuration = value;
                    Category2.LoadItemsAndResetSelection();
                    Category2.TryRestoreSelection();

                    OnPropertyChanged("Duration");
                }
            }
        }

        public MTime MinDuration
        {
            get { return _min_duration; }
            set
            {
                _min_duration = value;
            }
        }


        /// <summary>
        /// Rejects NaN, infinity and zero so that FrameLength, computed as 1/FrameRate, stays
        /// finite once a rate is set.
        /// </summary>
        public double FrameRate
        {
            get { return _frameRate; }
            private set
            {
                if (_frameRate == value) return;
                if (double.IsNaN(value) || double.IsInfinity(value) || value == 0) return;

                _frameRate = value;
                OnPropertyChanged("FrameRate");
            }
        }

        /// <summary>
        /// Only the rate is stored; a frame length of 0.04 becomes a rate of 25, and reading back
        /// gives 1/25 = 0.04. The FrameRate setter raises its own notification, then FrameLength is
        /// raised here.
        /// </summary>
        public double FrameLength
        {
            get { return 1 / FrameRate; }
            private set 
            {
                if (double.IsNaN(value) || double.IsInfinity(value) || value == 0) return;
                // Returns without notifying when the equivalent rate is already set, for example
                // 0.04 while FrameRate is 25.
                if (FrameRate == 1 / value) return;
                FrameRate = 1 / value;
                OnPropertyChanged("FrameLength");
            }
        }

        /// <summary>
        /// Changed only through UpdateIsPreviewPlaying; notifying only on a real change keeps the
        /// 500 ms timer from raising an event on every tick.
        /// </summary>
        public bool IsPreviewPlaying
        {
            get { return _isPreviewPlaying; }
            private set
            {
                if (_isPreviewPlaying != value)
                {
                    _isPreviewPlaying = value;
                    OnPropertyChanged("IsPreviewPlaying");
                }
            }
        }

        public string ProviderName
        {
            get { return Provider.Name; }
        }

        public string SelectionName
        {
            get { return Provider.SelectionName; }
        }

        /// <summary>
        /// Stopping first means a play request while already playing restarts playback rather than
        /// calling Play on a playing provider.
        /// </summary>
        public void PlayPreview()
        {
            if (Provider.PreviewPlayState == SoundstagePlayState.Playing)
            {
                Provider.Stop();
            }

            Provider.Play();
            UpdateIsPreviewPlaying();
        }

        #endregion

        #region Implementation of ICommandSequenceHolder

        /// <summary>
        /// Builds an ISetSoundstageVariationCommand from the provider's current organization,
        /// selection cookie and duration and runs it through the command sequence, returning its
        /// result. When the document root is itself a variation, the root is the target; otherwise
        /// objData must be an IObjectsInDocument and its ObjectID is used. SaveSong, SaveAsSong and
        /// the fallback of SetSequenceVariation all reach this method.
        /// </summary>
        public bool SetVariation(string name)
        {
            Log.Trace(false, "SE: populating SetSoundstageVariationCommand with data:");

            ISetSoundstageVariationCommand cmd = CmdReg.CreateCommand<ISetSoundstageVariationCommand>();

            IObjectSnapshot snap = Document.GetObject(Document.RootObjectId);
            ISoundstageVariation v = snap.Is<ISoundstageVariation>() ? snap.As<ISoundstageVariation>() : null;
            if (v == null)
            {
                IObjectsInDocument iObj = (IObjectsInDocument)objData;
                cmd.VariationId = iObj.ObjectID;
            }
            else
            {
                cmd.VariationId = Document.RootObjectId;
            }

            Log.Trace(false, "SE: Organization: " + Provider.Organization);
            cmd.Organization = Provider.Organization;
            Log.Trace(false, "SE: SelectionCookie: " + Provider.SelectionCookie);                        
            cmd.SelectionCookie = Provider.SelectionCookie;
            Log.Trace(false, "SE: Duration: " + Provider.SelectionDuration);            
            cmd.DefaultDuration = Provider.SelectionDuration;

            // Name precedence: the argument, then the loaded variation's name, then the provider's
            // selection name. With name null and the variation named "Intro", "Intro" is used.
            // _currentVariation must already have been loaded by the objData setter.
            string varName = !string.IsNullOrEmpty(name)? name : !string.IsNullOrEmpty(_currentVariation.Name)? (_currentVariation.Name) : Provider.SelectionName;
            Log.Trace(false, "SE: VariationName: " + varName);
            cmd.VariationName = varName;
            Log.Trace(false, "SE: executing command");

            bool isCommandComplete = CommandSequence.Execute(cmd);
            return isCommandComplete;
        }


        /// <summary>
        /// Finds the sequence the variation belongs to and places it there in overwrite mode; when
        /// no sequence can be found, it falls back to SetVariation. Unlike SetVariation, the
        /// command's Duration is set rather than DefaultDuration, and the variation id always comes
        /// from objData.
        /// </summary>
        public bool SetSequenceVariation(string name)
        {
            ID sequenceId= null;

            IObjectSnapshot sn = Document.GetObject(Document.RootObjectId);

            // Sequence case 
            if (sn.Is<ISequence>())
            {
                // The document being edited is itself a sequence, so its root id is the target.
                sequenceId = Document.RootObjectId;
            }
            else if (sn.Is<IDVDProject>())
            {
                // DVD Project case 
                IDVDProject dvd = sn.As<IDVDProject>();
                // Only the first bucket's sequence is used; a DVD project with zero buckets leaves
                // sequenceId null and takes the SetVariation fallback.
                uint bucketCount = dvd.BucketCount;
                if (bucketCount > 0)
                {
                    IDVDBucket bucket = dvd.GetBucket(0);
                    sequenceId = bucket.GetSequenceID();
                }
            }
            else
            {
                sequenceId = null;
            }

            if (sequenceId == null)
            {
                return SetVariation(name);
            }

            Log.Trace(false, "SE: populating SequenceSetSoundstageVariationCommand with data:");

            ISequenceSetSoundstageVariationCommand cmd = CmdReg.CreateCommand<ISequenceSetSoundstageVariationCommand>();

            IObjectsInDocument iObj = (IObjectsInDocument)objData;
            cmd.VariationId = iObj.ObjectID;

            cmd.SetSequence(sequenceId);
            // Overwrite mode swaps the clip in place in the sequence rather than inserting a new
            // one.
            cmd.SetEditMode(SequenceEditMode.Overwrite);

            Log.Trace(false, "SE: Organization: " + Provider.Organization);
            cmd.Organization = Provider.Organization;
            Log.Trace(false, "SE: SelectionCookie: " + Provider.SelectionCookie);                        
            cmd.SelectionCookie = Provider.SelectionCookie;
            Log.Trace(false, "SE: Duration: " + Provider.SelectionDuration);            
            cmd.Duration = Provider.SelectionDuration;

            string varName = !string.IsNullOrEmpty(name) ? name : !string.IsNullOrEmpty(_currentVariation.Name) ? (_currentVariation.Name) : Provider.SelectionName;
            Log.Trace(false, "SE: VariationName: " + varName);
            cmd.VariationName = varName;
            Log.Trace(false, "SE: executing command");

            bool isCommandComplete = CommandSequence.Execute(cmd);
            return isCommandComplete;
        }

        #endregion

        /// <summary>
        /// Assigning the same reference again does nothing. A new value is stored in the base
        /// first, then the variation is loaded, the state chosen, and a fresh provider built and
        /// shared. Any exception during loading is logged and shuts the model down, while
        /// base.objData keeps the new value.
        /// </summary>
        public override object objData
        {
            set
            {
                using (GBMess g = new GBMess(DebugUser.Perf.Misc.OpenEditor, "SoundstageEditorModel::objData::set"))
                {
                    Log.Trace(false, "SEM: enter objData setter");
                    if (base.objData != value)
                    {
                        Log.Trace(false, "SEM: objData is new - setting value");
                        base.objData = value;
                        try
                        {
                            double duration;
                            Log.Trace(false, "SEM: objData setter - LoadData");
                            _currentVariation = LoadData(value, out duration);
                            // SetState reads _currentVariation.IsNewVariation, so it must run
                            // after LoadData.
                            SetState();

                            Log.Trace(false, "SEM: objData setter - InitializeProvider");
                            Provider = InitializeProvider(_currentVariation, duration);

                            // All three categories get the provider before any is validated.
                            // Validation then runs from Category0 down to Category2, following the
                            // chain in which each category was built with the next one.
                            Category2.Provider = Provider;
                            Category1.Provider = Provider;
                            Category0.Provider = Provider;

                            Category0.ValidateSelection();
                            Category1.ValidateSelection();
                            Category2.ValidateSelection();
                        }
                        catch (Exception ex)
                        {
                            Log.Trace(true, "Soundstage Editor: Cannot load data{0}{1}", Environment.NewLine, ex.Message);
                            Shutdown();
                            return;
                        }
                    }
                    else
                    {
                        Log.Trace(false, "SEM: objData is old one - value has not been set");
                    }
                    Log.Trace(false, "SEM: objData setter - exiting setter normally");
                }
            }
        }
        #region Overriden from Model
        /// <summary>
        /// The editor's name is the provider's name, so reading it needs a provider.
        /// </summary>
        public override string Name
        {
            get { return this.ProviderName; }
        }


        /// <summary>
        /// A constructor that returned early leaves _isConstructed false, and the model is shut
        /// down instead of initialized.
        /// </summary>
        public override void Initialize(MVCInfo info)
        {
            using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "SoundstageEditorModel::Initialize"))
            {
                if (!_isConstructed)
                {
                    Shutdown();
                    Log.Trace(true, "Soundstage: Editor is not constructed properly");
                }
                else
                {
                    base.Initialize(info);
                }
            }
        }

        /// <summary>
        /// The timer is stopped and its handler detached so later ticks no longer call back into
        /// the model after shutdown.
        /// </summary>
        public override bool Shutdown()
        {
            MemDebug.ShouldCollect(this, typeof(SoundstageEditorModel).Name, "SoundstageEditorModel");

            if (_timer != null)
            {
                _timer.Stop();
                _timer.Tick -= _timer_Tick;
            }

            // Clears the static frame length so a later editor instance does not pick it up in its
            // constructor.
            FrameLengthGeneral = MTime.Unassigned;

            StopPreview();

            if (Provider != null)
            {
                // Writes a fixed selection cookie to the provider before the base shutdown runs.
                Provider.SelectionCookie = "Classical\nA Gift To Be Simple\nBedside Lullaby";
            }
            return base.Shutdown();
        }
        #endregion

        private ICommandRegistry CmdReg { get; set; }
        /// <summary>
        /// Static and shared by all instances; the constructor copies it into FrameLength when it
        /// is assigned, and Shutdown clears it.
        /// </summary>
        internal static MTime FrameLengthGeneral { get; set; }

        #region Constructor

        /// <summary>
        /// Fetches four services in a fixed order. A missing one is logged and the constructor
        /// returns at once, skipping the categories, timer and commands and leaving _isConstructed
        /// false.
        /// </summary>
        public SoundstageEditorModel()
        {
            using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "SoundstageEditorModel()"))
            {
                // Service to report errors
                _errorHandler = PublicInterface.Get<IErrorHandler>();
                if (_errorHandler == null)
                {
                    Log.Trace(true, "Soundstage: Cannot get implementation of IErrorHandler");
                    return;
                }

                using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "SoundstageEditorModel.CommandRegistry"))
                {
                    // Service to create commands
                    CmdReg = PublicInterface.Get<ICommandRegistry>();
                    if (CmdReg == null)
                    {
                        Log.Trace(true, "Soundstage: Cannot get implementation of ICommandRegistry");
                        return;
                    }
                }

                using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "SoundstageEditorModel.DocumentManager"))
                {
                    // Service to expand shortened object id
                    DocumentManager = PublicInterface.Get<IDocumentManager>();
                    if (DocumentManager == null)
                    {
                        Log.Trace(true, "Soundstage: Cannot get implementation of IDocumentManager");
                        return;
                    }
                }
                using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "SoundstageEditorModel.AssetDbQuery"))
                {
                    // Database service to sequerying some data
                    AssetDbQuery = PublicInterface.Get<IAssetDbQuery>();
                    if (AssetDbQuery == null)
                    {
                        Log.Trace(true, "Soundstage: Cannot get implementation of IAssetDbQuery");
                        return;
                    }
                }

                // Set Min Duration
                _min_duration = (MTime)3.0;

                // Categories are created from last to first because each constructor takes the
                // next level, giving the chain Category0 → Category1 → Category2. All three share
                // the same handlers, so a selection change at any level stops the preview.
                using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "SoundstageEditorModel.CategoryViews"))
                {
                    // Prepare all selectors
                    Category2 = new CategoryView(2, null);
                    Category2.SelectedItemChanging += _anyCategory_SelectedItemChanging;
                    Category2.SelectedItemChanged += _anyCategory_SelectedItemChanged;

                    Category1 = new CategoryView(1, Category2);
                    Category1.SelectedItemChanging += _anyCategory_SelectedItemChanging;
                    Category1.SelectedItemChanged += _anyCategory_SelectedItemChanged;

                    Category0 = new CategoryView(0, Category1);
                    Category0.SelectedItemChanging += _anyCategory_SelectedItemChanging;
                    Category0.SelectedItemChanged += _anyCategory_SelectedItemChanged;
                }

                // Polling every 500 ms refreshes IsPreviewPlaying, so playback that ends by itself
                // shows up in the UI within about half a second.
                using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "SoundstageEditorModel.DispatcherTimer"))
                {
                    // Start timer
                    _timer = new DispatcherTimer();
                    _timer.Tick += _timer_Tick;
                    _timer.Interval = TimeSpan.FromMilliseconds(500);
                    _timer.Start();
                }

                using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "SoundstageEditorModel.CommandInitialyzing"))
                {
                    TogglePreviewCommand = new ModelCommand(ExecuteTogglePreviewCommand, CanExecuteTogglePreviewCommand);
                    SaveAsCommand = new ModelCommand(ExecuteSaveAsCommand, CanExecuteSaveAsCommand);
                    GetMoreCommand = new ModelCommand(ExecuteGetMoreCommand, CanExecuteGetMoreCommand);

                    // Looked up by name from the global command registry; it may be null, which
                    // ExecuteGetMoreCommand checks.
                    _getMoreCommand = CommandRegistry.GetActiveModelCommand("EStoreTools.ShowScoreFitterStore");
                }

                // The chosen state depends on the parent host, so SetState runs again whenever
                // ParentModel changes.
                PropertyChanged += SoundstageEditorModel_PropertyChanged;

                _isConstructed = true;

                // Picks up a frame length published by an earlier instance; otherwise the rate
                // stays 0 until SetContextNavigationModel sets it.
                if (!FrameLengthGeneral.IsUnassigned) FrameLength = (double)FrameLengthGeneral;
            }
        }

        void SoundstageEditorModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ParentModel") SetState();
        }

        /// <summary>
        /// Chooses one of five states. If the variation sits inside a document, it picks
        /// accept-changes for new or existing songs. Otherwise it finds the root model when the
        /// parent is an editor: a nested-object host means add-to-movie, and anything else means
        /// save for new or existing songs.
        /// </summary>
        void SetState()
        {
            if (objData is IObjectsInDocument)
            {
                State = (_currentVariation.IsNewVariation) ? (ISoundstageEditorState)new AcceptChangesNewSongState(this) : (ISoundstageEditorState)new AcceptChangesState(this);
            }
            else
            {
                IModel parent = ParentModel;
                if (parent is IEditorModel)
                {
                    parent = parent.FindRootModel();
                }
                if (parent is INestedObjectEditorHost)
                {
                    State = new AddToMovieState(this);
                    MTime suggDur = MTime.Unassigned;
                    INestedObjectEditorHost nestedEditorModel = (INestedObjectEditorHost)parent;
                    // The host's suggested duration replaces the provider's only when it is
                    // assigned; otherwise the provider keeps its current duration.
                    suggDur = nestedEditorModel.GetSuggestedDuration();
                    if (suggDur.IsAssigned)
                    {
                        Provider.SelectionDuration = suggDur;
                    }
                }
                else
                {
                    State = (_currentVariation.IsNewVariation) ? (ISoundstageEditorState)new SaveNewSongState(this) : (ISoundstageEditorState)new SaveState(this);
                }
            }
        }
        #endregion Constructor

        /// <summary>
        /// Takes the frame length from a timeline's video format or a smart model's video settings,
        /// checking the timeline first. Any other context leaves the frame rate unchanged.
        /// </summary>
        public override void SetContextNavigationModel(IModel ContextModel, bool bShutdownOnEditorClose)
        {
            base.SetContextNavigationModel(ContextModel, bShutdownOnEditorClose);

            ITimelineModel timelineModel = ContextModel as ITimelineModel;
            if (timelineModel != null)
            {
                FrameLength = (double)timelineModel.VideoFormat.FrameLength;
                return;
            }

            SmartModel smartModel = ContextModel as SmartModel;
            if (smartModel != null)
            {
                FrameLength = (double)smartModel.VideoSettings.FrameLength;
                return;
            }
        }

        /// <summary>
        /// Accepts two shapes of input and returns the variation together with its starting
        /// duration. A non-empty library list opens the first record's document; an object in a
        /// document uses that document directly. Any other input throws, and the objData setter
        /// catches the exception and shuts down.
        /// </summary>
        private ISoundstageVariation LoadData(object data, out double duration)
        {
            if (data is IList<IDbObject> && ((IList<IDbObject>)data).Count > 0)
            {
                // When executed as !Braveren editor, "Open With" command, ObjData is IList<IDbObject>
                IDbObject obj = ((IList<IDbObject>)data)[0];
                if (obj != null && obj.Record != null)
                {
                    uint documentId = DocumentManager.OpenDocument(obj.Record.Guid, false);
                    // The document manager reports a failed open as uint.MaxValue.
                    if (documentId != uint.MaxValue)
                    {
                        Document = DocumentManager.GetDocument(documentId);
                        IObjectSnapshot snap = Document.GetObject(Document.RootObjectId);
                        ISoundstageVariation var = snap.As<ISoundstageVariation>();
                        if (var != null)
                        {
                            // When opened from the library, the variation's own DefaultDuration is
                            // used.
                            duration = (double)var.DefaultDuration;
                            return var;
                        }
                        throw new InvalidOperationException("Cannot init: iSnap.As<ISoundstageVariation>() is null");
                    }
                    throw new InvalidOperationException("Cannot init: Document cannot be opened. Guid: "+obj.Record.Guid);
                }
                throw new InvalidOperationException("Cannot init. first IDbObject item in objData is null or its Record property is null");
            }

            if (data is IObjectsInDocument)
            {
                // When executed as extension, ObjData is IObjectsInDocument
                IObjectsInDocument iObj = (IObjectsInDocument)objData;
                Document = iObj.Document;
                IObjectSnapshot snap = iObj.Document.GetObject(iObj.ObjectID);
                ISoundstageVariation var = snap.As<ISoundstageVariation>();
                if (var == null)
                {
                    throw new InvalidOperationException("clip is not ISoundstageVariation");
                }
                // Exactly three ids with a non-null third means the third is the track holding the
                // clip; the duration is then the clip's length on that track, found by the clip's
                // index. Any other count uses DefaultDuration.
                if (iObj.AllObjects.Length == 3 && iObj.AllObjects[2] != null)
                {
                    Log.Trace(false, "Opening SE from Timeline");
                    IObjectSnapshot track = iObj.Document.GetObject(iObj.AllObjects[2]);
                    ITrack trackObj = track.As<ITrack>();
                    if (trackObj == null)
                    {
                        throw new InvalidOperationException("clip is not ISoundstageVariation");
                    }
                    uint index = trackObj.GetClipIndex(iObj.ObjectID);
                    duration = (double)trackObj.GetDuration(index);
                }
                else
                {
                    Log.Trace(false, "Opening SE from Smart");
                    duration = (double)var.DefaultDuration;
                }
                return var;
            }

            throw new InvalidOperationException("Cannot init. Expect objData as non-empty IList<IDbObject> or IObjectsInDocument");
        }

        /// <summary>
        /// Looks up the provider matching the variation's ProviderID and seeds it with the
        /// variation's organization and selection cookie plus the duration found by LoadData. It
        /// throws if the service or the provider is missing.
        /// </summary>
        private static ISoundstageProvider InitializeProvider(ISoundstageVariation variation, double duration)
        {
            ISoundstageService svc = PublicInterface.Get<ISoundstageService>();
            if (svc == null)
            {
                throw new InvalidOperationException("Cannot get implementation of ISoundstageService");
            }

            ISoundstageProvider provider = svc.GetProvider(variation.ProviderID);
            if (provider == null)
            {
                throw new InvalidOperationException("Cannot get provider from ISoundstageService. ProviderID: " + variation.ProviderID);
            }

            provider.Organization = variation.Organization;
            provider.SelectionCookie = variation.SelectionCookie;
            provider.SelectionDuration = (MTime)duration;
            return provider;
        }
        
        #region Private Methods

        /// <summary>
        /// Runs before the selection changes at any level, so audio from the old selection stops
        /// before a new item is chosen.
        /// </summary>
        void _anyCategory_SelectedItemChanging(object sender, EventArgs e)
        {
            if (Provider.PreviewPlayState == SoundstagePlayState.Playing)
            {
                StopPreview();
            }
        }

        void _anyCategory_SelectedItemChanged(object sender, EventArgs e)
        {
        }

        void _timer_Tick(object sender, EventArgs e)
        {
            UpdateIsPreviewPlaying();
        }

        /// <summary>
        /// Safe to call without a provider, and acts only while playing. The flag is updated at
        /// once instead of waiting for the next timer tick.
        /// </summary>
        void StopPreview()
        {
            if (Provider != null && Provider.PreviewPlayState == SoundstagePlayState.Playing)
            {
                Provider.Stop();
                UpdateIsPreviewPlaying();
            }
        }

        void UpdateIsPreviewPlaying()
        {
            IsPreviewPlaying = Provider != null && Provider.PreviewPlayState == SoundstagePlayState.Playing;
        }

        /// <summary>
        /// Only null or empty names fail, with a modal error; a name made only of spaces passes.
        /// </summary>
        bool IsNameValid(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                _errorHandler.ReportModalError(Window.GetWindow(Application.Current.Windows[1]), "Soundstage", "Name cannot be empty", "Soundstage");
                return false;
            }
            return true;
        }

        #endregion

        #region Implementation of ISoundstageEditorModel

        /// <summary>
        /// Works only for library objects. It first writes the current selection into the document
        /// with SetVariation(null), then saves the variation over the first record's guid. The
        /// outcome is only logged.
        /// </summary>
        public void SaveSong()
        {
            Log.Trace(false, "SE: saving object");
            if (objData is IList<IDbObject>)
            {
                Log.Trace(false, "SE: object is IDbObject");
                SetVariation(null);

                Guid recordGuid = ((IList<IDbObject>)objData)[0].Record.Guid;
                uint docId = Document.DocumentId;
                bool result = false;

                Log.Trace(false, string.Format("SE: _documentManager.SaveVariation(docId: {0}, recordGuid: {1})", docId, recordGuid));
                Guid outSubGuid;
                result = DocumentManager.SaveVariation(Document.DocumentId, recordGuid, out outSubGuid);
                Log.Trace(!result, String.Format("SE: _documentManager.SaveVariation returned {0}, and returned outSubGuid as: {1}", result, outSubGuid));
            }
            else
            {
                Log.Trace(true, "State {0} is capable to save library objects only", GetType().Name);
            }
        }



        /// <summary>
        /// Suggests "&lt;Category0 item&gt; - &lt;Category2 item&gt;", for example "Jazz - Calm",
        /// when both are selected, and keeps asking until a name is accepted or the request is
        /// cancelled. Returns whether a name was accepted.
        /// </summary>
        public bool SaveAsSong()
        {
            string suggestedName = string.Empty;

            if(Category0.SelectedItem != null && Category2.SelectedItem != null)
            {
               suggestedName = Category0.SelectedItem.Name + " - " + Category2.SelectedItem.Name;
            }
 
            // Get new name
            bool isNewNameMade = false;
            // The loop ends when a name is accepted or when OnSaveAsNameRequest returns false
            // because of a cancel or no subscriber.
            while (!isNewNameMade && OnSaveAsNameRequest(ref suggestedName))
            {
                if (IsNameValid(suggestedName))
                {
                    isNewNameMade = true;
                    IList<IDbObject> data = objData as IList<IDbObject>;
                    if (data == null || data.Count == 0)
                    {
                        Log.Trace(true, "Save As is not implemented for ObjectInDocument. Got name: " + suggestedName);
                    }
                    else
                    {
                        Log.Trace(false, "SE: object is IDbObject");
                        SetVariation(suggestedName);

                        // A library song with the same name is either refused, when it is a master
                        // record, or overwritten after a Yes answer.
                        IDbObject existingLibraryObject = GetSameNameDbObject(suggestedName);
                        Guid outSubGuid = Guid.Empty;
                        bool result = false;
                        if (existingLibraryObject != null)
                        {
                            ErrorModalResponse response = ErrorModalResponse.Yes;
                            if (IsMasterRecordSong(existingLibraryObject))
                            {
                                this._errorHandler.ReportModalError(null, "Soundstage", StringTranslator.GetString("SoundStage.SoundstageEditorModel.ChooseOtherSongName"), this.Provider.Name);
                                response = ErrorModalResponse.No;
                            }
                            else
                            {

                                response = this._errorHandler.ReportModalError(null, "Soundstage", StringTranslator.GetString("SoundStage.SoundstageEditorModel.ReplaceEnsure"), this.Provider.Name, ErrorModalOptions.YesNo, ErrorModalResponse.No);
                            }
                            if (response == ErrorModalResponse.Yes)
                            {
                                result = DocumentManager.SaveVariation(Document.DocumentId, existingLibraryObject.Record.Guid, out outSubGuid);
                                Log.Trace(!result, string.Format("SE: _documentManager.SaveVariation returned {0}, and returned outSubGuid as: {1}", result, outSubGuid));
                            }
                            else
                            {
                                // Clearing the flag sends the loop back to ask for another name.
                                isNewNameMade = false;
                            }
                        }
                        else
                        {
                            // With no existing song, a new sub-variation is saved under the first
                            // record's guid.
                            Guid recordGuid = data.First().Record.Guid;
                            uint docId = Document.DocumentId;
                            Log.Trace(false, string.Format("SE: _documentManager.SaveNewVariation(docId: {0}, recordGuid: {1})", docId, recordGuid));
                            result = DocumentManager.SaveNewVariation(Document.DocumentId, recordGuid, out outSubGuid);
                            Log.Trace(!result, string.Format("SE: _documentManager.SaveNewVariation returned {0}, and returned outSubGuid as: {1}", result, outSubGuid));
                        }
                        if (result)
                        {
                            IDbObject newLibraryObject = AssetDbQuery.GetDbObject(outSubGuid);
                            if (newLibraryObject != null)
                            {
                                // A new list is a new reference, so the objData setter reloads the
                                // variation, state and provider for the saved object.
                                objData = new List<IDbObject>() { newLibraryObject };
                            }
                            else
                            {
                                Log.Trace(true, string.Format("SE: AssetDbQuery.GetDbObject returned null for subGuid {0}", outSubGuid));
                            }
                        }
                    }
                }
            }

            Log.Trace(false, "SE: Save As: exiting, result:" + isNewNameMade);
            return isNewNameMade;
        }

        public event EventHandler<NameRequestEventArgs> SaveAsNameRequest;

        /// <summary>
        /// Raises the event with the suggested name; a handler accepts by setting Result to true
        /// and may edit Name. With no subscriber, or any other Result, name becomes null and false
        /// is returned.
        /// </summary>
        private bool OnSaveAsNameRequest(ref string name)
        {
            if (SaveAsNameRequest != null)
            {
                NameRequestEventArgs args = new NameRequestEventArgs();
                args.Name = name;
                SaveAsNameRequest(this, args);
                if (args.Result == true)
                {
                    name = args.Name;
                    return true;
                }
            }
            name = null;
            return false;
        }


        public IAssetDbQuery AssetDbQuery { get; private set; }

        public IDocument Document { get; private set; }

        public IDocumentManager DocumentManager { get; private set; }

        /// <summary>
        /// Always reports clean, so the host never sees unsaved changes from this model.
        /// </summary>
        public override bool Dirty { get { return false; } }
        #endregion





        #region Implemetation of ISoundstageEditorState

        /// <summary>
        /// A new state changes every forwarded member, so each one is raised. SaveAsCommand is
        /// re-queried because its CanExecute reads IsSaveAsEnabled from the state.
        /// </summary>
        public ISoundstageEditorState State
        {
            get { return _state; }
            private set
            {
                if (_state != value)
                {
                    _state = value;

                    OnPropertyChanged("State");
                    OnPropertyChanged("CommandText");
                    OnPropertyChanged("Command");
                    OnPropertyChanged("ToolTipCaption");
                    OnPropertyChanged("ToolTipContent");

                    SaveAsCommand.OnCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Swapping providers stops preview on the old one before the reference is replaced.
        /// </summary>
        private ISoundstageProvider Provider
        {
            get { return _provider; }
            set
            {
                if (_provider != value)
                {
                    StopPreview();
                    _provider = value;
                }
            }
        }

        /// <summary>
        /// These forwarders need State to be non-null; it is set by the objData setter.
        /// </summary>
        public string CommandText { get { return State.CommandText; } }

        public ICommand Command { get { return State.Command; } }

        public object ToolTipCaption { get { return State.ToolTipCaption; } }

        public object ToolTipContent { get { return State.ToolTipContent; } }

        public bool IsSaveAsEnabled { get { return State.IsSaveAsEnabled; } }


        #region SaveAsCommand

        public ModelCommand SaveAsCommand { get; private set; }

        private void ExecuteSaveAsCommand(object parameter)
        {
            this.SaveAsSong();
        }

        /// <summary>
        /// Queries the asset database for SoundStage records whose name equals the XML-escaped
        /// name, and returns the first match or null.
        /// </summary>
        private IDbObject GetSameNameDbObject(string name)
        {
            Log.Trace(false, "SE: Querying database with name {0}", name);
            List<uint> Records = PublicInterface.Get<IAssetDbQuery>().Query("<AND><SELECT FIELD=\"DataType\" CONDITION=\"EQU\">"
                + AssetDbHelper.GetTypeId("SoundStage")
                + "</SELECT><SELECT FIELD=\"Name\" CONDITION=\"EQU\">"
                + AssetDbHelper.XmlEscape(name)
                + "</SELECT></AND>");
            Log.Trace(false, "SE: Got {0} records", Records.Count);
            if (Records.Any())
            {
                IDbObject existingObject = this.AssetDbQuery.GetDbObject(Records.First());
                return existingObject;
            }
            return null;

        }
        /// <summary>
        /// Any record that is not a DbSubRecord counts as a master; null yields false. Save As
        /// refuses to overwrite a master.
        /// </summary>
        private bool IsMasterRecordSong(IDbObject song)
        {
            return 
                song != null && 
                (!(song.Record is DbSubRecord));
        }



        private bool CanExecuteSaveAsCommand(object parameter)
        {
            return IsSaveAsEnabled;
        }
        #endregion

        #region TogglePreviewCommand

        public ModelCommand TogglePreviewCommand { get; private set; }

        /// <summary>
        /// Plays only when the provider reports Stopped. Any other state goes to StopPreview, which
        /// does nothing unless the provider is playing.
        /// </summary>
        private void ExecuteTogglePreviewCommand(object parameter)
        {
            if (Provider != null && Provider.PreviewPlayState == SoundstagePlayState.Stopped)
            {
                PlayPreview();
            }
            else
            {
                StopPreview();
            }
        }

        private bool CanExecuteTogglePreviewCommand(object parameter)
        {
            return Provider != null;
        }

        #endregion

        public ModelCommand GetMoreCommand { get; private set; }

        /// <summary>
        /// Runs the store command with the argument "ScoreFitter"; when the command was not found
        /// it does nothing.
        /// </summary>
        private void ExecuteGetMoreCommand(object parameter)
        {
            Log.Trace(false, "Calling EStoreTools.ShowScoreFitterStore");
            if (_getMoreCommand != null)
                _getMoreCommand.Execute("ScoreFitter");
            Log.Trace(false, "Calling EStoreTools.ShowScoreFitterStore");
        }

        /// <summary>
        /// Always enabled, even when _getMoreCommand is null.
        /// </summary>
        private bool CanExecuteGetMoreCommand(object parameter)
        {
            return true;
        }

        #endregion
    }
    #endregion
}
