/*
 * Builds the WPF view for a DVD editing screen on top of a DVDEditorModel. The constructor creates
 * the root control, the commands, a fixed list of three preview tabs and two grid layout profiles
 * keyed by dual mode. CreateChildViews and Initialize then fetch nested views from
 * ModelViewManager for the preview players, timeline, navigator, storyline, menu and chapter
 * lists, toolbar and library browser, and settings restore the mode and profiles that Shutdown
 * saves again. The column-width properties read _currLayoutProfile, and the size-change and drag
 * commands write it. Tab selection and the model's ViewerMode are kept in step both ways, with
 * _keepViewerMode preventing the echo while the model's mode is pushed into the tabs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia;
using Braveren.NGStudio.EditorComponents.DVDEditorComponents;
using System.Linq;
using System.ComponentModel;

namespace Braveren.NGStudio.Editors.DVDEditorNS
{
    /// <summary>
    /// Root view of the DVD editor, which also acts as a preview editor extender. Most public
    /// members assume Model is a DVDEditorModel, because they dereference DVDEditorModel without a
    /// null check.
    /// </summary>
    public class DVDEditorView : EditorView, MovieEditorNS.IPreviewEditorExtender
    {
        /// <summary>
        /// Settings section under which Initialize reads, and Shutdown writes, the IsDualMode flag
        /// and the serialized LayoutGridProfiles dictionary.
        /// </summary>
        private const string SettingsPath = "DVDEditorPreview";

        #region Private Fields
        /// <summary>
        /// Root control, created in the constructor with this view as its DataContext, so its
        /// bindings resolve against the properties here. Shutdown releases it and sets it to null.
        /// </summary>
        private DVDEditorControl _userControl;
        private ISettings _settings;
        private readonly ModelCommand _activateMainPreviewCommand;
        private readonly ModelCommand _activateSecondPreviewCommand;
        private readonly ModelCommand _closeTopNestedPanelCommand;
        /// <summary>
        /// Library browser view, kept so that the ItemPlayStarting handler can be detached again,
        /// both when Initialize replaces the browser and in Shutdown.
        /// </summary>
        private IRichLibraryView _libView;
        private IView _sourcePreviewView;
        private IView _timelinePreviewView;
        private IView _dvdMenuPreviewView;
        private IView _trimEditorView;
        private IView _dummyDVDToolbarView;
        private IView _timelineToolbarView;
        private IView _timelineView;
        private IView _navigatorView;
        private IView _storylineView;
        private IView _dvdMenuListView;
        private IView _dvdChapterListView;
        private IView _surroundPanelView;
        /// <summary>
        /// Items bound to the main preview tab control. ResetTabControls replaces this list: it
        /// holds all tabs in single mode and only the tabs marked IsInMainTab in dual mode.
        /// </summary>
        private List<MovieEditorNS.TabItemDataView> _mainTabControlSource = new List<MovieEditorNS.TabItemDataView>();
        /// <summary>
        /// Items bound to the second preview tab control. It is null in single mode and holds the
        /// tabs not marked IsInMainTab in dual mode.
        /// </summary>
        private List<MovieEditorNS.TabItemDataView> _secondTabControlSource = new List<MovieEditorNS.TabItemDataView>();

        /// <summary>
        /// Profile the column-width properties read and write. It is taken from _gridLayoutProfiles
        /// by the current dual-mode flag, so width edits are stored separately for each mode.
        /// </summary>
        private MovieEditorNS.GridLayoutProfile _currLayoutProfile;
        /// <summary>
        /// Two layout profiles: the true key holds the two-preview layout and the false key holds
        /// the single-preview layout. Initialize replaces the whole dictionary with the saved copy
        /// when one exists.
        /// </summary>
        private Dictionary<bool, MovieEditorNS.GridLayoutProfile> _gridLayoutProfiles;

        /// <summary>
        /// The Source, Timeline and Menu tabs built in the constructor. Only Source is marked for
        /// the main tab control, which decides where each tab goes in dual mode.
        /// </summary>
        protected List<MovieEditorNS.TabItemDataView> _tabsList;
        /// <summary>
        /// Cache for IsTabSourceTimelineEnabled. It stays null until the first read, and after that
        /// the feature check result is reused for the life of the view.
        /// </summary>
        private bool? _isTabSourceTimelineEnabled;

        /// <summary>
        /// Last header width reported by the timeline view's TrackHeaderWidthChanged event; it is
        /// exposed through TimelineTrackHeaderWidth for binding.
        /// </summary>
        private double _timelineTrackHeaderWidth;
        private double _timelineTrackWidth;

        /// <summary>
        /// True only while RefreshPreviewSelections assigns the selected tabs, so that the tab
        /// setters do not write ViewerMode back into the model during that pass.
        /// </summary>
        private bool _keepViewerMode;
        /// <summary>
        /// Backing fields for the selected tab of each tab control; they are compared by reference
        /// in the setters and in RefreshPreviewSelections.
        /// </summary>
        private MovieEditorNS.TabItemDataView _mainTabSelectedView;
        private MovieEditorNS.TabItemDataView _secondTabSelectedView;

        private readonly ModelCommand _setTimelinePreviewModeCommand;
        private ModelCommand _mainGridSizeChangedCommand;
        private ModelCommand _previewPanelSizeChangedCommand;
        private ModelCommand _thumbDragDeltaCommand;
        #endregion

        #region ViewInterface
        public override string EstoreLink
        {
            get { return "DVDMenus"; }
        }

        public override string ViewName
        {
            get { return "DVDEditor";  }
        }

        public override IModel Model
        {
            get { return base.Model; }
            // The model is passed the control's Dispatcher only when the new value is a
            // DVDEditorModel and the control still exists; any other model is stored without it.
            set
            {
                base.Model = value;
                if (DVDEditorModel != null && _userControl != null)
                {
                    DVDEditorModel.UIDispatcher = _userControl.Dispatcher;
                }
            }
        }

        /// <summary>
        /// Null whenever Model is not a DVDEditorModel.
        /// </summary>
        protected DVDEditorModel DVDEditorModel
        {
            get { return Model as DVDEditorModel; }
        }

        public virtual IView SourcePreviewView
        {
            get { return _sourcePreviewView; }
            set
            {
                _sourcePreviewView = value;
                OnPropertyChanged("SourcePreviewView");
            }
        }

        public virtual IView TimelinePreviewView
        {
            get { return _timelinePreviewView; }
            set
            {
                _timelinePreviewView = value;
                OnPropertyChanged("TimelinePreviewView");
            }
        }

        public virtual IView DVDMenuPreviewView
        {
            get { return _dvdMenuPreviewView; }
            set
            {
                _dvdMenuPreviewView = value;
                OnPropertyChanged("DVDMenuPreviewView");
            }
        }

        public virtual IView TrimEditorView
        {
            get { return _trimEditorView; }
            set
            {
                _trimEditorView = value;
                OnPropertyChanged("TrimEditorView");
            }
        }

        public IView DummyDVDToolbarView
        {
            get { return _dummyDVDToolbarView; }
            set
            {
                _dummyDVDToolbarView = value;
                OnPropertyChanged("DummyDVDToolbarView");
            }
        }

        public IView TimelineToolbarView
        {
            get { return _timelineToolbarView; }
            set
            {
                _timelineToolbarView = value;
                OnPropertyChanged("TimelineToolbarView");
            }
        }

        public IView TimelineView
        {
            get { return _timelineView; }
            // The handlers are detached from the outgoing view before the swap, so a replaced
            // timeline no longer pushes widths into this view. A value that is not an
            // ITimelineView is stored with no subscription.
            set
            {
                if (_timelineView is ITimelineView)
                {
                    var oldTimelineView = _timelineView as ITimelineView;
                    oldTimelineView.TrackHeaderWidthChanged -= OnTimelineTrackHeaderWidthChanged;
                    oldTimelineView.TrackWidthChanged -= OnTimelineTrackWidthChanged;
                }

                _timelineView = value;
                OnPropertyChanged("TimelineView");

                if (_timelineView is ITimelineView)
                {
                    var newTimelineView = _timelineView as ITimelineView;
                    newTimelineView.TrackHeaderWidthChanged += OnTimelineTrackHeaderWidthChanged;
                    newTimelineView.TrackWidthChanged += OnTimelineTrackWidthChanged;
                }
            }
        }

        public IView NavigatorView
        {
            get { return _navigatorView; }
            set
            {
                _navigatorView = value;
                OnPropertyChanged("NavigatorView");
            }
        }

        public IView StorylineView
        {
            get { return _storylineView; }
            set
            {
                _storylineView = value;
                OnPropertyChanged("StorylineView");
            }
        }

        public IStorylineConnectorView StorylineConnectorView
        {
            get { return _storylineConnectorView; }
            set
            {
                _storylineConnectorView = value;
                OnPropertyChanged("TimelineStorylineSyncView");
            }
        }
        
        public IView DVDMenuListView
        {
            get { return _dvdMenuListView; }
            set
            {
                _dvdMenuListView = value;
                OnPropertyChanged("DVDMenuListView");
            }
        }
        
        public IView DVDChapterListView
        {
            get { return _dvdChapterListView; }
            set
            {
                _dvdChapterListView = value;
                OnPropertyChanged("DVDChapterListView");
            }
        }
        
        public IView SurroundPanelView
        {
            get { return _surroundPanelView; }
            set
            {
                _surroundPanelView = value;
                OnPropertyChanged("SurroundPanelView");
            }
        }

        private IStorylineConnectorView _storylineConnectorView;

        public override FrameworkElement UIElement
        {
            get { return _userControl; }
        }

        /// <summary>
        /// Builds the nested views in three phases: generic views for the remaining nested models,
        /// then the preview and list views, then the timeline group. Each phase after the first is
        /// wrapped in a GBMess scope and gated by a MEDebug switch.
        /// </summary>
        public override void CreateChildViews()
        {
            foreach (Model nestedModel in Model.NestedModels)
            {
                // These model kinds get their views below with specific hints, or in Initialize
                // for the library browser. Skipping them here stops a second view being created
                // for the same model.
                if (nestedModel is ITimelineModel || nestedModel is ISurroundPanelModel || nestedModel is INavigatorModel
                    || nestedModel is IStorylineModel || nestedModel is IPreviewMediaPlayerModel || nestedModel is IRichLibraryModel
                    || nestedModel is DVDMenuPreviewModel || nestedModel is IGenericPreviewModel || nestedModel is ITrimEditorModel
                    || nestedModel is IStorylineConnectorModel || nestedModel is IDVDMenuListModel || nestedModel is IDVDChapterListModel)
                {
                    continue;
                }

                IView nestedView = ModelViewManager.GetView(nestedModel, MvViewHint);
                if (nestedView != null)
                {
                    AddNestedView(nestedView);
                }
            }

            using (new GBMess(RD.User, RD.DVDEditorPerformance, "MovieEditorView.Initialize.Player"))
            {
                if (MEDebug.PlayerOn)
                {
                    var editorModel = Model as DVDEditorModel;
                    if (editorModel == null)
                    {
                        // This return leaves the whole method, so the timeline phase below is
                        // skipped as well when Model is not a DVDEditorModel.
                        return;
                    }

                    var sourcePreview = ModelViewManager.GetView(editorModel.SourcePreviewModel, new MvViewHint(MvExpertLevel.Expert, "SourcePreview")) as ISourcePreviewView;
                    if (sourcePreview != null)
                    {
                        // The source preview receives the insert command and the player-data
                        // delegate from the model before it is registered as a nested view.
                        sourcePreview.InsertToTimelineCommand = editorModel.InsertToTimelineCommand;
                        sourcePreview.GetSourcePreviewData = DVDEditorModel.GetSourcePlayerData;
                        AddNestedView(sourcePreview);
                        SourcePreviewView = sourcePreview;
                    }

                    IView surroundPanel = ModelViewManager.GetView(DVDEditorModel.SurroundPanelModel, MvViewHint);
                    SurroundPanelView = surroundPanel;
                    AddNestedView(surroundPanel);

                    // The timeline and menu previews share the IGenericPreviewView type and differ
                    // only in model and hint string; both show the dual-mode button.
                    var timelinePreview = ModelViewManager.GetView(editorModel.TimelinePreviewModel, new MvViewHint(MvExpertLevel.Expert, "TimelinePreview")) as IGenericPreviewView;
                    if (timelinePreview != null)
                    {
                        AddNestedView(timelinePreview);
                        timelinePreview.IsDualModeButtonVisible = true;
                        TimelinePreviewView = timelinePreview;
                    }

                    var menuPreview = ModelViewManager.GetView(editorModel.DVDMenuPreviewModel, new MvViewHint(MvExpertLevel.Expert, "DVDMenuPreview")) as IGenericPreviewView;
                    if (menuPreview != null)
                    {
                        AddNestedView(menuPreview);
                        menuPreview.IsDualModeButtonVisible = true;
                        DVDMenuPreviewView = menuPreview;
                    }

                    // The trim editor is built only when the Trim feature is enabled. Otherwise
                    // TrimEditorView stays null, and because IsTrimModeExtended also requires that
                    // feature, ActiveTimelinePreviewView then returns TimelinePreviewView.
                    if (editorModel.IsFeatureEnabled[PixieFeatureenum.Trim.ToString()])
                    {
                        IView trimEditor = ModelViewManager.GetView(editorModel.TrimEditorModel, new MvViewHint(MvExpertLevel.Expert, "TrimEditor"));
                        if (trimEditor != null)
                        {
                            AddNestedView(trimEditor);
                            TrimEditorView = trimEditor;
                        }
                    }

                    IView menuList = ModelViewManager.GetView(editorModel.DVDMenuListModel, default(MvViewHint));
                    if (menuList != null)
                    {
                        AddNestedView(menuList);
                        DVDMenuListView = menuList;
                    }

                    IView chapterList = ModelViewManager.GetView(editorModel.DVDChapterListModel, default(MvViewHint));
                    if (chapterList != null)
                    {
                        AddNestedView(chapterList);
                        DVDChapterListView = chapterList;
                    }
                }
            }

            using (new GBMess(RD.User, RD.DVDEditorPerformance, "MovieEditorView.Initialize.Timeline"))
            {
                if (MEDebug.TimelineOn)
                {
                    TimelineView = ModelViewManager.GetView(DVDEditorModel.TimelineModel, new MvViewHint(MvExpertLevel.Expert, "TimelineView"));
                    AddNestedView(TimelineView);

                    // The navigator gets two child views, a scrubber and a time range, built from
                    // the same NavigatorModel with different hints and nested under the navigator
                    // rather than under this view.
                    if (MEDebug.NavigatorOn && DVDEditorModel.IsFeatureEnabled[PixieFeatureenum.Navigator.ToString()])
                    {
                        NavigatorView = ModelViewManager.GetView(DVDEditorModel.NavigatorModel, new MvViewHint(MvExpertLevel.Expert, "NavigatorView NoSelection"));
                        IView scrubberView = ModelViewManager.GetView(DVDEditorModel.NavigatorModel, new MvViewHint(MvExpertLevel.Expert, "ScrubberViewNoBubble"));
                        NavigatorView.AddNestedView(scrubberView);
                        IView timeRangeView = ModelViewManager.GetView(DVDEditorModel.NavigatorModel, new MvViewHint(MvExpertLevel.Expert, "NavigatorTimeRangeView"));
                        NavigatorView.AddNestedView(timeRangeView);
                        AddNestedView(NavigatorView);
                    }

                    if (MEDebug.StorylineOn)
                    {
                        StorylineView = ModelViewManager.GetView(DVDEditorModel.StorylineModel, default(MvViewHint));
                        AddNestedView(StorylineView);
                    }

                    // The connector view is created only when both the storyline view and the
                    // timeline view can act as MTime range connection pins. The pins are passed
                    // with the storyline first and the timeline second.
                    if (DVDEditorModel.StorylineConnectorModel != null)
                    {
                        var storylinePin = StorylineView as IViewRangeConnectionPin<MTime>;
                        var timelinePin = TimelineView as IViewRangeConnectionPin<MTime>;
                        if (timelinePin != null && storylinePin != null)
                        {
                            StorylineConnectorView = ModelViewManager.GetView(DVDEditorModel.StorylineConnectorModel, default(MvViewHint)) as IStorylineConnectorView;
                            if (StorylineConnectorView != null)
                            {
                                StorylineConnectorView.SetConnectionPins(storylinePin, timelinePin);
                                AddNestedView(StorylineConnectorView as IView);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The model is handled only if base processing left it in NestedModels. Full-sized editor
        /// models get no view here. Other editor models have their element placed in browserGrid
        /// next to the library browser, and RemoveNestedView takes it out again.
        /// </summary>
        public override void OnModelNestedModelAdded(IModel model)
        {
            base.OnModelNestedModelAdded(model);
            if (!Model.NestedModels.Contains(model))
            {
                return;
            }

            var editorModel = model as IEditorModel;
            if (editorModel != null && editorModel.IsFullsized)
            {
                return;
            }

            IView nestedView = ModelViewManager.GetView(model, MvViewHint);
            if (nestedView != null)
            {
                AddNestedView(nestedView);
                if (model is IEditorModel)
                {
                    _userControl.browserGrid.Children.Add(nestedView.UIElement);
                }
                // The view is initialized only after it has been added to the nested views and
                // placed in the grid.
                nestedView.Initialize(default(MVCInfo));
            }
        }

        /// <summary>
        /// Mirrors OnModelNestedModelAdded: the element leaves browserGrid only if it was placed
        /// there and the control still exists, which guards calls made during or after Shutdown.
        /// </summary>
        public override void RemoveNestedView(IView view)
        {
            base.RemoveNestedView(view);
            if (_userControl != null && _userControl.browserGrid.Children.Contains(view.UIElement))
            {
                _userControl.browserGrid.Children.Remove(view.UIElement);
            }
        }

        /// <summary>
        /// Runs base initialization first, then builds the toolbar and the library browser. After
        /// that it links the chapter list to the timeline and restores the dual mode and layout
        /// profiles from settings.
        /// </summary>
        public override void Initialize(MVCInfo info)
        {
            using (new GBMess(RD.User, RD.DVDEditorPerformance, "DVDEditorView.Initialize"))
            {
                base.Initialize(info);

                using (new GBMess(RD.User, RD.DVDEditorPerformance, "DVDEditorView.Initialize.Toolbar"))
                {
                    if (MEDebug.ToolBarOn)
                    {
                        // The toolbar view is requested for the editor model itself with the
                        // ToolbarView hint. Two resource dictionaries then append their button
                        // collections, timeline buttons first and DVD buttons second, so the
                        // toolbar follows that order.
                        var toolbarView = ModelViewManager.GetView(Model, new MvViewHint(MvExpertLevel.Expert, "ToolbarView")) as TimelineToolBarView;
                        if (toolbarView != null)
                        {
                            AddNestedView(toolbarView);
                            TimelineToolbarView = toolbarView;

                            var timelineCommands = new ResourceDictionary();
                            timelineCommands.Source = new Uri("pack://application:,,,/X_MovieEditorComponents;component/TimelineView/TimelineToolBarInjectedCommands.xaml", UriKind.Absolute);
                            toolbarView.AddToolBarButtonsCollection(timelineCommands["TimelineToolbarItemsCollection"] as IEnumerable);

                            var dvdCommands = new ResourceDictionary();
                            dvdCommands.Source = new Uri("pack://application:,,,/X_DVDEditor;component/DVDEditorToolBarInjectedCommands.xaml", UriKind.Absolute);
                            toolbarView.AddToolBarButtonsCollection(dvdCommands["DVDEditorToolbarItemsCollection"] as IEnumerable);
                        }
                    }
                }

                using (new GBMess(RD.User, RD.DVDEditorPerformance, "DVDEditorView.Initialize.Browser"))
                {
                    if (MEDebug.BrowserOn)
                    {
                        // The handler on any previous browser is removed before it is replaced, so
                        // a repeated Initialize does not leave the old browser calling
                        // OnLibraryItemPlayStarting.
                        if (_libView != null)
                        {
                            _libView.ItemPlayStarting -= OnLibraryItemPlayStarting;
                        }

                        IView browserView = ModelViewManager.GetView(DVDEditorModel.BrowserModel, new MvViewHint(MvExpertLevel.None, "compact"));
                        _libView = browserView as IRichLibraryView;
                        // The compact browser shows only the search box and the status text.
                        _libView.VisibleParts = BrowserLayoutParts.SearchBox | BrowserLayoutParts.StatusText;
                        _libView.ItemPlayStarting += OnLibraryItemPlayStarting;
                        browserView.Initialize(default(MVCInfo));
                        FrameworkElement browserElement = browserView.UIElement;
                        _userControl.browserGrid.Children.Add(browserElement);
                    }
                }
            }

            // The chapter list uses the timeline's element as its drop overlay; this link is made
            // only when both views exist.
            if (DVDChapterListView is IDVDChapterListView && TimelineView != null)
            {
                (DVDChapterListView as IDVDChapterListView).OverlayDropControl = TimelineView.UIElement;
            }

            DummyDVDToolbarView = FindView("DVDToolbar", true);
            // The saved mode is written through to the model, because IsDualMode has no storage of
            // its own.
            IsDualMode = _settings.ReadSettingBool(SettingsPath, "IsDualMode", false);
            // The constructor's dictionary serves as the fallback value. _currLayoutProfile is
            // chosen again afterwards because it still points into the dictionary that was just
            // replaced.
            _gridLayoutProfiles = _settings.ReadObjectBin<Dictionary<bool, MovieEditorNS.GridLayoutProfile>>(SettingsPath, "LayoutGridProfiles", _gridLayoutProfiles);
            _currLayoutProfile = _gridLayoutProfiles[IsDualMode];
        }

        /// <summary>
        /// Saves the settings first, while the profiles and the model are still reachable, then
        /// shuts down the base and releases the control and the browser handler.
        /// </summary>
        public override void Shutdown()
        {
            MemDebug.ShouldCollect(this, typeof(DVDEditorModel).Name, "View");
            MemDebug.ShouldCollect(_userControl, typeof(DVDEditorModel).Name, "Control");

            _settings.WriteSettingBool(SettingsPath, "IsDualMode", IsDualMode);
            foreach (KeyValuePair<bool, MovieEditorNS.GridLayoutProfile> pair in _gridLayoutProfiles)
            {
                var profile = pair.Value;

                // Library and preview widths become fractions of their sum, rounded to two places;
                // for example 450 and 1050 become 0.3 and 0.7. They are star weights, so only the
                // ratio matters.
                double total = profile.libraryColWidth + profile.previewColWidth;
                profile.libraryColWidth = Math.Round(profile.libraryColWidth / total, 2);
                profile.previewColWidth = Math.Round(profile.previewColWidth / total, 2);

                // Tab columns are normalised the same way, for example 600 and 200 become 0.75 and
                // 0.25. A pair whose sum is 0 (both columns shrunk to nothing) is kept as it is.
                total = profile.mainTabColWidth + profile.secondTabColWidth;
                if (total > 0)
                {
                    profile.mainTabColWidth = Math.Round(profile.mainTabColWidth / total, 2);
                    profile.secondTabColWidth = Math.Round(profile.secondTabColWidth / total, 2);
                }
            }
            _settings.WriteObjectBin(SettingsPath, "LayoutGridProfiles", _gridLayoutProfiles);

            // The tab sources are cleared while the control still exists, so its tab controls let
            // go of the preview items before teardown.
            MainTabControlSource = SecondTabControlSource = null;

            base.Shutdown();

            if (_userControl != null)
            {
                // Bindings are cleared and the DataContext is set to null, so the control no
                // longer holds this view after Shutdown.
                BindingOperations.ClearAllBindings(_userControl);
                _userControl.browserGrid.Children.Clear();
                _userControl.MainCanvas.Shutdown();
                _userControl.DataContext = null;
                _userControl.Shutdown();
                _userControl = null;
            }

            if (_libView != null)
            {
                _libView.ItemPlayStarting -= OnLibraryItemPlayStarting;
                _libView = null;
            }
        }

        /// <summary>
        /// Window play and window preview requests from the library are cancelled by setting Mode
        /// to None, and the model plays or pauses the selected source clip instead. Other modes
        /// pass through unchanged.
        /// </summary>
        private void OnLibraryItemPlayStarting(object sender, BrowserItemPlayEventArgs e)
        {
            if (e.Mode == BrowserItemPlayMode.WindowPlay || e.Mode == BrowserItemPlayMode.WindowPreview)
            {
                e.Mode = BrowserItemPlayMode.None;
                if (DVDEditorModel != null)
                {
                    DVDEditorModel.PlayPauseSelectedSourceClip();
                }
            }
        }

        private void OnTimelineTrackHeaderWidthChanged(object sender, TrackWidthChangedEventArgs e)
        {
            TimelineTrackHeaderWidth = e.NewWidth;
        }

        private void OnTimelineTrackWidthChanged(object sender, TrackWidthChangedEventArgs e)
        {
            TimelineTrackWidth = e.NewWidth;
        }

        #endregion

        /// <summary>
        /// Commands are built with a null second argument. The control and its DataContext are set
        /// up before ResetTabControls raises property changes. RefreshPreviewSelections returns at
        /// once if no DVDEditorModel is attached yet.
        /// </summary>
        public DVDEditorView()
        {
            _closeTopNestedPanelCommand = new ModelCommand(ExecuteCloseTopNestedPanel, null);
            _setTimelinePreviewModeCommand = new ModelCommand(ExecuteSetTimelinePreviewMode, null);
            _activateMainPreviewCommand = new ModelCommand(ExecuteActivateMainPreview, null);
            _activateSecondPreviewCommand = new ModelCommand(ExecuteActivateSecondPreview, null);
            _mainGridSizeChangedCommand = new ModelCommand(MainGridSizeChangedCommandExec, null);
            _previewPanelSizeChangedCommand = new ModelCommand(PreviewPanelSizeChangedCommandExec, null);
            _thumbDragDeltaCommand = new ModelCommand(ThumbDragDeltaCommandExec, null);

            _userControl = new DVDEditorControl { DataContext = this };

            _settings = PublicInterface.Get<ISettings>();

            _tabsList = new List<MovieEditorNS.TabItemDataView>
            {
                    new MovieEditorNS.TabItemDataView(PlayerBarViewModes.Source, true),
                    new MovieEditorNS.TabItemDataView(PlayerBarViewModes.Timeline, false),
                    new MovieEditorNS.TabItemDataView(PlayerBarViewModes.Menu, false),
            };
            _gridLayoutProfiles = new Dictionary<bool, MovieEditorNS.GridLayoutProfile>
            {
                {true, new MovieEditorNS.GridLayoutProfile {libraryColWidth = 0.3, previewColWidth = 0.7, minPreviewColWidth = 400, minSecondTabColWidth = 194}},
                {false, new MovieEditorNS.GridLayoutProfile{minSecondTabColWidth = 0, secondTabColWidth = 0}}
            };

            // The view starts in the single-mode layout; Initialize later switches to the profile
            // for the saved mode.
            _currLayoutProfile = _gridLayoutProfiles[false];

            ResetTabControls( false );
        }

        #region ViewPrivateProterties
        /// <summary>
        /// The trim editor takes the timeline preview's place only while IsTrimModeExtended is
        /// true, so models are handed to whichever of the two is currently shown.
        /// </summary>
        private IView ActiveTimelinePreviewView
        {
            get { return IsTrimModeExtended ? TrimEditorView : TimelinePreviewView; }
        }
        #endregion

        #region ViewPropertyHandling
        /// <summary>
        /// Translates model changes into view updates. Dual mode switches the profile and rebuilds
        /// the tabs, viewer mode changes the tab selection, and trim mode changes only derived
        /// properties.
        /// </summary>
        public override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsDualMode":
                    // The active preview view is handed the model's ActiveTimelinePreviewModel for
                    // the new mode. IsTrimModeExtended is computed live, so it already reflects
                    // the new mode here.
                    if (ActiveTimelinePreviewView != null)
                    {
                        ActiveTimelinePreviewView.Model = DVDEditorModel.ActiveTimelinePreviewModel;
                    }
                    _currLayoutProfile = _gridLayoutProfiles[IsDualMode];
                    // ResetTabControls also refreshes the selections and raises every width
                    // notification, so the grid picks up the new profile.
                    ResetTabControls(IsDualMode);
                    OnPropertyChanged("IsTrimModeExtended");
                    OnPropertyChanged("IsMainPreviewActive");
                    break;
                    
                case "ActiveTimelinePreviewModel":
                    if (ActiveTimelinePreviewView != null)
                    {
                        ActiveTimelinePreviewView.Model = DVDEditorModel.ActiveTimelinePreviewModel;
                    }
                    break;
                
                case "IsTrimMode":
                    OnPropertyChanged("IsTrimModeExtended");
                    break;
                case "ViewerMode":
                    RefreshPreviewSelections();
                    OnPropertyChanged("IsMainPreviewActive");
                    break;
            }
        }

        /// <summary>
        /// Read on first access through the feature handler and then cached in
        /// _isTabSourceTimelineEnabled.
        /// </summary>
        public bool IsTabSourceTimelineEnabled
        {
            get
            {
                if (!_isTabSourceTimelineEnabled.HasValue)
                {
                    var iPixieHandler = PublicInterface.Get<IPixieHandler>();
                    _isTabSourceTimelineEnabled = iPixieHandler.IsFeatureEnabled(PixieFeatureenum.SourceAndTimelineTabs);
                }
                return _isTabSourceTimelineEnabled.Value;
            }
        }

        /// <summary>
        /// Has no storage of its own and reads and writes DVDEditorModel.IsDualMode directly.
        /// </summary>
        public bool IsDualMode
        {
            get { return DVDEditorModel.IsDualMode; }
            set { DVDEditorModel.IsDualMode = value; }
        }

        public bool IsTrimModeExtended
        {
            // True only when dual mode, trim mode and the Trim feature are all on.
            get { return DVDEditorModel.IsDualMode && DVDEditorModel.IsTrimMode && DVDEditorModel.IsFeatureEnabled[PixieFeatureenum.Trim.ToString()]; }
        }

        /// <summary>
        /// With the constructor's tabs, dual mode gives a main list of Source and a second list of
        /// Timeline and Menu, while single mode gives a main list of all three and no second list.
        /// Selections and widths are then refreshed for the new split.
        /// </summary>
        private void ResetTabControls(bool isDualMode)
        {
            if (isDualMode)
            {
                MainTabControlSource = _tabsList.Where(p => p.IsInMainTab).ToList();
                SecondTabControlSource = _tabsList.Where(p => !p.IsInMainTab).ToList();
            }
            else
            {
                // The second tab control lets go of its previews first, so the main one can show
                // them.
                SecondTabControlSource = null;
                MainTabControlSource = _tabsList.ToList();
            }

            RefreshPreviewSelections();
            RefreshGridLayouts();
        }

        private void RefreshGridLayouts()
        {
            OnPropertyChanged("LibraryColWidth");
            OnPropertyChanged("MinLibraryColWidth");
            OnPropertyChanged("PreviewColWidth");
            OnPropertyChanged("MinPreviewColWidth");
            OnPropertyChanged("MainTabColWidth");
            OnPropertyChanged("SecondTabColWidth");
            OnPropertyChanged("MinSecondTabColWidth");
        }

        /// <summary>
        /// Pushes the model's ViewerMode into the tab selections and reports the selected tab types
        /// back through SetActiveViewers. _keepViewerMode stays set during the pass so the
        /// selection setters leave ViewerMode alone.
        /// </summary>
        private void RefreshPreviewSelections()
        {
            if (DVDEditorModel == null) return;

            _keepViewerMode = true;
            var selectModes = new List<PlayerBarViewModes>();

            // The main control selects the tab matching ViewerMode. Without a match, it keeps the
            // current selection if that is still listed, or else falls back to the first tab.
            // Example: in dual mode with ViewerMode Timeline, the main list holds only Source, so
            // Source stays selected.
            var modeItem = MainTabControlSource.FirstOrDefault(x => x.TabType == DVDEditorModel.ViewerMode);
            if (modeItem == null && !MainTabControlSource.Contains(_mainTabSelectedView) && MainTabControlSource.Count > 0)
            {
                modeItem = MainTabControlSource[0];
            }
            if (modeItem != null)
            {
                MainTabSelectedView = modeItem;
            }
            // Whenever MainTabControlSource is non-empty, the steps above leave
            // MainTabSelectedView set.
            selectModes.Add(MainTabSelectedView.TabType);
            
            
            if (DVDEditorModel.IsDualMode)
            {
                // The same rule applies to the second control. Continuing the example, Timeline
                // matches here, so SetActiveViewers receives Source and Timeline. In single mode
                // with ViewerMode Menu it would receive only Menu.
                modeItem = SecondTabControlSource.FirstOrDefault(x => x.TabType == DVDEditorModel.ViewerMode);
                if (modeItem == null && !SecondTabControlSource.Contains(_secondTabSelectedView) && SecondTabControlSource.Count > 0)
                {
                    modeItem = SecondTabControlSource[0];
                }
                if (modeItem != null)
                {
                    SecondTabSelectedView = modeItem;
                }
                selectModes.Add(SecondTabSelectedView.TabType);
            }

            DVDEditorModel.SetActiveViewers(selectModes);
            _keepViewerMode = false;
        }

        /// <summary>
        /// Notifies only on a real change, so repeated width events with the same value raise
        /// nothing.
        /// </summary>
        public double TimelineTrackHeaderWidth
        {
            get { return _timelineTrackHeaderWidth; }
            set
            {
                if (_timelineTrackHeaderWidth != value)
                {
                    _timelineTrackHeaderWidth = value;
                    OnPropertyChanged("TimelineTrackHeaderWidth");
                }
            }
        }

        public double TimelineTrackWidth
        {
            get { return _timelineTrackWidth; }
            set
            {
                if (_timelineTrackWidth != value)
                {
                    _timelineTrackWidth = value;
                    OnPropertyChanged("TimelineTrackWidth");
                }
            }
        } 
        #endregion

        #region ViewPropertyHandlingForGridTransitioning
        /// <summary>
        /// Exposes the profile's value as a star weight. Because only the ratio counts, fractions
        /// saved by Shutdown and pixel numbers written by ThumbDragDeltaCommandExec both give valid
        /// layouts.
        /// </summary>
        public GridLength LibraryColWidth
        {
            get
            {
                return new GridLength(_currLayoutProfile.libraryColWidth, GridUnitType.Star);
            }
            set
            {
                if (_currLayoutProfile.libraryColWidth == value.Value) return;
                
                // Writes into the current profile, so the value is kept only for the present mode
                // and is saved by Shutdown.
                _currLayoutProfile.libraryColWidth = value.Value;
                OnPropertyChanged("LibraryColWidth");
            }
        }

        /// <summary>
        /// Read-only; it changes only when the profile changes, and RefreshGridLayouts raises its
        /// notification at that point.
        /// </summary>
        public double MinLibraryColWidth
        {
            get { return _currLayoutProfile.minLibraryColWidth; }
        }

        public GridLength PreviewColWidth
        {
            get
            {
                return new GridLength(_currLayoutProfile.previewColWidth, GridUnitType.Star);
            }
            set
            {
                if (_currLayoutProfile.previewColWidth == value.Value) return;

                _currLayoutProfile.previewColWidth = value.Value;
                OnPropertyChanged("PreviewColWidth");
            }
        }

        public double MinPreviewColWidth
        {
            get { return _currLayoutProfile.minPreviewColWidth; }
        }

        /// <summary>
        /// The setter is private; only ResetTabControls and Shutdown replace the list.
        /// </summary>
        public List<MovieEditorNS.TabItemDataView> MainTabControlSource
        {
            get { return _mainTabControlSource; }
            private set
            {
                _mainTabControlSource = value;
                OnPropertyChanged("MainTabControlSource");
            }
        }

        public List<MovieEditorNS.TabItemDataView> SecondTabControlSource
        {
            get { return _secondTabControlSource; }
            private set
            {
                _secondTabControlSource = value;
                OnPropertyChanged("SecondTabControlSource");
            }
        }

        /// <summary>
        /// Star weight of the main tab column. PreviewPanelSizeChangedCommandExec writes it in
        /// pixels, and Shutdown stores it as a fraction.
        /// </summary>
        public GridLength MainTabColWidth {
            get
            {
                return new GridLength(_currLayoutProfile.mainTabColWidth, GridUnitType.Star);
            }
            set
            {
                if (_currLayoutProfile.mainTabColWidth == value.Value) return;

                _currLayoutProfile.mainTabColWidth = value.Value;
                OnPropertyChanged("MainTabColWidth");
            }
        }

        public double MinSecondTabColWidth
        {
            get { return _currLayoutProfile.minSecondTabColWidth; }
        }

        public GridLength SecondTabColWidth
        {
            get
            {
                return new GridLength(_currLayoutProfile.secondTabColWidth, GridUnitType.Star);
            }
            set
            {
                if (_currLayoutProfile.secondTabColWidth == value.Value) return;

                _currLayoutProfile.secondTabColWidth = value.Value;
                OnPropertyChanged("SecondTabColWidth");
            }
        }

        public MovieEditorNS.TabItemDataView MainTabSelectedView 
        {
            get
            {
                return _mainTabSelectedView;
            }
            set
            {
                // A user's tab choice becomes the model's ViewerMode unless
                // RefreshPreviewSelections is running or the selection was cleared.
                if (_mainTabSelectedView != value)
                {
                    _mainTabSelectedView = value;
                    OnPropertyChanged("MainTabSelectedView");
                    if (!_keepViewerMode && _mainTabSelectedView != null && DVDEditorModel != null)
                    {
                        DVDEditorModel.ViewerMode = _mainTabSelectedView.TabType;
                    }
                }
            }
        }

        public MovieEditorNS.TabItemDataView SecondTabSelectedView
        {
            get
            {
                return _secondTabSelectedView;
            }
            set
            {
                if (_secondTabSelectedView != value)
                {
                    _secondTabSelectedView = value;
                    OnPropertyChanged("SecondTabSelectedView");
                    if (!_keepViewerMode && _secondTabSelectedView != null  && DVDEditorModel != null)
                    {
                        DVDEditorModel.ViewerMode = _secondTabSelectedView.TabType;
                    }
                }
            }
        }

        #endregion

        #region Commands
            #region CommandPrivateProperties
        /// <summary>
        /// True in single mode or when ViewerMode has no matching tab; otherwise it tells whether
        /// that tab belongs to the main control. Example: in dual mode with ViewerMode Timeline it
        /// is false.
        /// </summary>
        public bool IsMainPreviewActive
        {
            get {
                if (!DVDEditorModel.IsDualMode)
                {
                    return true;
                }

                var modeItem = _tabsList.FirstOrDefault(p => p.TabType == DVDEditorModel.ViewerMode);
                if (modeItem == null)
                {
                    return true;
                }

                return modeItem.IsInMainTab;
            }
        }

            #endregion
        public ICommand SetTimelinePreviewModeCommand
        {
            get { return _setTimelinePreviewModeCommand; }
        }

        private void ExecuteSetTimelinePreviewMode(object parameter)
        {
            // Switches the model's viewer to the timeline whatever the current mode or tab layout.
            DVDEditorModel.ViewerMode = PlayerBarViewModes.Timeline;
        }

        public ICommand ActivateMainPreviewCommand
        {
            get { return _activateMainPreviewCommand; }
        }

        /// <summary>
        /// In dual mode, a click in the main preview area makes its selected tab the active viewer
        /// unless CanDoTabActivation rejects the click's source.
        /// </summary>
        private void ExecuteActivateMainPreview(object param)
        {
            if (!IsDualMode)
            {
                return;
            }
            if (!CanDoTabActivation(param))
            {
                return;
            }
            DVDEditorModel.ViewerMode = MainTabSelectedView.TabType;
        }

        public ICommand ActivateSecondPreviewCommand
        {
            get { return _activateSecondPreviewCommand; }
        }

        /// <summary>
        /// Same as ExecuteActivateMainPreview for the second preview area and its selected tab.
        /// </summary>
        private void ExecuteActivateSecondPreview(object param)
        {
            if (!IsDualMode)
            {
                return;
            }
            if (!CanDoTabActivation(param))
            {
                return;
            }
            DVDEditorModel.ViewerMode = SecondTabSelectedView.TabType;
        }

        /// <summary>
        /// The parameter must wrap RoutedEventArgs. The method walks up the visual tree from the
        /// event's OriginalSource and returns false if any ancestor is marked ignored for tab
        /// activation by MoveEditorHelper.
        /// </summary>
        private bool CanDoTabActivation(object parameter)
        {
            var commandParameter = EventCommandParameter<object, RoutedEventArgs>.Cast(parameter);
            var origin = commandParameter.EventArgs.OriginalSource as UIElement;
            DependencyObject elementFound = VisualTree.FindParentElementByCriteria(origin,
                                                                                   p =>
                                                                                   MoveEditorHelper.
                                                                                       GetIsElementIgnoredDueTabActivation
                                                                                       (p as UIElement));
            return elementFound == null;
        }

        public ICommand CloseTopNestedPanelCommand
        {
            get { return _closeTopNestedPanelCommand; }
        }

        private void ExecuteCloseTopNestedPanel(object parameter)
        {
            // Closes the topmost nested item on the control's MainCanvas.
            _userControl.MainCanvas.CloseTopNestedItem();
        }

        public ICommand MainGridSizeChangedCommand
        {
            get { return _mainGridSizeChangedCommand; }
        }

        /// <summary>
        /// Width and height changes are handled separately, so one resize can adjust both the
        /// columns and the rows.
        /// </summary>
        private void MainGridSizeChangedCommandExec(object parameter)
        {
            var commandParameter = EventCommandParameter<object, SizeChangedEventArgs>.Cast(parameter);
            var mainGrid = commandParameter.EventArgs.OriginalSource as Grid;
            if (commandParameter.EventArgs.WidthChanged)
            {
                AdjustWidthChanges(mainGrid);
            }
            if (commandParameter.EventArgs.HeightChanged)
            {
                AdjustHeightChanges(mainGrid);
            }
        }

        /// <summary>
        /// When one column sits at its minimum while the other is above its own, the star weights
        /// are reset to hold it there. Example: control width 1200 and right minimum 300 give
        /// weights of 900 and 300, a 3 to 1 split. These writes go to the column definitions, not
        /// to the profile.
        /// </summary>
        private void AdjustWidthChanges(Grid mainGrid)
        {
            if (mainGrid.ColumnDefinitions.Count() < 2)
            {
                return;
            }
            var leftCol = mainGrid.ColumnDefinitions[0];
            var rightCol = mainGrid.ColumnDefinitions[1];

            if (rightCol.ActualWidth <= rightCol.MinWidth && leftCol.ActualWidth > leftCol.MinWidth)
            {
                double minSize = rightCol.MinWidth;
                leftCol.Width = new GridLength(_userControl.ActualWidth - minSize, GridUnitType.Star);
                rightCol.Width = new GridLength(minSize, GridUnitType.Star);
            }
            else if (leftCol.ActualWidth <= leftCol.MinWidth && rightCol.ActualWidth > rightCol.MinWidth)
            {
                double minSize = leftCol.MinWidth;
                leftCol.Width = new GridLength(minSize, GridUnitType.Star);
                rightCol.Width = new GridLength(_userControl.ActualWidth - minSize, GridUnitType.Star);
            }
        }

        /// <summary>
        /// Same rule for rows, using the grid's own height. Example: grid height 800 with the top
        /// row held at its minimum of 200 gives weights of 200 and 600.
        /// </summary>
        private void AdjustHeightChanges(Grid mainGrid)
        {
            if (mainGrid.RowDefinitions.Count() < 2)
            {
                return;
            }
            var topRow = mainGrid.RowDefinitions[0];
            var botRow = mainGrid.RowDefinitions[1];

            if (botRow.ActualHeight <= botRow.MinHeight && topRow.ActualHeight > topRow.MinHeight)
            {
                double minSize = botRow.MinHeight;
                topRow.Height = new GridLength(mainGrid.ActualHeight - minSize, GridUnitType.Star);
                botRow.Height = new GridLength(minSize, GridUnitType.Star);
            }
            else if (topRow.ActualHeight <= topRow.MinHeight && botRow.ActualHeight > botRow.MinHeight)
            {
                double minSize = topRow.MinHeight;
                topRow.Height = new GridLength(minSize, GridUnitType.Star);
                botRow.Height = new GridLength(mainGrid.ActualHeight - minSize, GridUnitType.Star);
            }
        }


        public ICommand PreviewPanelSizeChangedCommand
        {
            get { return _previewPanelSizeChangedCommand; }
        }

        /// <summary>
        /// Runs only when the grid did not grow, and finds its columns by Tag. Both widths are
        /// raised to at least minSecondTabColWidth, and then the column that is not at the minimum
        /// takes the rest of the width.
        /// </summary>
        private void PreviewPanelSizeChangedCommandExec(object parameter)
        {
            const string mainColName = "Main";
            const string secondColName = "Second";

            var commandParameter = EventCommandParameter<object, SizeChangedEventArgs>.Cast(parameter);
            var grid = commandParameter.EventArgs.OriginalSource as Grid;
            if (grid == null || commandParameter.EventArgs.PreviousSize.Width < commandParameter.EventArgs.NewSize.Width) return;
            var mainColDef = grid.ColumnDefinitions.FirstOrDefault(p => p.Tag.Equals(mainColName));
            var secondColDef = grid.ColumnDefinitions.FirstOrDefault(p => p.Tag.Equals(secondColName));

            _currLayoutProfile.mainTabColWidth = Math.Max( _currLayoutProfile.minSecondTabColWidth, mainColDef.ActualWidth);
            _currLayoutProfile.secondTabColWidth = Math.Max(_currLayoutProfile.minSecondTabColWidth, secondColDef.ActualWidth);

            // Example: grid 600, minimum 194, main 450 and second 150. The second column is raised
            // to 194, so the branch below sets main to 600 minus 194, which is 406.
            if (_currLayoutProfile.mainTabColWidth == _currLayoutProfile.minSecondTabColWidth)
            {
                _currLayoutProfile.secondTabColWidth = grid.ActualWidth - _currLayoutProfile.mainTabColWidth;
            }
            else if (_currLayoutProfile.secondTabColWidth == _currLayoutProfile.minSecondTabColWidth)
            {
                _currLayoutProfile.mainTabColWidth = grid.ActualWidth - _currLayoutProfile.secondTabColWidth;
            }
            else if (grid.ActualWidth < _currLayoutProfile.mainTabColWidth + _currLayoutProfile.secondTabColWidth)
            {
                _currLayoutProfile.secondTabColWidth = grid.ActualWidth - _currLayoutProfile.mainTabColWidth;
            }

            OnPropertyChanged("MainTabColWidth");
            OnPropertyChanged("SecondTabColWidth");
        }

        public ICommand ThumbDragDeltaCommand
        {
            get { return _thumbDragDeltaCommand; }
        }

        /// <summary>
        /// The CustomParameter must be the main grid with at least two columns and two rows. Each
        /// axis is applied only if both sides stay above their minimums after the move.
        /// </summary>
        private void ThumbDragDeltaCommandExec(object parameter)
        {
            var commandParameter =
                EventCommandParameter<object, System.Windows.Controls.Primitives.DragDeltaEventArgs>.Cast(parameter);
            var mainGrid = commandParameter.CustomParameter as Grid;
            var leftColDef = mainGrid.ColumnDefinitions[0];
            var rightColDef = mainGrid.ColumnDefinitions[1];
            var topRowDef = mainGrid.RowDefinitions[0];
            var bottomRowDef = mainGrid.RowDefinitions[1];

            double changeInWidth = commandParameter.EventArgs.HorizontalChange;
            double changeInHeight = commandParameter.EventArgs.VerticalChange;

            if (rightColDef.ActualWidth - changeInWidth > rightColDef.MinWidth
                          && leftColDef.ActualWidth + changeInWidth > leftColDef.MinWidth)
            {
                // Example: left column 400, drag of +50 and control width 1200 store 450 and 750
                // in the profile, which is the star ratio the bindings then show.
                var newLeftWidth = leftColDef.ActualWidth + changeInWidth;
                _currLayoutProfile.libraryColWidth = newLeftWidth;
                _currLayoutProfile.previewColWidth = _userControl.ActualWidth - newLeftWidth;
                OnPropertyChanged("LibraryColWidth");
                OnPropertyChanged("PreviewColWidth");
            }

            if (bottomRowDef.ActualHeight - changeInHeight > bottomRowDef.MinHeight
                && topRowDef.ActualHeight + changeInHeight > topRowDef.MinHeight)
            {
                // Row heights are written straight to the row definitions and not into the
                // profile, so they are not part of the layout saved by Shutdown.
                var newTopHeight = (topRowDef.ActualHeight + changeInHeight);
                topRowDef.Height = new GridLength(newTopHeight, GridUnitType.Star);
                bottomRowDef.Height = new GridLength(mainGrid.ActualHeight - newTopHeight, GridUnitType.Star);
            }
        } 

        #endregion
    }
}
