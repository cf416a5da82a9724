/*
 * Abstract base model for a timeline editor over one sequence in a document. Setting Document
 * subscribes to its Changed event, and setting Sequence reads the video format, rebuilds the track
 * structure and recomputes the timeline start and end. Change events are dropped until
 * UIDispatcher is set; after that, each change is run on the UI thread in three phases (begin,
 * core, end), which update the simulation flag, the timeline range and the trim mode, then raise
 * the view refresh events and DocumentChanged. Edit actions pass through DoEditAction, which wraps
 * the derived OnEditAction with preview and post events and cancels a failed simulation. Nested
 * editors are opened through the editor model manager, and while one is open, document changes it
 * does not allow are ignored.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;
using Braveren.TaltaNia.Commands.Sequence;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public abstract class SequenceModel : CommandEnabledModel, IPublicInterface, IEditActions, IFeatureService
    {
        /// <summary>
        /// Actions queued by PostDocumentChangedAction. Each end-of-change pass posts all of them
        /// to UIDispatcher at Normal priority and then clears the list, so an action queued between
        /// passes waits for the next document change.
        /// </summary>
        private readonly List<Action> _docChangedActions = new List<Action>();

        /// <summary>
        /// Bit tested against each dragged record's StatusFlags in IsBrowserDragData; when it is
        /// set on any record, the drop is refused and relinking may be offered.
        /// </summary>
        private const int MissingMediaFlag = 1;

        protected IPixieHandler _pixie;
        protected IProjectSettingsInspectorControlPanelModel _projectSettings;
        /// <summary>
        /// Asset type ids are looked up by name once, in the constructor, so the drag checks
        /// compare plain integers instead of resolving names on every call.
        /// </summary>
        protected readonly uint _audioAssetType;
        protected readonly uint _videoAssetType;
        protected readonly uint _pictureAssetType;
        protected readonly uint _titleAssetType;
        protected readonly uint _transitionAssetType;
        protected readonly uint _filterAssetType;
        protected readonly uint _effectCompositionAssetType;
        protected readonly uint _dvdProjectType;
        protected readonly uint _dvdMenuType;
        protected readonly uint _movieBundleType;
        protected readonly uint _dvdBundleType;

        private IDocument _document;
        private ISequence _sequence;
        private ITrackViewStructure _trackStructure;
        /// <summary>
        /// Nested editor currently open, or null. While it is set, OnDocumentChanged discards each
        /// change for which the editor's IsUpdateAllowed returns false.
        /// </summary>
        private IEditorModel _openedNestedEditor;
        private bool _keyboardModeAlt;
        private bool _keyboardModeIns;
        private bool _keyboardModeControl;
        private bool _keyboardModeShift;
        /// <summary>
        /// Track limit chosen once, in the constructor, from the enabled features; it is read-only
        /// afterwards through MaxAllowedTracks.
        /// </summary>
        private readonly int _maxAllowedTracks;
        private double _timelineStart;
        private double _timelineEnd;
        private double _sequenceEnd;
        private double _aspectRatio;
        private VideoFormat _videoFormat;
        private double _scrubberTime;
        private bool _isScrubbing;
        private bool _isTrimMode;
        private bool _isDocumentSimulating;
        private bool _isListenToSimulation;
        private ViewChangeStates _scrollState;
        /// <summary>
        /// Filled lazily by the IsFeatureEnabled property on first use.
        /// </summary>
        private IPixieHelper _isFeatureEnabled;
        /// <summary>
        /// Dispatcher used to marshal document changes. While it is null, OnDocumentChanged returns
        /// early and the change is lost, not queued.
        /// </summary>
        private Dispatcher _dispatcher;

        /// <summary>
        /// The pixie handler is dereferenced below without a null check, so it must be registered
        /// before any derived model is built. The project settings subscription made here is
        /// removed again in Shutdown.
        /// </summary>
        public SequenceModel()
        {
            _pixie = PublicInterface.Get<IPixieHandler>();
            _projectSettings = PublicInterface.Get<IProjectSettingsInspectorControlPanelModel>();
            if (_projectSettings != null)
                _projectSettings.PropertyChanged += OnProjectSettingsPropertyChanged;

            _audioAssetType = AssetDbHelper.GetTypeId("Audio");
            _videoAssetType = AssetDbHelper.GetTypeId("Video");
            _pictureAssetType = AssetDbHelper.GetTypeId("Picture");
            _titleAssetType = AssetDbHelper.GetTypeId(TitleEditorAssetTypes.Title);
            _transitionAssetType = AssetDbHelper.GetTypeId("Transition");
            _filterAssetType = AssetDbHelper.GetTypeId("Filter");
            _effectCompositionAssetType = AssetDbHelper.GetTypeId(EffectCompositionModel.AssetTypeString);
            _dvdProjectType = AssetDbHelper.GetTypeId(DVDEditorAssetTypes.DVDProject);
            _dvdMenuType = AssetDbHelper.GetTypeId("DVDMenu");
            _movieBundleType = AssetDbHelper.GetTypeId(ProjectFileTypes.ProjectBundleAssetName);
            _dvdBundleType = AssetDbHelper.GetTypeId(DVDEditorAssetTypes.DVDProjectBundleAssetName);

            // Checked from the largest limit down, so the first enabled feature wins: with both
            // MaxTracks24 and MaxTracks6 enabled the limit is 24, and with none of the three
            // features enabled it is 3.
            if (_pixie.IsFeatureEnabled(PixieFeatureenum.UnlimitedTracks))
                _maxAllowedTracks = int.MaxValue;
            else if (_pixie.IsFeatureEnabled(PixieFeatureenum.MaxTracks24))
                _maxAllowedTracks = 24;
            else if (_pixie.IsFeatureEnabled(PixieFeatureenum.MaxTracks6))
                _maxAllowedTracks = 6;
            else
                _maxAllowedTracks = 3;

            // Simulation changes are listened to by default; clearing IsListenToSimulation makes
            // OnDocumentChangedUIThread skip Simulate_Start and Modifed_Simulate passes.
            ScrollState = ViewChangeStates.notspecified;
            IsListenToSimulation = true;
        }

        public virtual string Description
        {
            get { return "Sequence Model"; }
        }

        /// <summary>
        /// Called when a non-null Sequence is set, and again after a document change in which
        /// OnSequenceChanged reported a track added or moved.
        /// </summary>
        protected abstract void OnTrackStructureUpdate();

        #region Edit Action

        /// <summary>
        /// Raised before any simulation handling or the derived handler runs, with the requested
        /// action and type.
        /// </summary>
        public event Action<EditActions, EditActionType> PreviewDoEditAction;

        public event Action<EditActions, EditActionType, IEditActionResult> PostDoEditAction;

        public IEditActionResult DoEditAction(EditActions action, EditActionType actionType)
        {
            return DoEditAction(action, actionType, null);
        }

        public IEditActionResult DoEditAction(EditActions action)
        {
            return DoEditAction(action, EditActionType.doIt);
        }

        /// <summary>
        /// Sequence of steps: the preview event, then cancelling an active simulation for a cancel
        /// request, then the derived OnEditAction, then a null result replaced by ErrorResult, then
        /// a failed simulateIt cancels the simulation it started, and last the post event gets the
        /// final result.
        /// </summary>
        public IEditActionResult DoEditAction(EditActions action, EditActionType actionType, EditActionParameterBase parameter)
        {
            if (null != PreviewDoEditAction)
                PreviewDoEditAction(action, actionType);

            // Hide simulation parts if there is a cancel command
            if (actionType == EditActionType.cancel && IsSimulationMode)
            {
                CancelSimulation();
            }

            var result = OnEditAction(action, actionType, parameter);

            // Normalising null here means the simulateIt check below and PostDoEditAction
            // subscribers can read result.CanDo without a null test.
            if (null == result)
                result = EditActionResultBase.ErrorResult;

            // Cancel simulation if inital simulation wasn't valid
            // this happens if we try something that is not possible and shows an error message
            if (actionType == EditActionType.simulateIt && IsSimulationMode)
                if (!result.CanDo)
                    CancelSimulation();

            if (null != PostDoEditAction)
                PostDoEditAction(action, actionType, result);

            return result;
        }

        /// <summary>
        /// The base refuses every action; a derived model must override this for DoEditAction to do
        /// anything.
        /// </summary>
        protected virtual IEditActionResult OnEditAction(EditActions action, EditActionType actionType, EditActionParameterBase parameter)
        {
            return EditActionResultBase.ErrorResult;
        }

        public IEditActionResult CanDoEditAction(EditActions action, EditActionType actionType)
        {
            return CanDoEditAction(action, actionType, null);
        }

        public IEditActionResult CanDoEditAction(EditActions action)
        {
            return CanDoEditAction(action, EditActionType.doIt);
        }

        public IEditActionResult CanDoEditAction(EditActions action, EditActionType actionType, EditActionParameterBase parameter)
        {
            return OnCanEditAction(action, actionType, parameter);
        }

        /// <summary>
        /// The base allows every action. CanDoEditAction only consults this hook and never runs
        /// OnEditAction, so its answer can differ from DoEditAction's unless both are overridden.
        /// </summary>
        protected virtual IEditActionResult OnCanEditAction(EditActions action, EditActionType actionType, EditActionParameterBase parameter)
        {
            return EditActionResultBase.SuccessResult;
        }

        public IEditActionResult DoEditActionHandleErrors(EditActions action)
        {
            return DoEditActionHandleErrors(action, EditActionType.doIt);
        }

        public IEditActionResult DoEditActionHandleErrors(EditActions action, EditActionType actionType)
        {
            return DoEditActionHandleErrors(action, actionType, null);
        }

        /// <summary>
        /// Only a failed doIt gets extra handling; failed simulateIt or cancel results are returned
        /// unchanged.
        /// </summary>
        public IEditActionResult DoEditActionHandleErrors(EditActions action, EditActionType actionType, EditActionParameterBase parameter)
        {
            var result = DoEditAction(action, actionType, parameter);
            // On failure, a cancel for the same action and parameter is sent first so simulation
            // mode is left, and only then does the result's processor report the error.
            if (!result.CanDo && actionType == EditActionType.doIt)
            {
                // to cancel simulation mode we send a cancel for this command
                DoEditAction(action, EditActionType.cancel, parameter);
                result.GetProcessor().ProcessError();
            }

            return result;
        }

        /// <summary>
        /// Event fields are assigned null to drop every subscriber. Setting Document to null also
        /// unhooks its Changed event and nulls Sequence, whose setter does nothing further for
        /// null.
        /// </summary>
        public override Boolean Shutdown()
        {
            CommandSequence = null;
            ViewRefreshEvent = null;
            GlobalRefreshEvent = null;
            RefreshItems = null;
            TrackStructure = null;
            Document = null;

            if (_projectSettings != null)
                _projectSettings.PropertyChanged -= OnProjectSettingsPropertyChanged;

            // The base result is ignored; this override returns true in every case.
            base.Shutdown();

            return true;
        }
        #endregion

        #region Nestededitor and Cross navigation

        public event Action<IDocument, DocumentChangeType, IList<ObjectChangedInfo>> DocumentChanged;
        public event Action<IObjectsInDocument, TransitionType> TransitionEdit;
        public event Func<IList<uint>> GetRecentTransitionCollection;
        public event TimelineNavigateToDbGuidHandler NavigateToDbGuid;
        public event TimelineNavigateShowDbGuidInfoHandler NavigateShowDbGuidInfo;
        public event ViewRefreshEventHandler ViewRefreshEvent;
        public event ViewRefreshEventHandler GlobalRefreshEvent;
        public event Action<IList<uint>> RefreshItems;
        public event Action<IEditorModel> NestedEditorOpened;
        public event EventHandler<ModelShuttingDownEventArgs> NestedEditorClosed;

        public void OnNavigateToDbGuid(Guid guid, MTime offset)
        {
            if (null != NavigateToDbGuid)
                NavigateToDbGuid(guid, offset);
        }

        public void OnNavigateShowDbGuidInfo(Guid guid, MTime offset)
        {
            if (null != NavigateShowDbGuidInfo)
                NavigateShowDbGuidInfo(guid, offset);
        }

        public void OnTransitionEdit(IObjectsInDocument objectInDocument, TransitionType TransitionType)
        {
            if (null != TransitionEdit)
                TransitionEdit(objectInDocument, TransitionType);
        }

        /// <summary>
        /// Returns an empty list when nobody subscribes. With several subscribers, C# delegate
        /// invocation returns only the last handler's list.
        /// </summary>
        public IList<uint> OnGetRecentTransitionCollection()
        {
            if (null != GetRecentTransitionCollection)
                return GetRecentTransitionCollection();

            return new List<uint>();
        }

        /// <summary>
        /// Records the editor before raising NestedEditorOpened, so handlers already see document
        /// changes filtered through it.
        /// </summary>
        protected virtual void OnMyNestedEditorOpened(IEditorModel editor)
        {
            _openedNestedEditor = editor;

            if (NestedEditorOpened != null)
                NestedEditorOpened(editor);
        }

        /// <summary>
        /// The change arguments are null, which OnDocumentChangedUIThread treats as a Modified
        /// change, so the whole view is refreshed with the document's pending changes.
        /// </summary>
        protected virtual void OnMyNestedEditorClosed(IEditorModel editor, ModelShuttingDownEventArgs e)
        {
            _openedNestedEditor = null;

            if (NestedEditorClosed != null)
                NestedEditorClosed(this, e);

            // refresh display when returning from nested model
            OnDocumentChangedUIThread(_document, null);
        }

        /// <summary>
        /// Unlike OnMyNestedEditorOpened, this only records the editor: it raises no event and does
        /// not subscribe to ShuttingDown.
        /// </summary>
        public void OnNestedEditorOpened(IEditorModel editorModel)
        {
            _openedNestedEditor = editorModel;
        }

        /// <summary>
        /// Clears the editor and refreshes in the same way as OnMyNestedEditorClosed, but raises no
        /// NestedEditorClosed event.
        /// </summary>
        public void OnNestedEditorClosed()
        {
            _openedNestedEditor = null;

            // refresh display when returning from nested model
            OnDocumentChangedUIThread(Document, null);
        }

        /// <summary>
        /// Set by OpenEditor before the editor model is requested, and reset to null when the
        /// manager returns no editor.
        /// </summary>
        public IObjectsInDocument ObjectsToEdit { get; set; }

        ///<summary>
        /// Can open nested editor on specified parameters.
        ///</summary>
        ///<param name="trackIndex">Track to edit</param>
        ///<param name="clipIndex">Clip to edit</param>
        ///<param name="effectID">If valid, direct to open effect editor on specified effect</param>
        ///<param name="hint">Optional editor hint - overridden if effectID valid</param>
        ///<returns>True if nested editor can be opened with given parameters</returns>
        protected virtual bool OnCanOpenNestedEditor(uint trackIndex, uint clipIndex, ID effectID, string hint)
        {
            return true;
        }

        /// <summary>
        /// A clip index of uint.MaxValue means that no clip is given, so the track itself becomes
        /// the object to edit.
        /// </summary>
        public void OpenEditor(uint trackIndex, ID effectID, string hint)
        {
            OpenEditor(trackIndex, uint.MaxValue, effectID, hint);
        }

        /// <summary>
        /// Nothing happens when the derived OnCanOpenNestedEditor refuses or no editor model
        /// manager is registered. Otherwise the objects to edit are built, an editor is requested,
        /// initialised if needed, hooked for shutdown, announced and added to ParentModel.
        /// </summary>
        public void OpenEditor(uint trackIndex, uint clipIndex, ID effectID, string hint)
        {
            if (!OnCanOpenNestedEditor(trackIndex, clipIndex, effectID, hint))
                return;

            var editorModelMgr = PublicInterface.Get<IEditorModelManager>();
            if (null != editorModelMgr)
            {
                // The GBMess object is handed to DisposeOnIdle rather than disposed here.
                var mess = new GBMess(DebugUser.Perf.Misc.OpenEditor, "OpenEditor from Movie", TAUManager.TauMessResult, "OpenEditor");
                GBMess.DisposeOnIdle(mess);

                // The clip is fetched only when clipIndex is not uint.MaxValue; otherwise null is
                // passed, and GetObjectInDocument then uses the track as the parent object.
                var track = Sequence.GetTrack(trackIndex);

                // Open Editor
                ObjectsToEdit = GetObjectInDocument(track, clipIndex != uint.MaxValue ? track.GetClip(clipIndex) : null, 
                                                    effectID, (MTime)ScrubberTime);
                // Any non-null effectID overrides the caller's hint, even an invalid one that
                // GetObjectInDocument leaves out of the object list.
                if (effectID != null)
                    hint = "Effects"; // if effectID is specified, open effect editor

                var editorModel = editorModelMgr.GetEditorModel(ObjectsToEdit, hint, CommandSequence);
                if (null != editorModel)
                {
                    // The base GetContextNavigationModel returns null; derived models supply one
                    // per track and clip.
                    editorModel.SetContextNavigationModel(GetContextNavigationModel(trackIndex, clipIndex), true);
                    // Initialize runs only for a model that is not yet initialised, so an editor
                    // handed back a second time is not set up again.
                    if (!editorModel.IsInitialized)
                        using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "Initialize Model (" + editorModel + ")"))
                            editorModel.Initialize(new MVCInfo());

                    // Subscribed before the opened notification; OnNestedEditorShuttingDown
                    // removes this subscription when the editor closes.
                    editorModel.ShuttingDown += OnNestedEditorShuttingDown;
                    OnMyNestedEditorOpened(editorModel);

                    ParentModel.AddNestedModel(editorModel);
                }
                else
                    ObjectsToEdit = null;
            }
        }

        protected virtual IModel GetContextNavigationModel(uint trackIndex, uint clipIndex)
        {
            return null;
        }

        /// <summary>
        /// Builds an ordered object list: the parent (the clip, or the track when there is no
        /// clip), the effect when it is valid, then the sequence, then the track only when the
        /// parent is a clip. For example, a clip with a valid effect gives clip, effect, sequence,
        /// track, and a track alone with no effect gives track, sequence.
        /// </summary>
        protected ObjectsInDocument GetObjectInDocument(ITrack track, IBaseClip clip, ID effectId, MTime view_time)
        {
            var objects = new List<ID>();

            ID effectParent = (clip != null) ? clip.ObjectId : track.ObjectId;

            ID effect2Edit = (effectId != null && !effectId.IsInvalid()) ? effectId : null;
            ID effect2EditParent = Sequence.ObjectId;
            // only trackEffects can have a different parent than the sequence
            ID effect2EditGrandParent = (effectParent != track.ObjectId) ? track.ObjectId : null;

            objects.Add(effectParent);
            if (effect2Edit != null)
                objects.Add(effect2Edit);
            objects.Add(effect2EditParent);
            if (effect2EditGrandParent != null)
                objects.Add(effect2EditGrandParent);

            return new ObjectsInDocument(Document, objects.ToArray(), view_time);
        }

        /// <summary>
        /// The sender is cast to IEditorModel for both the unsubscribe and the close notification.
        /// The base OnMyNestedEditorClosed already refreshes, so a close through here refreshes
        /// twice unless that method is overridden.
        /// </summary>
        void OnNestedEditorShuttingDown(object sender, ModelShuttingDownEventArgs e)
        {
            (sender as IEditorModel).ShuttingDown -= OnNestedEditorShuttingDown;
            OnMyNestedEditorClosed(sender as IEditorModel, e);

            // refresh display when returning from nested model
            OnDocumentChangedUIThread(_document, null);
        }

        /// <summary>
        /// The action does not run now. It is posted to the UI dispatcher at the end of the next
        /// document-change pass.
        /// </summary>
        public void PostDocumentChangedAction(Action action)
        {
            _docChangedActions.Add(action);
        }
        #endregion
              
        #region Document/Object Observation

        public void UnhookDocumentChanges()
        {
            if (_document != null)
                _document.Changed -= OnDocumentChanged;
        }

        /// <summary>
        /// Removing before adding keeps a single subscription even if the Document setter or an
        /// earlier call already hooked the event.
        /// </summary>
        public void HookDocumentChanges(bool forceRefresh)
        {
            if (_document != null)
            {
                // Always remove First then add it.
                _document.Changed -= OnDocumentChanged;
                _document.Changed += OnDocumentChanged;

                // A forced refresh runs synchronously on the calling thread instead of going
                // through the dispatcher.
                if(forceRefresh)
                    OnDocumentChangedUIThread(_document, null);
            }
        }

        /// <summary>
        /// Changes are filtered by the open nested editor first, then dropped while no dispatcher
        /// is set. They run at once on the UI thread; from other threads they are posted at Send
        /// priority.
        /// </summary>
        void OnDocumentChanged(object sender, DocumentChangedEventArgs changedArgs)
        {
            // when a nested model is opened, document changes are only of interest if we affect the nested models changes
            if (_openedNestedEditor != null &&
                 !_openedNestedEditor.IsUpdateAllowed(changedArgs))
            {
                return;
            }

            ResDebug.wPrintf(RD.User, RD.Refresh, "OnDocumentChanged \n");

            if (_dispatcher == null)
                return;

            var document = sender as IDocument;

            if (_dispatcher.CheckAccess())
                OnDocumentChangedUIThread(document, changedArgs);
            else
                _dispatcher.BeginInvoke(DispatcherPriority.Send,
                                        new Action<IDocument, DocumentChangedEventArgs>(
                                            OnDocumentChangedUIThread),
                                        document, changedArgs);
        }
        
        /// <summary>
        /// Returns true when a track was added or moved, which makes the caller rebuild the track
        /// structure and recompute the timeline range. Each custom change entry is cast to
        /// SequenceChangeInfo by the foreach, so every entry must be of that type.
        /// </summary>
        protected virtual bool OnSequenceChanged(IObjectSnapshot snapshot, ObjectChangedInfo info)
        {
            var force = false;

            if (info.CustomChangeInfo != null)
            {
                foreach (SequenceChangeInfo seqInfo in info.CustomChangeInfo)
                {
                    if (seqInfo.Changes != null)
                        foreach (ListElementChangeInfo changeInfo in seqInfo.Changes)
                        {
                            force |= OnTrackChange(changeInfo);
                        }
                }
                // The video format is re-read only on a Modified change that carries custom change
                // info. When it differs, a full RefreshView is queued to run after this pass.
                switch (info.ChangeType)
                {
                    case ObjectChangeType.Modified:
                        if(UpdateGetVideoFormat())
                            PostDocumentChangedAction(RefreshView);
                        break;
                }
            }
            
            // Trim mode is refreshed from the sequence on every change that reaches here, whatever
            // its change type.
            IsTrimMode = Sequence.IsTrimMode();

            return force;
        }

        /// <summary>
        /// Removed or Modified entries recompute the range immediately, but only when they carry
        /// child list changes, and then return false. Moved, MovedModified and Added return true so
        /// that the caller rebuilds the structure and recomputes once. Every other type returns
        /// false.
        /// </summary>
        protected virtual bool OnTrackChange(ListElementChangeInfo changeInfo)
        {
            switch (changeInfo.ChangeType)
            {
                case ListElementChangeType.Removed:
                case ListElementChangeType.Modified:
                {
                    if (changeInfo.ChildListChanges != null)
                    {
                        // Invalidates the timeline start end
                        UpdateSequenceStartEnd();
                    }
                    break;
                }
                case ListElementChangeType.Moved:
                case ListElementChangeType.MovedModified:
                case ListElementChangeType.Added:
                    return true;
            }

            return false;
        }
        #endregion

        #region Navigation

        /// <summary>
        /// The outer test uses exact inequality, but the per-property notices use
        /// DoubleUtil.AreClose, so a tiny change still updates the fields and raises TimelineLength
        /// while skipping the notice for the side that hardly moved.
        /// </summary>
        protected void SetTimelineStartEnd(double start, double end)
        {
            if (start != _timelineStart || end != _timelineEnd)
            {
                bool startChanged = !DoubleUtil.AreClose(_timelineStart, start);
                bool endChanged = !DoubleUtil.AreClose(_timelineEnd, end);

                _timelineStart = start;
                _timelineEnd = end;

                if (startChanged)
                    this.OnPropertyChanged("TimelineStart");
                if (endChanged)
                    this.OnPropertyChanged("TimelineEnd");
                this.OnPropertyChanged("TimelineLength");
            }
        }

        public double TimelineStart { get { return _timelineStart; } }

        public double TimelineLength { get { return TimelineEnd - TimelineStart; } }

        public double TimelineEnd { get { return _timelineEnd; } }

        /// <summary>
        /// Public setter; UpdateSequenceStartEnd writes the raw content end here before the padded
        /// timeline end is derived.
        /// </summary>
        public double SequenceEnd
        {
            get { return _sequenceEnd; }
            set
            {
                if (_sequenceEnd != value)
                {
                    _sequenceEnd = value;
                    this.OnPropertyChanged("SequenceEnd");
                }
            }
        }
        #endregion

        #region Helper Functions

        /// <summary>
        /// Returns the time intervall the sequence is defined for.
        /// </summary>
        /// <param name="start">Sequence start</param>
        /// <param name="end">Sequence end</param>
        /// <returns>False if there is no valid interval defined (e.g. no clips in the sequence)</returns>
        public bool GetRange(out MTime start, out MTime end)
        {
            return Sequence.GetActiveRange(out start, out end);
        }

        /// <summary>
        /// Asks the sequence for the clips of the track between the scrubber time and its VariedUp
        /// value. Because the indices are uint, the early test is true only when they are equal,
        /// that is when no clip lies there; otherwise the result is whether the first clip found is
        /// the one asked about.
        /// </summary>
        public bool IsClipUnderScrubber(uint trackIndex, uint clipIndex)
        {
            uint startClipIndex, endClipIndex;
            Sequence.GetRange(trackIndex, (MTime)ScrubberTime, new MTime(ScrubberTime).VariedUp(), out startClipIndex, out endClipIndex);
            if ((endClipIndex - startClipIndex) <= 0)
                return false;

            return startClipIndex == clipIndex;
        }

        #region Clip Selection helpers

        /// <summary>
        /// Scans forward and returns uint.MaxValue when no clip is selected, which includes an
        /// empty track.
        /// </summary>
        protected uint GetFirstSelectedClipIndex(uint trackIndex)
        {
            var track = Sequence.GetTrack(trackIndex);
            var clipCount = track.GetClipCount();
            for (uint i = 0; i < clipCount; ++i)
            {
                if (track.IsSelected(i))
                {
                    return i;
                }
            }

            return uint.MaxValue;
        }

        /// <summary>
        /// PInfinity for a track with no selection keeps that track from lowering the minimum in
        /// GetSelectionStartEnd.
        /// </summary>
        protected MTime GetFirstSelectedClipStart(uint trackIndex)
        {
            var index = GetFirstSelectedClipIndex(trackIndex);
            var track = Sequence.GetTrack(trackIndex);
            if (index == uint.MaxValue)
                return MTime.PInfinity;
            return track.GetRecIn(index);
        }

        /// <summary>
        /// The count is converted to int so the loop can count down to 0; a uint counter tested
        /// with i &gt;= 0 would never stop.
        /// </summary>
        protected uint GetLastSelectedClipIndex(uint trackIndex)
        {
            var track = Sequence.GetTrack(trackIndex);
            var clipCount = (int)track.GetClipCount();

            if (clipCount == 0)
                return uint.MaxValue;

            for (int i = clipCount - 1; i >= 0; --i)
            {
                if (track.IsSelected((uint)i))
                {
                    return (uint)i;
                }
            }

            return uint.MaxValue;
        }

        /// <summary>
        /// The end is record-in plus duration. MInfinity for no selection keeps the track from
        /// raising the maximum.
        /// </summary>
        protected MTime GetLastSelectedClipEnd(uint trackIndex)
        {
            var index = GetLastSelectedClipIndex(trackIndex);
            var track = Sequence.GetTrack(trackIndex);
            if (index == uint.MaxValue)
                return MTime.MInfinity;
            return track.GetRecIn(index) + track.GetDuration(index);
        }

        /// <summary>
        /// Takes the minimum start and maximum end over all tracks. For example, selections at 2–5
        /// on track 0 and 4–9 on track 1 give start 2 and end 9 and return true; with nothing
        /// selected, start stays PInfinity, end MInfinity, and the result is false.
        /// </summary>
        public bool GetSelectionStartEnd(out MTime start, out MTime end)
        {
            start = MTime.PInfinity;
            end = MTime.MInfinity;
            for (uint j = 0; j < this.Sequence.GetTrackCount(); ++j)
            {
                var trackStart = GetFirstSelectedClipStart(j);
                var trackEnd = GetLastSelectedClipEnd(j);

                if (trackStart < start)
                    start = trackStart;

                if (trackEnd > end)
                    end = trackEnd;
            }

            return start != MTime.PInfinity;
        }
        #endregion 

        /// <summary>
        /// Recomputes first, so the value is current even if no change event has run since the
        /// sequence was edited.
        /// </summary>
        public double GetCurrentSequenceEnd()
        {
            UpdateSequenceStartEnd();
            return SequenceEnd;
        }

        /// <summary>
        /// The start begins at 0 and can only move lower, and the end begins at 0 and can only move
        /// higher, so the range always contains 0. An empty or inverted sequence range gives 0 to
        /// 0.
        /// </summary>
        private void UpdateSequenceStartEnd()
        {
            double dStart = 0;
            double dEnd = 0;
            if (Sequence != null)
            {
                MTime start, end;
                Sequence.GetMinMax(out start, out end);
                if (start < end)
                {
                    if (start < dStart)
                        dStart = start;

                    if (end > dEnd)
                        dEnd = end;
                }
            }

            // SequenceEnd keeps the unpadded content end, while the timeline end is derived from
            // it by GetTimelineEnd.
            SequenceEnd = dEnd;
            dEnd = GetTimelineEnd();

            // While the document is simulating, the timeline end may grow but never shrinks below
            // its current value.
            if (IsDocumentSimulating && dEnd < TimelineEnd)
                dEnd = TimelineEnd;

            SetTimelineStartEnd(dStart, dEnd);
        }

        public static double MinTimelineLength
        {
            get { return 300.0; }
        }

        public static double AddTimelineLength
        {
            get { return 120.0; }
        }

        /// <summary>
        /// Pads the content end. For example, 50 gives 300 (the minimum), 299 gives 300, and 300
        /// gives 420, because an end that is not below the minimum gets AddTimelineLength added.
        /// </summary>
        protected virtual double GetTimelineEnd()
        {
            var newEnd = SequenceEnd;
            if (newEnd < MinTimelineLength)
                newEnd = MinTimelineLength;
            else
                newEnd += AddTimelineLength;

            return newEnd;
        }


        public virtual void OnTrackMetaDataRestore(ITrackViewStructure track, uint trackIndex) { }
        #endregion

        #region Document/Object Observation
        /// <summary>
        /// Null change arguments count as Modified. When simulation is not listened to,
        /// Simulate_Start and Modifed_Simulate return before Document.Refresh, so those changes are
        /// not pulled here.
        /// </summary>
        void OnDocumentChangedUIThread(IDocument senderDocument, DocumentChangedEventArgs changedArgs)
        {
            using (var mess = new GBMess(DebugUser.Perf.Misc.OpenEditor, "SequenceModel.DocumentChanged"))
            {
                if (Sequence == null || Document == null)
                    return;

                var changeType = (changedArgs != null) ? changedArgs.ChangeType : DocumentChangeType.Modified;

                if (!IsListenToSimulation)
                {
                    switch (changeType)
                    {
                        case DocumentChangeType.Modifed_Simulate:
                        case DocumentChangeType.Simulate_Start:
                            return;
                    }
                }

                // The phases run in order on purpose: Begin sets IsDocumentSimulating, and
                // UpdateSequenceStartEnd reads that flag during the core phase.
                var changedInfos = Document.Refresh();

                BeginDocumentChangesProcessing(changeType, changedInfos);
                DocumentChangesProcessingCore(changeType, changedInfos);
                EndDocumentChangesProcessing(changeType, changedInfos, false);
            }
        }

        protected virtual void BeginDocumentChangesProcessingOverride(DocumentChangeType changeType, IList<ObjectChangedInfo> changedInfos)
        {
        }
            
        /// <summary>
        /// Simulation types set the flag and every other type clears it; the derived override then
        /// runs with the flag already updated.
        /// </summary>
        void BeginDocumentChangesProcessing(DocumentChangeType changeType, IList<ObjectChangedInfo> changedInfos)
        {
            switch (changeType)
            {
                case DocumentChangeType.Modifed_Simulate:
                case DocumentChangeType.Simulate_Start:
                    IsDocumentSimulating = true;
                    break;
                default:
                    IsDocumentSimulating = false;
                    break;
            }

            BeginDocumentChangesProcessingOverride(changeType, changedInfos);
        }

        protected virtual void DocumentChangesProcessingCoreOverride(DocumentChangeType changeType, IList<ObjectChangedInfo> changedInfos)
        {

        }
        /// <summary>
        /// The derived override runs before the sequence handling. Only changed objects whose
        /// snapshot resolves to a sequence through GetSequenceFromObject are passed on; any
        /// sequence in the list qualifies, not only Sequence.
        /// </summary>
        void DocumentChangesProcessingCore(DocumentChangeType changeType, IList<ObjectChangedInfo> changedInfos)
        {
            DocumentChangesProcessingCoreOverride(changeType, changedInfos);

            bool reCalcStartEnd = false;
            foreach (var info in changedInfos)
            {
                IObjectSnapshot snapshot = Document.GetObject(info.ObjectId);
                if (snapshot != null)
                {
                    var sequence = GetSequenceFromObject(snapshot);
                    if (sequence != null)
                    {
                        reCalcStartEnd |= OnSequenceChanged(sequence, info);
                    }
                }
            }

            // The rebuild and recompute run at most once per pass, however many changes asked for
            // them.
            if (reCalcStartEnd)
            {
                OnTrackStructureUpdate();
                UpdateSequenceStartEnd();
            }
        }

        /// <summary>
        /// The override can set bForceRefresh through ref; the base call always passes false.
        /// </summary>
        protected virtual void EndDocumentChangesProcessingOverride(DocumentChangeType changeType, IList<ObjectChangedInfo> changedInfos, ref bool bForceRefresh)
        {

        }

        void EndDocumentChangesProcessing(DocumentChangeType changeType, IList<ObjectChangedInfo> changedInfos, bool bForceRefresh)
        {
            EndDocumentChangesProcessingOverride(changeType, changedInfos, ref bForceRefresh);

            ViewChangeStates viewChangeState;

            // For example, Simulate_Start gives refreshall together with documentSimulating,
            // UndoRedo gives document only, and any type not listed gives refreshall.
            switch (changeType)
            {
                case DocumentChangeType.Simulate_Start:
                    viewChangeState = ViewChangeStates.refreshall | ViewChangeStates.documentSimulating;
                    break;
                case DocumentChangeType.Modifed_Simulate:
                    viewChangeState = ViewChangeStates.documentSimulating;
                    break;
                case DocumentChangeType.UndoRedo:
                    viewChangeState = ViewChangeStates.document;
                    break;
                default:
                    viewChangeState = ViewChangeStates.refreshall;
                    break;
            }

            // Refresh events are skipped only when there are no changed objects and the type is
            // neither Modified nor UndoRedo, for example a simulation pass with nothing changed.
            if (changedInfos.Count > 0 || changeType == DocumentChangeType.Modified || changeType == DocumentChangeType.UndoRedo)
            {
                OnRefreshView(changedInfos, viewChangeState, bForceRefresh);
                OnGlobalRefreshView(changedInfos, viewChangeState, bForceRefresh);
            }

            // Queued actions are posted, not run, so they execute after this pass completes; the
            // list is cleared right away so none is posted twice.
            foreach (var func in _docChangedActions)
            {
                UIDispatcher.BeginInvoke(DispatcherPriority.Normal, func);
            }

            _docChangedActions.Clear();

            // Raised last, after the refresh events and the posting of the queued actions.
            if (null != DocumentChanged)
                DocumentChanged(Document, changeType, changedInfos);
        }
        #endregion

        #region Observables

        #region Simulation specific properties

        public bool IsDocumentSimulating
        {
            get { return _isDocumentSimulating; }
            set
            {
                if (_isDocumentSimulating != value)
                {
                    _isDocumentSimulating = value;
                    this.OnPropertyChanged("IsDocumentSimulating");
                }
            }
        }

        public bool IsListenToSimulation
        {
            get { return _isListenToSimulation; }
            set
            {
                if (_isListenToSimulation != value)
                {
                    _isListenToSimulation = value;
                    this.OnPropertyChanged("IsListenToSimulation");
                }
            }
        }
        #endregion

        /// <summary>
        /// Refreshes with no change list and the document, simulating and scrolling flags combined;
        /// OnSequenceChanged queues this when the video format changes.
        /// </summary>
        public void RefreshView()
        {
            OnRefreshView(null, ViewChangeStates.documentSimulating | ViewChangeStates.document | ViewChangeStates.scrolling, false);
            OnGlobalRefreshView(null, ViewChangeStates.documentSimulating | ViewChangeStates.document | ViewChangeStates.scrolling, false);
        }

        public virtual void OnRefreshView(IList<ObjectChangedInfo> changeInfos, ViewChangeStates viewChangeState, bool bForceRefresh)
        {
            if (null != ViewRefreshEvent)
                ViewRefreshEvent(changeInfos, viewChangeState, bForceRefresh);
        }

        public virtual void OnGlobalRefreshView(IList<ObjectChangedInfo> changeInfos, ViewChangeStates viewChangeState, bool bForceRefresh)
        {
            if (null != GlobalRefreshEvent)
                GlobalRefreshEvent(changeInfos, viewChangeState, bForceRefresh);
        }

        public virtual void OnRefreshItems(IList<uint> changedIds)
        {
            if (null != RefreshItems)
                RefreshItems(changedIds);
        }

        /// <summary>
        /// Sets the scroll state
        /// </summary>
        public ViewChangeStates ScrollState
        {
            get { return _scrollState; }
            set
            {
                if (_scrollState != value)
                {
                    _scrollState = value;
                    this.OnPropertyChanged("ScrollState");
                }
            }
        }

        /// <summary>
        /// There is no equality check, so every assignment refreshes the document, discards the
        /// returned change list, recomputes the range and calls OnUIDispatcherChanged.
        /// </summary>
        public Dispatcher UIDispatcher
        {
            get { return _dispatcher; }
            set
            {
                _dispatcher = value;

                if (_document != null)
                {
                    _document.Refresh();
                    UpdateSequenceStartEnd();
                }

                OnUIDispatcherChanged();
            }
        }

        protected virtual void OnUIDispatcherChanged()
        {
        }

        /// <summary>
        /// IsNotTrimMode is derived, so its notice is raised here for bindings to the negated
        /// value.
        /// </summary>
        public bool IsTrimMode
        {
            get { return _isTrimMode; }
            protected set
            {
                if (_isTrimMode != value)
                {
                    _isTrimMode = value;
                    this.OnPropertyChanged("IsTrimMode");
                    this.OnPropertyChanged("IsNotTrimMode");
                }
            }
        }

        public bool IsNotTrimMode
        {
            get { return !IsTrimMode; }
        }

        /// <summary>
        /// True only in trim mode with project settings present whose IsDynamicTrimMode is off.
        /// </summary>
        public virtual bool IsStaticTrimMode
        {
            get { return IsTrimMode && ProjectSettings != null && !ProjectSettings.IsDynamicTrimMode; }
        }

        public IProjectSettingsInspectorControlPanelModel ProjectSettings
        {
            get { return _projectSettings; }
        }

        /// <summary>
        /// Raised only while in trim mode; outside trim mode IsStaticTrimMode is false whatever the
        /// setting.
        /// </summary>
        private void OnProjectSettingsPropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsDynamicTrimMode" && IsTrimMode)
                this.OnPropertyChanged("IsStaticTrimMode");
        }

        #region track and clip edit actions
        public virtual SequenceEditMode EditMode { get { return SequenceEditMode.Ripple; } }

        /// <summary>
        /// Returns false for a missing sequence, track, clip or ICategories. A stereo or
        /// planar-stereo clip on a track whose categories are MonoMedia or None is refused; for
        /// example, a mono clip on a stereo track is allowed.
        /// </summary>
        public bool CanEditClip(uint trackIndex, uint clipIndex)
        {
            if (Sequence == null)
                return false;

            SourceCategories trackCategories = Sequence.GetTrackSourceCategories(trackIndex);
            ITrack track = Sequence.GetTrack(trackIndex);

            if (track == null)
                return false;
            var clip = track.GetClip(clipIndex);
            if (clip == null)
                return false;
            var categories = clip.As<ICategories>();
            if (categories == null)
                return false;

            // Only mono for audio, no stereo
            if ((trackCategories == SourceCategories.MonoMedia || trackCategories == SourceCategories.None) &&
                (categories.Categories == SourceCategories.StereoMedia || categories.Categories == SourceCategories.PlanarStereoMedia))
                return false;

            return true;
        }

        #endregion

        #region User Interface actions

        protected virtual void OnKeyboardAltModeChanged()
        {
        }

        protected virtual void OnKeyboardInsModeChanged()
        {
        }

        protected virtual void OnKeyboardCtrlModeChanged()
        {
        }

        protected virtual void OnKeyboardShiftModeChanged()
        {
        }

        /// <summary>
        /// The derived hook runs before the notices. KeyboardSelectionType is also raised so that
        /// bindings to it re-read.
        /// </summary>
        public bool KeyboardModeAlt
        {
            get { return _keyboardModeAlt; }
            set
            {
                if (_keyboardModeAlt != value)
                {
                    _keyboardModeAlt = value;
                    OnKeyboardAltModeChanged();
                    this.OnPropertyChanged("KeyboardModeAlt");
                    this.OnPropertyChanged("KeyboardSelectionType");
                }
            }
        }

        public bool KeyboardModeIns
        {
            get { return _keyboardModeIns; }
            set
            {
                if (_keyboardModeIns != value)
                {
                    _keyboardModeIns = value;
                    OnKeyboardInsModeChanged();
                    this.OnPropertyChanged("KeyboardModeIns");
                }
            }
        }

        public bool KeyboardModeControl
        {
            get { return _keyboardModeControl; }
            set
            {
                if (_keyboardModeControl != value)
                {
                    _keyboardModeControl = value;
                    OnKeyboardCtrlModeChanged();
                    this.OnPropertyChanged("KeyboardModeControl");
                }
            }
        }

        public bool KeyboardModeShift
        {
            get { return _keyboardModeShift; }
            set
            {
                if (_keyboardModeShift != value)
                {
                    _keyboardModeShift = value;
                    OnKeyboardShiftModeChanged();
                    this.OnPropertyChanged("KeyboardModeShift");
                }
            }
        }

        /// <summary>
        /// The hook receives the new value before IsScrubbing is raised.
        /// </summary>
        public bool IsScrubbing
        {
            get { return _isScrubbing; }
            set
            {
                if (_isScrubbing != value)
                {
                    _isScrubbing = value;
                    OnIsScrubbingChanged(_isScrubbing);
                    this.OnPropertyChanged("IsScrubbing");
                }
            }
        }

        protected virtual void OnIsScrubbingChanged(bool isScrubbing)
        {
        }

        /// <summary>
        /// The value is aligned before it is compared, so two inputs that align to the same frame
        /// leave the property unchanged and raise nothing.
        /// </summary>
        public double ScrubberTime
        {
            get { return _scrubberTime; }
            set
            {
                var alignedValue = OnRangeScrubberTime(value);
                if (_scrubberTime != alignedValue)
                {
                    _scrubberTime = alignedValue;
                    this.OnPropertyChanged("ScrubberTime");
                }
            }
        }

        /// <summary>
        /// Aligns to FrameLength, which falls back to 0.04 when the format has no usable frame
        /// length.
        /// </summary>
        protected virtual double OnRangeScrubberTime(double value)
        {
            return (new MTime(value)).Align(FrameLength);
        }

        /// <summary>
        /// Returns false for data that is not a database object list. DVD projects, DVD menus,
        /// movie bundles and DVD bundles are always refused, and project assets are refused unless
        /// project nesting is enabled. Only after every type passes is missing media checked; an
        /// empty list returns true.
        /// </summary>
        public bool IsBrowserDragData(IDataObject data)
        {
            var dbObjList = DataObjectHelper.GetData(data, DragDropFormats.DbObjectList) as IList<IDbObject>;
            if (dbObjList == null)
                return false;

            // The feature is queried through the helper's indexer by the enum value's name.
            bool canDropProjects = IsFeatureEnabled[PixieFeatureenum.ProjectNesting.ToString()];

            foreach (IDbObject obj in dbObjList)
            {
                if (obj.Record.AssetType == _dvdProjectType || obj.Record.AssetType == _dvdMenuType ||
                    obj.Record.AssetType == _movieBundleType || obj.Record.AssetType == _dvdBundleType)
                    return false;

                if (!canDropProjects && AssetDbHelper.AssetTypeRegistry.IsProjectAsset(obj.Record.AssetType))
                    return false;
            }

            // Relinking is offered when any record has the missing-media bit, but the drop is
            // refused in either case.
            if (dbObjList.Any(obj => ((int)obj.Record.StatusFlags & MissingMediaFlag) != 0))
            {
                var missingMedia = PublicInterface.Get<IMissingMediaModel>();
                if (missingMedia != null && missingMedia.ShowRelinkNotification())
                    missingMedia.RelinkMedia(dbObjList);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Every item must be an effect composition, or an fx record or sub-record whose asset type
        /// is filter; any other item refuses the whole drop. An empty list returns true.
        /// </summary>
        public bool IsFilterDragData(IDataObject data)
        {
            var dbObjList = DataObjectHelper.GetData(data, DragDropFormats.DbObjectList) as IList<IDbObject>;
            if (dbObjList == null)
                return false;

            foreach (IDbObject obj in dbObjList)
            {
                if (obj.Record.AssetType != _effectCompositionAssetType)
                {
                    var rec = obj.Record as DbFxRecord;
                    if (rec == null)
                    {
                        var sub = obj.Record as DbSubRecord;
                        if (sub == null)
                            return false;
                        if (sub.AssetType == _filterAssetType)
                            continue;
                        return false;
                    }

                    if (rec.AssetType != _filterAssetType)
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Unlike the filter check, a single transition fx record or sub-record is enough to return
        /// true; an empty or null list returns false.
        /// </summary>
        public bool IsTransitionDragData(IDataObject data)
        {
            var dbObjList = DataObjectHelper.GetData(data, DragDropFormats.DbObjectList) as IList<IDbObject>;
            if (dbObjList == null)
                return false;

            foreach (IDbObject obj in dbObjList)
            {
                var rec = obj.Record as DbFxRecord;
                if (rec != null)
                {
                    if (rec.AssetType == _transitionAssetType)
                        return true;
                }

                if (rec == null)
                {
                    var sub = obj.Record as DbSubRecord;
                    if (sub != null)
                    {
                        if (sub.AssetType == _transitionAssetType)
                            return true;
                    }
                }
            }
            return false;
        }
        #endregion

        #region Timeline properties

        /// <summary>
        /// For example, a frame length of 0.04 gives 25. An unassigned or non-positive frame length
        /// gives 0, while FrameLength falls back to 0.04 in the same case.
        /// </summary>
        public double FrameRate
        {
            get
            {
                var fld = VideoFormat.FrameLength;
                if (fld.IsAssigned && VideoFormat.FrameLength > MTime.Zero)
                {
                    return 1.0 / VideoFormat.FrameLength;
                }

                return 0.0;
            }
        }

        /// <summary>
        /// The fallback keeps a non-zero step for scrubber alignment when the format has no frame
        /// length.
        /// </summary>
        public double FrameLength
        {
            get
            {
                var fld = VideoFormat.FrameLength;
                if (fld.IsAssigned && VideoFormat.FrameLength > MTime.Zero)
                {
                    return VideoFormat.FrameLength;
                }

                return 0.04;
            }
        }

        /// <summary>
        /// Cached once non-null; if the service lookup returns null, it is tried again on the next
        /// access.
        /// </summary>
        public IPixieHelper IsFeatureEnabled
        {
            get
            {
                return _isFeatureEnabled ?? (_isFeatureEnabled = PublicInterface.Get<IPixieHelper>());
            }
        }

        public int MaxAllowedTracks { get { return _maxAllowedTracks; } }

        public double AspectRatio
        {
            get { return _aspectRatio; }
            set
            {
                if (_aspectRatio != value)
                {
                    _aspectRatio = value;
                    this.OnPropertyChanged("AspectRatio");
                }
            }
        }

        /// <summary>
        /// After the dependent notices, AspectRatio is recomputed and ScrubberTime is assigned to
        /// itself so it realigns to the new frame length.
        /// </summary>
        public VideoFormat VideoFormat
        {
            get
            {
                return _videoFormat;
            }
            set
            {
                if (_videoFormat != value)
                {
                    _videoFormat = value;
                    this.OnPropertyChanged("VideoFormat");
                    this.OnPropertyChanged("FrameLength");
                    this.OnPropertyChanged("FrameRate");
                    this.OnPropertyChanged("VideoformatName");
                    AspectRatio = VideoFormatPresets.GetAspectRatio(_videoFormat);
                    ScrubberTime = ScrubberTime;
                }
            }
        }

        public string VideoformatName
        {
            get
            {
                return VideoFormatPresets.GetPresetName(VideoFormat);
            }
        }

        /// <summary>
        /// Without a sequence the first preset's format is used; with one, the format comes from
        /// the sequence's video source info at time 0. Returns true only when the format differed
        /// and the setter ran.
        /// </summary>
        protected bool UpdateGetVideoFormat()
        {
            var videoFormat = VideoFormatPresets.Presets[0].VideoSourceInfo.VideoFormat;
            if (Sequence != null)
            {
                var source = Sequence.As<ISource>();
                VideoSourceInfo vsi;
                // The sequence is assumed to expose ISource, since the result of As is used
                // without a check.
                source.GetVideoSourceInfo(new MTime(0), out vsi);
                videoFormat = vsi.VideoFormat;
            }

            if (videoFormat != VideoFormat)
            {
                VideoFormat = videoFormat;
                return true;
            }

            return false;
        }
        #endregion

        #region Sequence Data
        /// <summary>
        /// The old document is unhooked before the new one is hooked, so exactly one Changed
        /// subscription exists. A null document also nulls Sequence; a non-null one leaves Sequence
        /// to OnSetDocument.
        /// </summary>
        public IDocument Document
        {
            get { return _document; }
            set
            {
                if (_document != null)
                    _document.Changed -= OnDocumentChanged;

                _document = value;

                if (_document != null)
                    _document.Changed += OnDocumentChanged;

                if (_document == null)
                    Sequence = null;

                OnSetDocument();

                this.OnPropertyChanged("Document");
            }
        }

        /// <summary>
        /// A null value is stored with no other effect and no notice. A non-null one runs the
        /// following in order: the video format, OnSetSequence, the track structure, the range, the
        /// metadata restore, a full view refresh, then the notice; reassigning the same sequence
        /// repeats all of them.
        /// </summary>
        public ISequence Sequence
        {
            get { return _sequence; }
            set
            {
                _sequence = value;

                if (_sequence != null)
                {
                    UpdateGetVideoFormat();
                    OnSetSequence();

                    OnTrackStructureUpdate();
                    UpdateSequenceStartEnd();
                    OnSequenceMetaDataRestore();
                    OnRefreshView(null, ViewChangeStates.refreshall, false);

                    this.OnPropertyChanged("Sequence");
                }
            }
        }

        protected virtual void OnSetDocument()
        {
        }
        protected virtual void OnSetSequence()
        {
        }

        protected virtual void OnSequenceMetaDataRestore()
        {
        }

        /// <summary>
        /// Snapshots that are not sequences return null, and the core change phase then skips them.
        /// </summary>
        protected virtual ISequence GetSequenceFromObject(IObjectSnapshot ObjectSnapshot)
        {
            if (ObjectSnapshot.Is<ISequence>() == true)
                return ObjectSnapshot.As<ISequence>();

            return null;
        }

        protected ID GetSequence()
        {
            if (Sequence != null)
                return Sequence.ObjectId;

            return null;
        }

        /// <summary>
        /// Notifies on every assignment, including assigning the same value again.
        /// </summary>
        public ITrackViewStructure TrackStructure
        {
            get { return _trackStructure; }
            set
            {
                _trackStructure = value;
                this.OnPropertyChanged("TrackStructure");
            }
        }

        /// <summary>
        /// Throws InvalidOperationException when no error handler is registered; otherwise a modal
        /// error is shown over the main window, with caption and text looked up by translation key.
        /// </summary>
        public void ShowTrackLockErrorMessage()
        {
            var errorHandler = PublicInterface.Get<IErrorHandler>();
            if (errorHandler == null)
                throw new InvalidOperationException("IErrorHandler implementation is not found");

            var strCaption = StringTranslator.GetString("MECNS.BasicTimelineControl.ErrorCaption");
            var strDescription = StringTranslator.GetString("MECNS.BasicTimelineControl.TrackLock");
            errorHandler.ReportModalError(Application.Current.MainWindow, "MovieEditor", strDescription, strCaption);
        }
        #endregion
        #endregion
    }
}
