/*
 * Adapts a smart-project model and its view, in either slide or movie mode, into a library bar
 * tool. The constructor picks the model for the mode. OnCanOpen screens the selected library
 * objects. OnOpening prepares the model, creates the view once, places it in the container,
 * subscribes to model and view events and queues the selected media for the model. OnAction hands
 * toolbar buttons to the model, and the model's transformation events then drive the preview
 * window, the export tool or a request to close. OnClose undoes the subscriptions and acts on the
 * shared closing state, so it relies on OnOpening having run first to set the view and container.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.LocalizationTools;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.Smart.Controls;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;
using System.Windows.Threading;

namespace Braveren.NGStudio.EditorComponents.Smart
{
    /// <summary>
    /// Implement for using Smart Slide and Smart Movie from Right Click Menu or from Library Bar Tool
    /// </summary>
    public class BarTool : ILibraryBarTool
    {
        #region Mode enum

        /// <summary>
        /// Types of the Smart Project
        /// </summary>
        public enum Mode
        {
            SmartSlide,
            SmartMovie,
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The actions are built first so ToolActions is populated before any model exists. The
        /// mode then picks the title, the tooltip and which model interface is instantiated. The
        /// model is initialized at once, but the view is only created on the first OnOpening.
        /// </summary>
        public BarTool(IRichLibraryModel lib, Mode mode)
        {
            InitBarToolActions();
            CurrentMode = mode;
            // Mode has exactly two members and both are handled, so _smartModel is set before
            // Initialize is called below.
            switch (mode)
            {
                case Mode.SmartSlide:
                    Title = _smartSlideTitle;
                    Description = _smartSlideToolTip;
                    // Every later member reads the model through the SmartModel property, which
                    // casts with as, so the instance created here must be a SmartModel for those
                    // members to work.
                    _smartModel = ClassTypeImplementingInterface.CreateInstance<ISlideSmartModel>();
                    // The dispatcher of the constructing thread is kept so that later media
                    // additions can be queued onto it.
                    _smartModel.UiDispatcher = Dispatcher.CurrentDispatcher;
                    break;
                case Mode.SmartMovie:
                    Title = _smartMovieTitle;
                    Description = _smartMovieToolTip;
                    _smartModel = ClassTypeImplementingInterface.CreateInstance<IMovieSmartModel>();
                    _smartModel.UiDispatcher = Dispatcher.CurrentDispatcher;
                    break;
            }

            // _mvcInfo is set by its field initializer before this body runs, and the view later
            // receives the same instance.
            _smartModel.Initialize(_mvcInfo);
            _isModelPrepared = false;

            //Get Library to subscribe for the item executed
            m_Library = lib;
        }

        #endregion

        #region Properties
        #region ILibraryBarTool implementation

        /// <summary>
        /// Set only in the constructor. OnCanOpen reads the model's own Mode instead.
        /// </summary>
        public Mode CurrentMode { get; private set; }
        /// <summary>
        /// Button name that shows in the Library
        /// </summary>
        public string Title { get; private set; }

        private ISmartModel _smartModel;
        private IView _view;
        /// <summary>
        /// Becomes true once OnOpening has created and initialized the view, and it is never reset,
        /// so later openings reuse that view.
        /// </summary>
        private bool _isModelPrepared;

        private string _smartSlideTitle = "SmartSlide";
        private string _smartSlideToolTip = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Smart._smartSlideToolTip");

        private string _smartMovieTitle = "SmartMovie";
        private string _smartMovieToolTip = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Smart._smartMovieToolTip");

        private SmartModel SmartModel
        {
            get { return _smartModel as SmartModel; }
        }

        private SmartView SmartView
        {
            get { return _view as SmartView; }
        }

        /// <summary>
        /// Used by OnActivatingEditor: a transformation is offered for cancelling only when the
        /// view exists and has a UI element.
        /// </summary>
        private bool IsActive
        {
            get
            {
                if (!_isModelPrepared || _view == null || _view.UIElement == null)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Null when no preview exists. DeinitPreviewWindow and the Closed handler both set it back
        /// to null.
        /// </summary>
        PreviewWindow _previewWindow;

        /// <summary>
        /// Raised only after a successful transformation whose last out-action was Editor, and only
        /// if a handler is attached.
        /// </summary>
        public event EventHandler NeedClose;
        private Border _container;
        private IExportTool _exportTool;

        private IRichLibraryModel m_Library;

        /// <summary>
        /// Static, so one value is shared by every BarTool instance. It is set before NeedClose is
        /// raised and read and reset to None at the end of OnClose.
        /// </summary>
        private static ClosingState _closingState = ClosingState.None;

        /// <summary>
        /// Label that shows on the button in the Library
        /// </summary>
        public string Label
        {
            get
            {
                return Title;
            }
        }

        /// <summary>
        /// Tooltip that shows on the button in the Library
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Preffered height of the Tool Bar that holds the component
        /// specified (The width will be the same as the Library Bar width)
        /// </summary>
        public double Height
        {
            get
            {
                // Fixed preferred height; the width comes from the library bar.
                return 250;
            }
        }

        /// <summary>
        /// Check if the selected objects are admissible to be opened with the component
        /// If not - Library will raise a message with appropriate information
        /// </summary>
        /// <param name="dbObjects">The objects that were selected in the Library</param>
        /// <param name="showMessageIfUnable">Library message box option</param>
        /// <returns>True if the component can be opened, false otherwise</returns>
        public bool OnCanOpen(IList<IDbObject> dbObjects, bool showMessageIfUnable)
        {
            // One admissible object is enough to allow opening, even if the rest of the selection
            // is unusable.
            if (IsObjectsAdmissible(dbObjects))
                return true;
            // When every selected media item is missing, the call fails silently, with no message
            // even if one was requested.
            if (SmartModel.IsAllMediaMissing(dbObjects))
            {
                return false;
            }
            if (showMessageIfUnable)
            {
                bool isAcceptedMovie = false;
                // Only slide mode checks whether the selection would suit SmartMovie instead. In
                // movie mode isAcceptedMovie stays false and the model's generic message is used.
                if (SmartModel.Mode == Mode.SmartSlide)
                {
                    isAcceptedMovie = SmartModel.IsAcceptedWithSmartMovie(dbObjects);
                }
                SmartModel.InfoMessage = isAcceptedMovie ?
                    LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Smart.SmartSlide.WrongSourcesForProject") :
                    SmartModel.GetWrongSourcesMessage();
            }
            return false;
        }

        /// <summary>
        /// Initializes the component within the container passed as a paramter
        /// The container will always be the Library Bar and will hold the
        /// button just pressed in the Bar
        /// </summary>
        /// <param name="container">The object that holds the component that should be initialized</param>
        /// <param name="dbObjects">The objects that are selected in the Library</param>
        public void OnOpening(Border container, IList<IDbObject> dbObjects)
        {
            // The steps run in this order: prepare the model, redirect library execution, create
            // the view once, attach it, subscribe to events, queue the media, then hook the export
            // tool.
            Dbg.Write(DbgLevel.General, "BarTool.OnOpening", "Start");

            _container = container;

            // Before the first preparation, the model gets a dispatcher from the current thread if
            // it has none.
            if (!_isModelPrepared)
            {
                if (SmartModel.UiDispatcher == null)
                {
                    SmartModel.UiDispatcher = Dispatcher.CurrentDispatcher;
                }
            }
            // A full InitModel runs when the model asks for it or has no theme items loaded;
            // otherwise ChangeSmartModel refreshes the existing state.
            if (SmartModel.ModelState == ModelStates.NeedInit || SmartModel.ThemeItems.Count == 0)
            {
                SmartModel.InitModel();
            }
            else
            {
                SmartModel.ChangeSmartModel();
            }
            SmartModel.Activate();

            // While the tool is open, executing a library item no longer opens an editor directly;
            // it goes to LibraryModel_BrowserItemExecute instead. OnClose sets OpenEditorOnExecute
            // back to true.
            if (m_Library != null)
            {
                m_Library.OpenEditorOnExecute = false;
                m_Library.LibraryModel.BrowserItemExecute += LibraryModel_BrowserItemExecute;
            }

            if (!_isModelPrepared)
            {
                _view = ModelViewManager.GetView(_smartModel, new MvViewHint());
                _view.Initialize(_mvcInfo);
                _isModelPrepared = true;
            }

            // add it as the view of the borrower
            if (container.Child == null)
                container.Child = _view.UIElement;

            // These subscriptions are added on every opening and removed in OnClose. Opening twice
            // without closing in between would make each handler run twice.
            SmartModel.DocumentChanged += OnSmartModel_DocumentChanged;
            SmartModel.TransformationStarted += OnSmartModel_TransformationStarted;
            SmartModel.TransformationFinished += OnSmartModel_TransformationFinished;
            SmartModel.CancelProgress += OnSmartModel_CancelProgress;
            SmartView.ToolBarFocusRequired += OnToolBarFocusRequired;

            // ther's something we need to notify the child about
            if (_view.UIElement is IToolObserver)
                (_view.UIElement as IToolObserver).Opening();

            // A null selection opens the tool with no media added.
            if (dbObjects != null)
            {
                AddMediaToSmart(dbObjects);
            }


            // Without an export tool the method returns here, so the export shutdown handler is
            // not attached and UpdateActionButtons is skipped.
            _exportTool = PublicInterface.Get<IExportTool>();
            if (_exportTool == null)
                return;
            _exportTool.Shutdown += OnExportToolShutdown;
            UpdateActionButtons();
        }

        public void OnActivatingEditor(IEditorModel editor)
        {
            // Activating a movie editor while this tool is active asks whether to cancel a running
            // transformation.
            if (IsActive && editor is IMovieEditorModel)
            {
                CancelTransformation();
            }
        }

        public void UpdateActionButtons()
        {
            // With an empty output document the buttons are left untouched. Otherwise Preview,
            // Editor and Export are all set back to their Default state.
            if (SmartModel.OutputDocumentState == SmartDocumetState.Empty)
                return;

            SetActionButtonState(OutAction.Preview, false);
            SetActionButtonState(OutAction.Editor, false);
            SetActionButtonState(OutAction.Export, false);
        }

        private void AddMediaToSmart(IList<IDbObject> dbObjects)
        {
            // BeginInvoke queues the work at Send priority instead of running it inline, so the
            // media reach the model only after the dispatcher picks up the call.
            SmartModel.UiDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send,
                          new System.Threading.ThreadStart(() =>
            {
                IList<IDbObject> dbVideos, dbAudio;
                SmartModel.SeparateMediaObjects(dbObjects, out dbVideos, out dbAudio);
                if (dbVideos.Count > 0)
                {
                    SmartModel.AddDbVideo(dbVideos);
                }
                if (dbAudio.Count > 0)
                {
                    SmartModel.AddDbAudio(dbAudio);
                }
                // Objects that are neither video nor audio trigger the partial-warning message.
                // For example, 5 selected objects split into 3 videos and 1 audio give 5 > 4, so
                // the message is set.
                if (dbObjects.Count > (dbVideos.Count + dbAudio.Count))
                {
                    SmartModel.InfoMessage = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Smart.PartiallyWrongSourcesMessage");
                }
            }));
        }

        private bool IsObjectsAdmissible(IList<IDbObject> dbObjects)
        {
            // Returns true at the first usable object. An empty list returns false.
            foreach (IDbObject dbObject in dbObjects)
            {
                // Don't use isOffline media (MediaDB instance).
                if (((int)dbObject.Record.StatusFlags & 1) != 0)
                    continue;
                
                // Audio and sound-stage assets count in either mode; any other asset is accepted
                // only if the model says the graphic fits the current mode.
                if ((dbObject.Record.AssetType == SmartModel.AudioAssetType) ||
                    (dbObject.Record.AssetType == SmartModel.SoundStageAssetType))
                {
                    return true;
                }
                if (this.SmartModel.GraphicFitWithMode(dbObject))
                {
                    return true;
                }
            }
            return false;
        }

        private void OnSmartModel_DocumentChanged(object sender, EventArgs e)
        {
            // A changed document is pushed to any open preview as a successful result, and the
            // buttons are recomputed from the model's state.
            UpdatePreviewWindow(TransformationResult.Success);
            RefreshToolActions();
        }

        private void OnSmartModel_TransformationStarted(object sender, EventArgs e)
        {
            // All actions stay disabled until TransformationFinished re-enables them.
            DisableToolActions();
        }

        private void OnSmartModel_TransformationFinished(object sender, TransformationResultEventArgs e)
        {
            // On success, the model's LastOutAction picks the follow-up. Editor requests closing
            // so that OnClose opens the movie editor. Preview opens the preview window. Export
            // closes any preview, marks Export as in progress, saves the current theme and opens
            // the export tool.
            if (e.Result == TransformationResult.Success)
            {
                if (this.SmartModel.LastOutAction == OutAction.Editor)
                {
                    if (NeedClose != null)
                    {
                        // The closing state is set only when someone listens to NeedClose;
                        // otherwise this branch does nothing.
                        _closingState = ClosingState.EditMore;
                        NeedClose(this, new EventArgs());
                    }
                }
                else if (this.SmartModel.LastOutAction == OutAction.Preview)
                {
                    OpenDocumentPreview();
                }
                else
                {
                    if (this.SmartModel.LastOutAction == OutAction.Export)
                    {
                        DeinitPreviewWindow();
                        SetActionButtonState(OutAction.Export, true);
                        // The saved theme is restored in OnExportToolShutdown, which also clears
                        // the Export progress state.
                        SmartModel.SaveLastTheme();
                        OpenExportEditor();
                    }
                }
            }
            else
                if (e.Result == TransformationResult.Error && !IsPreviewWindowOpened)
                {
                    // An error with no loaded preview only resets the Preview button. Other
                    // failures are passed on to the preview window.
                    SetActionButtonState(OutAction.Preview, false);
                }
                else
                {
                    UpdatePreviewWindow(e.Result);
                }
            // Reached on every path, so the actions disabled at TransformationStarted are always
            // enabled again.
            EnableToolActions();
        }

        private void LibraryModel_BrowserItemExecute(object sender, BrowserItemExecuteEventArgs e)
        {
            // Nothing happens unless an editor model manager is available.
            IEditorModelManager manager = (IEditorModelManager)PublicInterface.Get<IEditorModelManager>();
            if (manager != null)
            {
                IRichLibraryModel binModel = PublicInterface.Get<IRichLibraryModel>();
                if (this.m_Library != null && this.m_Library.LibraryModel != null) {
                    // Executions made while the library shows its scenes view are ignored.
                    if (this.m_Library.LibraryModel.IsScenesViewActive) {
                        return;
                    }
                }

                IModel m = this.m_Library.CreateContextNavigator();

                IDesktop _desktop = PublicInterface.Get<IDesktop>();
                if (_desktop != null)
                {
                    // The new editor gets the executed objects and a context navigator from the
                    // library. A returned editor is registered with the model as a nested model.
                    IEditorModel editor = _desktop.OpenNewEditor(e.ExecutedDbObjects, null, true, m, false, null);
                    if (editor != null)
                    {
                        SmartModel.AddNestedModel(editor);
                    }
                }
            }
        }

        #endregion
        #endregion

        #region Private Members

        /// <summary>
        /// Shared by the model's Initialize in the constructor and the view's Initialize in
        /// OnOpening.
        /// </summary>
        private MVCInfo _mvcInfo = new MVCInfo();

        #endregion

        //Prepare actinos list once per BarTool instance
        private IList<LibraryToolAction> _actions;
        /// <summary>
        /// Creates one LibraryToolAction per SmartToolAction, in the same order. Later lookups
        /// match the two lists by Label, so each label has to identify its action.
        /// </summary>
        private void InitBarToolActions()
        {
            _actions = new List<LibraryToolAction>();
            foreach (SmartToolAction smartToolAction in SmartActionsUtil.SmartToolActions)
            {
                LibraryToolAction baseToolAction = new LibraryToolAction(smartToolAction.Label, smartToolAction.ToolTip,
                    smartToolAction.Id, false);
                baseToolAction.PropertyChanged += OnLibraryToolActionPropertyChanged;
                _actions.Add(baseToolAction);
            }
        }

        #region Events

        private void OnLibraryToolActionPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // When an action stops requiring focus, keyboard focus goes back to the smart control.
            if (e.PropertyName == "IsFocusRequired")
            {
                LibraryToolAction action = sender as LibraryToolAction;
                if (action == null)
                    return;
                if (!action.IsFocusRequired)
                    FocusSmartControl();
            }
        }

        private void FocusSmartControl()
        {
            SmartView.ReturnFocusToSmartControl();
        }

        #endregion
        #region Toolbar Action Handlers

        private void EnableToolActions()
        {
            foreach (LibraryToolAction action in _actions)
                action.IsEnabled = true;
        }

        private void DisableToolActions()
        {
            foreach (LibraryToolAction action in _actions)
                action.IsEnabled = false;
        }

        /// <summary>
        /// Finds the smart action for outAction, then sets only the first library action with the
        /// same label to InProgress or Default. outAction must have a matching entry in
        /// SmartToolActions.
        /// </summary>
        private void SetActionButtonState(OutAction outAction, bool isInProgress)
        {
            string actionLabel = SmartActionsUtil.SmartToolActions.Find(action => action.Action == outAction).Label;
            foreach (LibraryToolAction action in _actions)
            {
                if (action.Label.Equals(actionLabel))
                {
                    if (isInProgress)
                    {
                        action.State = LibraryToolAction.ActionState.InProgress;
                        break;
                    }
                    else
                    {
                        action.State = LibraryToolAction.ActionState.Default;
                        break;
                    }
                }
            }
        }

        private void RefreshToolActions()
        {
            // Actions are enabled only when a transformation is possible and the output document
            // is not empty.
            if (SmartModel.IsTransformationPossible && SmartModel.OutputDocumentState != SmartDocumetState.Empty)
                EnableToolActions();
            else
                DisableToolActions();
        }

        #endregion
        #region Preview Window

        private void InitPreviewWindow()
        {
            // An already loaded window is kept. Otherwise any leftover window is torn down and a
            // new one is created with its handlers attached.
            if (IsPreviewWindowOpened)
                return;

            // Set Up
            DeinitPreviewWindow();
            _previewWindow = new PreviewWindow();
            RegisterPreviewWindowEventHandlers();
        }

        private void DeinitPreviewWindow()
        {
            if (_previewWindow != null)
            {
                // Closing the window also raises its Closed event, which runs
                // OnPreviewWindowClosed.
                _previewWindow.Close();
            }
            if (_previewWindow != null)
            {
                UnRegisterPreviewWindowEventHandlers();
            }
            _previewWindow = null;
        }

        private void RegisterPreviewWindowEventHandlers()
        {
            _previewWindow.Closed += OnPreviewWindowClosed;
            _previewWindow.InputReloadNeed += OnRecompilationNeed;
        }

        private void UnRegisterPreviewWindowEventHandlers()
        {
            _previewWindow.InputReloadNeed -= OnRecompilationNeed;
            _previewWindow.Closed -= OnPreviewWindowClosed;
        }

        /// <summary>
        /// A window that has been created but not yet loaded does not count as opened.
        /// </summary>
        private bool IsPreviewWindowOpened
        {
            get
            {
                return _previewWindow != null && _previewWindow.IsLoaded;
            }
        }

        private void OnSmartModel_CancelProgress(object sender, EventArgs e)
        {
            // With no loaded preview, cancelling also resets the Preview button. An existing
            // window stops its background rendering either way.
            if (!IsPreviewWindowOpened)
            {
                SetActionButtonState(OutAction.Preview, false);
            }
            if (_previewWindow != null)
            {
                _previewWindow.CancelBackgroundRendering();
            }
        }

        private void OnToolBarFocusRequired(object sender, ToolBarFocusRequiredEventArgs e)
        {
            SetActionButtonFocus(e.OutAction, e.IsFocusRequired);
        }

        /// <summary>
        /// Unlike SetActionButtonState, this updates every library action with the matching label,
        /// not just the first.
        /// </summary>
        private void SetActionButtonFocus(OutAction outAction, bool isFocused)
        {
            string actionLabel = SmartActionsUtil.SmartToolActions.Find(action => action.Action == outAction).Label;
            foreach (LibraryToolAction action in _actions)
            {
                if (action.Label.Equals(actionLabel))
                {
                    action.IsFocusRequired = isFocused;
                }
            }
        }

        private void OnRecompilationNeed(object sender, EventArgs e)
        {
            // The transformation restarts, and the preview receives the resulting document state.
            this.SmartModel.StartTransformation();
            UpdatePreviewWindow();
        }

        private void OnPreviewWindowClosed(object sender, EventArgs e)
        {
            // Preview was closed without user action (such as closing "Please wait" window)
            SetActionButtonState(OutAction.Preview, false);

            // Focus goes back to the media selector, and the field is cleared so the next preview
            // builds a new window.
            this.SmartView.FocusSmartControlZone(FocusedZone.MediaSelector);
            _previewWindow = null;
        }

        private void UpdatePreviewWindow(TransformationResult transformationResult)
        {
            // A window that is missing or not yet initialized is left alone.
            if (_previewWindow == null || !_previewWindow.IsInitialized)
                return;

            if (this.SmartModel.OutputDocumentState == SmartDocumetState.Empty)
            {
                // An empty output closes the preview instead of showing nothing.
                DeinitPreviewWindow();
                return;
            }

            _previewWindow.UpdatePreview(transformationResult, this.SmartModel.OutputDocumentState);
        }

        private void UpdatePreviewWindow()
        {
            if (_previewWindow == null)
                return;

            // This overload passes only the document state and no transformation result.
            _previewWindow.SeSmartDocumetState(this.SmartModel.OutputDocumentState);
        }
        #endregion
        #region Closing

        public void OnClose()
        {
            // Requires an earlier OnOpening, because _view and _container are used below. The
            // order is: detach export, offer cancel, deactivate the model, close the preview,
            // notify the view, detach it and unsubscribe.
            Dbg.Write(DbgLevel.General, "BarTool.OnClose", "Start");

            if (_exportTool != null)
                _exportTool.Shutdown -= OnExportToolShutdown;

            CancelTransformation();

            SmartModel.Deactivate();

            DeinitPreviewWindow();

            // ther's something we need to notify the child about
            if (_view.UIElement is IToolObserver)
                (_view.UIElement as IToolObserver).Closing();

            _container.Child = null;

            SmartModel.DocumentChanged -= OnSmartModel_DocumentChanged;
            SmartModel.TransformationStarted -= OnSmartModel_TransformationStarted;
            SmartModel.TransformationFinished -= OnSmartModel_TransformationFinished;
            SmartModel.CancelProgress -= OnSmartModel_CancelProgress;
            SmartView.ToolBarFocusRequired -= OnToolBarFocusRequired;

            if (m_Library != null)
            {
                // Hands item execution back to the library so it opens editors again.
                m_Library.LibraryModel.BrowserItemExecute -= LibraryModel_BrowserItemExecute;
                m_Library.OpenEditorOnExecute = true;
            }

            // The follow-up editor opens only after everything above is torn down, and the shared
            // state is reset so the next close does nothing extra.
            switch (_closingState)
            {
                case ClosingState.Export:
                    OpenExportEditor();
                    break;
                case ClosingState.EditMore:
                    OpenMovieEditor();
                    break;
            }
            _closingState = ClosingState.None;
        }

        private void CancelTransformation()
        {
            // The confirmation is asked only while a transformation runs; otherwise nothing is
            // cancelled.
            if (SmartModel.OutputDocumentState == SmartDocumetState.Transforming)
            {
                if (BraverenMessageBox.Show(Application.Current.MainWindow,
                    LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Smart.CanceligDialogMessage"),
                    LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Smart.CanceligDialogCaption"),
                    MessageBoxButton.YesNo, MessageBoxResult.Yes) == MessageBoxResult.Yes)
                {
                    // After a confirmed cancel, every tool action goes back to its Default state.
                    this.SmartModel.CancelTransformation();
                    foreach (LibraryToolAction action in ToolActions)
                        action.State = LibraryToolAction.ActionState.Default;
                }
            }
        }

        private void OpenDocumentPreview()
        {
            InitPreviewWindow();
            UpdatePreviewWindow();

            bool enableBGRender = false;
            IRuntime runtime = PublicInterface.Get<IRuntime>();
            if (runtime != null)
            {
                // Background rendering is enabled only when a runtime exists, BGRender is on and
                // RenderYellow is at least 100000.
                enableBGRender = runtime.BGRender && (runtime.RenderYellow >= 100000);
            }
            // OutputDocumentId is nullable and must have a value by the time a preview is opened.
            _previewWindow.LoadPlayableData(SmartModel.OutputDocumentId.Value, enableBGRender);
        }

        private void OpenMovieEditor()
        {
            IDesktop desktop = PublicInterface.Get<IDesktop>();
            // Opens the output document in a new editor with the "Movie" hint and no navigator.
            desktop.OpenNewEditor(SmartModel.OutputDocumentId, "Movie", false, null, false, null);
        }

        private void OpenExportEditor()
        {
            IDocumentManager documentService = PublicInterface.Get<IDocumentManager>();
            IDocument documentForOut = documentService.GetDocument(SmartModel.OutputDocumentId.Value);
            // Relies on _exportTool having been found in OnOpening.
            _exportTool.Open(documentForOut);
        }

        private void OnExportToolShutdown()
        {
            // Undoes the theme saved when export started, then clears the Export progress state
            // and returns focus to the media selector.
            SmartModel.RestoreLastTheme();
            SetActionButtonState(OutAction.Export, false);
            SmartView.FocusSmartControlZone(FocusedZone.MediaSelector);
        }

        #endregion

        #region ILibraryBarTool Members

        public IEnumerable<LibraryToolAction> ToolActions
        {
            get { return _actions; }
        }

        public void OnAction(int actionId)
        {
            // Unknown action ids are ignored.
            SmartToolAction action =
                SmartActionsUtil.SmartToolActions.Find(el => el.Id == actionId);
            if (action == null)
                return;

            SmartModel.ExecBarToolAction(action.Action, null);

            switch (action.Action)
            {
                // For Preview, only an existing window is updated and the button marked in
                // progress; the window itself opens when the transformation finishes. Any other
                // action closes the preview and resets its button.
                case OutAction.Preview:
                    UpdatePreviewWindow();
                    SetActionButtonState(OutAction.Preview, true);
                    break;
                default:
                    DeinitPreviewWindow();
                    SetActionButtonState(OutAction.Preview, false);
                    break;
            }
        }

        #endregion
    }
}
