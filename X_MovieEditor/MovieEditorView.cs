/*
 * Builds the movie editor screen and hosts it in one control whose DataContext is this view. It
 * asks the view manager for a view for each nested model and exposes those views as bindable
 * properties. Initialize adds the toolbar buttons and the library, then reads the dual-mode flag
 * and the per-mode column layouts from settings. Shutdown turns those layouts into fractions and
 * saves them, then takes the control apart. Two tab controls show the Source and Timeline
 * previews, and tab selection is kept in step with the model's ViewerMode. Size-change and drag
 * commands keep the column and row sizes within their minimums.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents;
using Braveren.NGStudio.Core;
using Braveren.NGStudio.ElromexTools;
using MovieEditorNS;
using ICommand = System.Windows.Input.ICommand;


using Braveren.NGStudio.EditorComponents.MovieEditorComponents;

using Braveren.TaltaNia;
namespace MovieEditorNS
{
    /// <summary>
    /// Editor view whose public properties and commands are bound by MovieEditorControl.
    /// CreateChildViews and Initialize fill in the nested views it exposes, and the column sizes
    /// live in the current GridLayoutProfile.
    /// </summary>
    public class MovieEditorView : EditorView,IPreviewEditorExtender
    {
        #region Fields
        /// <summary>
        /// Settings section used in Initialize to read, and in Shutdown to write, the dual-mode
        /// flag and the layout profiles.
        /// </summary>
        private const string SettingsPath = "MovieEditorPreview";
        private ISettings _settings;
        private readonly ModelCommand _activateMainPreviewCommand;
        private readonly ModelCommand _activateSecondPreviewCommand;
		private MovieEditorControl _userControl;
        private IRichLibraryView _libView;
	    private IView _sourcePreviewView;
	    private IView _timelinePreviewView;
	    private IView _trimEditorView;
	    private IView _timelineToolbarView;
	    private IView _timelineView;
	    private IView _navigatorView;
        private IView _storylineView;
        private IStorylineConnectorView _storylineConnectorView;
        private IView _surroundPanelView;
        private IView _voiceOverView;
        private bool _isVoiceOverOpen;
        /// <summary>
        /// Profile that the width properties read and write. It is the same object as one of the
        /// two entries in _gridLayoutProfiles, so edits made through it land in the dictionary that
        /// Shutdown saves.
        /// </summary>
        private GridLayoutProfile _currLayoutProfile;
        /// <summary>
        /// Layout for each mode: the key true holds the dual-mode layout and false holds the
        /// single-mode layout. Initialize replaces the dictionary with the copy read from settings.
        /// </summary>
        private Dictionary<bool, GridLayoutProfile> _gridLayoutProfiles;
        /// <summary>
        /// The preview tabs. In dual mode, IsInMainTab of each entry decides which of the two tab
        /// controls shows it.
        /// </summary>
        protected List<TabItemDataView> _tabsList;
        /// <summary>
        /// Cache for IsTabSourceTimelineEnabled. It stays null until the first read.
        /// </summary>
        private bool? _isTabSourceTimelineEnabled;

        /// <summary>
        /// Set while RefreshPreviewSelections moves the tab selections to match the model. While it
        /// is set, the selection setters do not write ViewerMode back to the model.
        /// </summary>
        private bool _keepViewerMode = false;

        #endregion

        #region Constructor

        /// <summary>
        /// Items of the first tab control. In single mode this list holds all of the tabs.
        /// </summary>
        private List<TabItemDataView> _mainTabControlSource = new List<TabItemDataView>();

        /// <summary>
        /// Items of the second tab control. It is filled only in dual mode; ResetTabControls sets
        /// it to null in single mode.
        /// </summary>
        private List<TabItemDataView> _secondTabControlSource = new List<TabItemDataView>();

        private TabItemDataView _mainTabSelectedView;

        private TabItemDataView _secondTabSelectedView;

        /// <summary>
        /// Creates the commands, the control bound to this view, the two preview tabs and the
        /// default layouts. It starts with the single-mode layout because the stored dual-mode flag
        /// is read only later, in Initialize.
        /// </summary>
        public MovieEditorView()
        {
            _closeTopNestedPanelCommand= new ModelCommand(ExecuteCloseTopNestedPanel);
            _setTimelinePreviewModeCommand = new ModelCommand(ExecuteSetTimelinePreviewMode);
            _activateMainPreviewCommand = new ModelCommand(ExecuteActivateMainPreview);
            _activateSecondPreviewCommand = new ModelCommand(ExecuteActivateSecondPreview);
            _mainGridSizeChangedCommand = new ModelCommand(MainGridSizeChangedCommandExec);
            _previewPanelSizeChangedCommand = new ModelCommand(PreviewPanelSizeChangedCommandExec);
            _thumbDragDeltaCommand = new ModelCommand(ThumbDragDeltaCommandExec);
            _userControl = new MovieEditorControl();
            _userControl.DataContext = this;

            // Settings service that Initialize and Shutdown use for the preview layout section.
            _settings = PublicInterface.Get<ISettings>();

            // Source starts in the main tab control and Timeline in the second one. In single mode
            // both appear in the main control.
            _tabsList = new List<TabItemDataView>() { new TabItemDataView(PlayerBarViewModes.Source, true), 
                                                      new TabItemDataView(PlayerBarViewModes.Timeline, false)
            };

            // Default layouts. Column widths are used as star weights, so 0.3 and 0.7 give the
            // library 30% and the preview 70% of the width. The single-mode entry sets the second
            // tab column and its minimum to 0, so that column takes no space.
            _gridLayoutProfiles = new Dictionary<bool, GridLayoutProfile>()
                {
                    {true, new GridLayoutProfile()
                        {
                            libraryColWidth=0.3d,
                            previewColWidth=0.7d, 
                            minPreviewColWidth=400,
                            minSecondTabColWidth=194}},
                    {false, new GridLayoutProfile()
                        {
                            minSecondTabColWidth=0,
                            secondTabColWidth=0}}
                };

            _currLayoutProfile = _gridLayoutProfiles[false];
            // No model is set yet, so RefreshPreviewSelections returns early. Only the tab sources
            // and the layout notifications take effect here.
            ResetTabControls(false);
        }

        #endregion

        #region Overridden Properties
        /// <summary>
        /// Used to register an MvView for model commands.
        /// </summary>
        public override string ViewName
        {
            get { return "MovieEditor"; }
        }

        /// <summary>
        /// Model that this view represents.
        /// </summary>
        public override IModel Model
        {
            get { return base.Model; }
            set
            {
                base.Model = value;

                // The model gets the control's dispatcher only when the assigned model is a
                // MovieEditorModel and the control still exists. Any other model is stored without
                // this step.
                if ((MovieEditorModel != null) && (_userControl != null))
                {
                    MovieEditorModel.UIDispatcher = _userControl.Dispatcher;
                }
            }
        }

        /// <summary>
        /// MovieEditor ViewModel.
        /// </summary>
        protected MovieEditorModel MovieEditorModel
        {
            // Null when no model is set or when the model is not a MovieEditorModel.
            get { return Model as MovieEditorModel; }
        }

        /// <summary>
        /// This must return a FrameworkElement that is the root element
        /// of the UI control.
        /// </summary>
        public override FrameworkElement UIElement
        {
            get { return _userControl; }
        }
        #endregion

        #region Overridden Methods
        /// <summary>
        /// These view properties raise a change notification on set, so the control's bindings pick
        /// up the views that CreateChildViews or Initialize assign.
        /// </summary>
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

        public virtual IView TrimEditorView
        {
            get { return _trimEditorView; }
            set
            {
                _trimEditorView = value;
                OnPropertyChanged("TrimEditorView");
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
            set
            {
                _timelineView = value;
                OnPropertyChanged("TimelineView");
            }
        }

        public IView NavigatorView {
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

        /// <summary>
        /// Assigned only when both the storyline and timeline views can serve as connection pins;
        /// otherwise it stays null.
        /// </summary>
        public IStorylineConnectorView StorylineConnectorView
        {
            get { return _storylineConnectorView; }
            set
            {
                _storylineConnectorView = value;
                OnPropertyChanged("TimelineStorylineSyncView");
            }
        }

        /// <summary>
        /// The voice-over panel; the control shows it above the timeline while IsVoiceOverOpen.
        /// </summary>
        public IView VoiceOverView
        {
            get { return _voiceOverView; }
            set
            {
                _voiceOverView = value;
                OnPropertyChanged("VoiceOverView");
            }
        }

        public bool IsVoiceOverOpen
        {
            get { return _isVoiceOverOpen; }
            set
            {
                _isVoiceOverOpen = value;
                OnPropertyChanged("IsVoiceOverOpen");
            }
        }

        public IView SurroundPanelView
        {
            get { return _surroundPanelView; }
            set {
                _surroundPanelView = value;
                OnPropertyChanged("SurroundPanelView");
            }
        }

        /// <summary>
        /// This method gets called when the model should create its views.
        /// In here it is assumed the model it is currently associated with
        /// is already having its children models properly set.
        /// </summary>
        public override void CreateChildViews()
        {
            // The loop makes views with the default hint only for nested models outside the listed
            // types. The surround, preview, trim, timeline, navigator, storyline and connector
            // models get views further down, each with its own hint.
            IView newView;
            // Get views for all the nested models

            foreach (Model nestedModel in Model.NestedModels)
            {
                //shared with all modes
                if (nestedModel is ITimelineModel ||
                    nestedModel is ISurroundPanelModel ||
                    nestedModel is IStorylineModel ||
                    nestedModel is INavigatorModel ||
                    nestedModel is IPreviewMediaPlayerModel ||
                    nestedModel is IRichLibraryModel ||
                    nestedModel is IGenericPreviewModel ||
                    nestedModel is ITrimEditorModel ||
                    nestedModel is IStorylineConnectorModel)
                    continue;

                // In embedded mode the bottom bar's element is put into the control's
                // EditorBottomBar host. This is the only place that fills that host.
                if (nestedModel is IEditorBottomBarModel && MovieEditorModel.IsEmbaddedMode)
                {
                    //this is done only for embedded mode
                    newView = ModelViewManager.GetView(nestedModel);
                    AddNestedView(newView);

                    _userControl.EditorBottomBar.Child = newView.UIElement;
                }

                // A null view is not added. For a voice-over model the result, null or not,
                // becomes VoiceOverView so the control can show it.
                newView = ModelViewManager.GetView(nestedModel, MvViewHint);
                if (newView != null)
                    AddNestedView(newView);
                if (nestedModel is IVoiceOverModel)
                    VoiceOverView = newView;
            }

            using (new GBMess(RD.User, RD.MovieeditorPerformance, "MovieEditorView.Initialize.Player"))
            {
                // Player views are created only when MEDebug.PlayerOn is set. Otherwise
                // SourcePreviewView, TimelinePreviewView and TrimEditorView stay null and
                // ActiveTimelinePreviewView returns null; OnModelPropertyChanged checks for that
                // null.
                if (MEDebug.PlayerOn)
                {
                    //surround panel
                    var surroundpanelView = ModelViewManager.GetView(MovieEditorModel.SurroundPanelModel, this.MvViewHint);
                    SurroundPanelView = surroundpanelView;
                    AddNestedView(surroundpanelView);

                    //source preview
                    ISourcePreviewView sourcePreview = ModelViewManager.GetView(MovieEditorModel.SourcePreviewModel, new MvViewHint(MvExpertLevel.Normal, "SourcePreview")) as ISourcePreviewView;
                    // The source preview gets the model's insert command and data callback before
                    // it is exposed. A view that is not an ISourcePreviewView is dropped.
                    if (sourcePreview != null)
                    {
                        sourcePreview.InsertToTimelineCommand = MovieEditorModel.InsertToTimelineCommand;
                        sourcePreview.GetSourcePreviewData = MovieEditorModel.GetSourcePlayerData;
                        AddNestedView(sourcePreview);
                        SourcePreviewView = sourcePreview;
                    }

                    //timeline preview
                    IGenericPreviewView timelinePreview = ModelViewManager.GetView(MovieEditorModel.TimelinePreviewModel, new MvViewHint(MvExpertLevel.Normal, "TimelinePreview")) as IGenericPreviewView;
                    if (timelinePreview != null)
                    {
                        AddNestedView(timelinePreview);
                        // The timeline preview shows its dual-mode button.
                        timelinePreview.IsDualModeButtonVisible = true;
                        TimelinePreviewView = timelinePreview;
                    }

                    // The trim editor view is created only when the Trimming feature is on.
                    // IsTrimModeExtended checks the same flag, so with the feature off the preview
                    // slot uses the timeline preview instead.
                    if (MovieEditorModel.IsFeatureEnabled[PixieFeatureenum.Trimming.ToString()])
                    {
                        //trim editor
                        IView trimEditorView = ModelViewManager.GetView(MovieEditorModel.TrimEditorModel, new MvViewHint(MvExpertLevel.Normal, "TrimEditor"));
                        if (trimEditorView != null)
                        {
                            AddNestedView(trimEditorView);
                            TrimEditorView = trimEditorView;
                        }
                    }
                }
            }

            using (new GBMess(RD.User, RD.MovieeditorPerformance, "MovieEditorView.Initialize.Timeline"))
            {
                // Timeline views are built only when MEDebug.TimelineOn is set. The navigator also
                // needs MEDebug.NavigatorOn and the Navigator feature.
                if (MEDebug.TimelineOn)
                {
                    //timeline
                    TimelineView = ModelViewManager.GetView(MovieEditorModel.TimelineModel, new MvViewHint(MvExpertLevel.Expert, "TimelineView"));
                    AddNestedView(TimelineView);

                    //navigator
                    if (MEDebug.NavigatorOn && MovieEditorModel.IsFeatureEnabled[PixieFeatureenum.Navigator.ToString()])
                    {

                        // Three views come from the same navigator model with different hints. The
                        // scrubber and time-range views are nested inside the navigator view, and
                        // only the navigator view is added to this view.
                        NavigatorView = ModelViewManager.GetView(MovieEditorModel.NavigatorModel, new MvViewHint(MvExpertLevel.Expert, "NavigatorView NoSelection"));

                        var scrubberView = ModelViewManager.GetView(MovieEditorModel.NavigatorModel, new MvViewHint(MvExpertLevel.Expert, "ScrubberViewNoBubble"));
                        NavigatorView.AddNestedView(scrubberView);

                        var timeRangeView = ModelViewManager.GetView(MovieEditorModel.NavigatorModel, new MvViewHint(MvExpertLevel.Expert, "NavigatorTimeRangeView"));
                        NavigatorView.AddNestedView(timeRangeView);

                        AddNestedView(NavigatorView);
                    }
                }

                if (MEDebug.StorylineOn)
                {
                    StorylineView = ModelViewManager.GetView(MovieEditorModel.StorylineModel);
                    AddNestedView(StorylineView);
                }

                // The connector links the storyline range on top with the timeline range below. It
                // is created only if both views implement IViewRangeConnectionPin<MTime>; the
                // casts give null when either debug flag above is off and that view was never
                // made.
                if (MovieEditorModel.StorylineConnectorModel != null)
                {
                    IViewRangeConnectionPin<MTime> topStoryline = StorylineView as IViewRangeConnectionPin<MTime>;
                    IViewRangeConnectionPin<MTime> bottomTimeline = TimelineView as IViewRangeConnectionPin<MTime>;

                    if (bottomTimeline != null && topStoryline != null)
                    {
                        StorylineConnectorView =
                            ModelViewManager.GetView(MovieEditorModel.StorylineConnectorModel) as
                            IStorylineConnectorView;

                        if (StorylineConnectorView != null)
                        {
                            // The pins are set before the connector is added as a nested view.
                            StorylineConnectorView.SetConnectionPins(topStoryline, bottomTimeline);
                            AddNestedView(StorylineConnectorView as IView);
                        }
                    }
                }
            }
        }
        public override void OnModelNestedModelAdded(IModel m)
        {
            base.OnModelNestedModelAdded(m);
            
            // This model was added after the initial set of models already
            // defined in the Model.NestedModels property. So we need to
            // take care of creating a View for it and add it as a nested view.
            if (Model.NestedModels.Contains(m))
            {
                // Full-sized editor models get no view here. Other editor models have their
                // element placed in browserGrid, and RemoveNestedView takes it out again.
                IView view;
                //just EditorModels are added after initialization for launch new features - need to create the view properly
                if (m is IEditorModel && (m as IEditorModel).IsFullsized)
                    return;
                view = ModelViewManager.GetView(m, MvViewHint);
    
                if (view != null)
                {
                    AddNestedView(view);
                    if (m is IEditorModel)
                    {
                        _userControl.browserGrid.Children.Add(view.UIElement);
                    }
                    // This view was not part of the initial Initialize pass, so it is initialized
                    // here with the current MVCInfo.
                    view.Initialize(MVCInfo);
                }
            }
        }

        public override void RemoveNestedView(IView view)
        {
            base.RemoveNestedView(view);
            // The element is removed only if it is in browserGrid, so views never placed there
            // pass through. The null check covers the control after Shutdown has released it.
            if((_userControl!=null)&&(_userControl.browserGrid.Children.Contains(view.UIElement)))
            {
                _userControl.browserGrid.Children.Remove(view.UIElement);
            }
        }

        /// <summary>
        /// Initialize all nested views and the user control.
        /// </summary>
        public override void Initialize(MVCInfo info)
        {
            using (new GBMess(RD.User, RD.MovieeditorPerformance, "MovieEditorView.Initialize"))
            {
                // Base class (required).
                base.Initialize(info);

                using (new GBMess(RD.User, RD.MovieeditorPerformance, "MovieEditorView.Initialize.Toolbar"))
                {
                    // The toolbar view is made from this editor's own model with the ToolbarView
                    // hint. Two XAML button sets are then appended: first the timeline set from
                    // the components assembly, then the movie editor set from this assembly.
                    if (MEDebug.ToolBarOn)
                    {
                        // Create a TimelineToolbarView.
                        if ((ModelViewManager.GetView(Model, new MvViewHint(MvExpertLevel.Expert, "ToolbarView")) as TimelineToolBarView) is TimelineToolBarView timelineToolbarView)
                        {
                            AddNestedView(timelineToolbarView);
                            TimelineToolbarView = timelineToolbarView;
                            ResourceDictionary timelineInjectedbtnsDict = new ResourceDictionary();
                            // Loads a resource dictionary by pack URI. The key looked up next must
                            // match the collection's key in that file, or the indexer gives null
                            // and so does the cast.
                            timelineInjectedbtnsDict.Source = new Uri("pack://application:,,,/X_MovieEditorComponents;component/TimelineView/TimelineToolBarInjectedCommands.xaml", UriKind.Absolute);
                            var timelineToolbarItemsCollection = timelineInjectedbtnsDict["TimelineToolbarItemsCollection"] as IEnumerable;
                            timelineToolbarView.AddToolBarButtonsCollection(timelineToolbarItemsCollection);

                            ResourceDictionary movieEditorInjectedbtnsDict = new ResourceDictionary();
                            movieEditorInjectedbtnsDict.Source = new Uri("pack://application:,,,/X_MovieEditor;component/MovieEditorToolBarInjectedCommands.xaml", UriKind.Absolute);
                            var movieEditorToolbarItemsCollection = movieEditorInjectedbtnsDict["MovieEditorToolbarItemsCollection"] as IEnumerable;
                            timelineToolbarView.AddToolBarButtonsCollection(movieEditorToolbarItemsCollection);
                        }
                    }
                }

                using (new GBMess(RD.User, RD.MovieeditorPerformance, "MovieEditorView.Initialize.Browser"))
                {
                    // The library uses the compact hint and shows only the search box, filter
                    // panel and status text. OnLibraryItemPlayStarting redirects its play-start
                    // event, and Shutdown unsubscribes the handler.
                    if (MEDebug.BrowserOn)
                    {
                        // Library.
                        IView libView = ModelViewManager.GetView(MovieEditorModel.BrowserModel, new MvViewHint(default(MvExpertLevel), "compact"));
                        _libView = libView as IRichLibraryView;
                        _libView.VisibleParts = BrowserLayoutParts.SearchBox | BrowserLayoutParts.FilterPanel | BrowserLayoutParts.StatusText;
                        _libView.ItemPlayStarting += OnLibraryItemPlayStarting;
                        libView.Initialize(MVCInfo);

                        FrameworkElement element = libView.UIElement;
                        // The library shares browserGrid with the editor views added later in
                        // OnModelNestedModelAdded.
                        _userControl.browserGrid.Children.Add(element);

                    }
                }

                // Settings are read after the views exist, and the constructor's values are passed
                // as the fallback arguments. The profile that matches the stored dual-mode flag
                // becomes the current one.
                MovieEditorModel.IsDualMode = _settings.ReadSettingBool(SettingsPath, "IsDualMode", false);
                _gridLayoutProfiles = _settings.ReadObjectBin<Dictionary<bool, GridLayoutProfile>>(SettingsPath, "LayoutGridProfiles", _gridLayoutProfiles);
                _currLayoutProfile = _gridLayoutProfiles[MovieEditorModel.IsDualMode];
            }
        }

        /// <summary>
        /// This method gets called when the View needs to shutdown because the
        /// window it is representing was closed by the user.
        /// View has to shutdown all its nested views and Shutdown its
        /// user control.
        /// </summary>
        public override void Shutdown()
        {
            MemDebug.ShouldCollect(this, typeof(MovieEditorModel).Name, "View");
            MemDebug.ShouldCollect(_userControl, typeof(MovieEditorModel).Name, "Control");

            // Persists the dual-mode flag next to the layout profiles.
            _settings.WriteSettingBool(SettingsPath, "IsDualMode", MovieEditorModel.IsDualMode);
            double totalAmount;
            // Before saving, each pair of widths becomes fractions of its sum, rounded to two
            // places, because the size handlers may have stored pixel widths. Example: library 300
            // and preview 700 sum to 1000 and become 0.3 and 0.7. As star weights, the fractions
            // give the same split at any window width.
            foreach (var p in _gridLayoutProfiles)
            {
                totalAmount = p.Value.libraryColWidth + p.Value.previewColWidth;
                p.Value.libraryColWidth = Math.Round(p.Value.libraryColWidth / totalAmount, 2);
                p.Value.previewColWidth = Math.Round(p.Value.previewColWidth / totalAmount, 2);

                totalAmount = p.Value.mainTabColWidth + p.Value.secondTabColWidth;
                p.Value.mainTabColWidth = Math.Round(p.Value.mainTabColWidth / totalAmount, 2);
                p.Value.secondTabColWidth = Math.Round(p.Value.secondTabColWidth / totalAmount, 2);

            }
            _settings.WriteObjectBin(SettingsPath, "LayoutGridProfiles", this._gridLayoutProfiles);

            // Releases the tab lists that the control binds to, before the base shutdown runs.
            MainTabControlSource = SecondTabControlSource = null;
            base.Shutdown();

            if (_userControl != null)
            {
                // Teardown order: bindings first, then the grid children (the library and editor
                // views), then the canvas and the control, and last the DataContext and this
                // view's reference.
                BindingOperations.ClearAllBindings(_userControl);
            
                // Clean up for good measure.
                _userControl.browserGrid.Children.Clear();
                _userControl.MainCanvas.Shutdown();
                _userControl.Shutdown();
                _userControl.DataContext = null;
                _userControl = null;
            }

            // Unsubscribes so the library no longer calls back into this view.
            if (_libView != null)
            {
            _libView.ItemPlayStarting -= OnLibraryItemPlayStarting;
            _libView = null;
        }
        }

        #endregion

        #region Private Methods
        private void OnLibraryItemPlayStarting(object sender, BrowserItemPlayEventArgs e)
        {
            // Requests for in-place play or window preview are switched to window play, and the
            // model plays or pauses the selected source clip. Other modes are left as they are.
            if (e.Mode == BrowserItemPlayMode.InPlacePlay || e.Mode == BrowserItemPlayMode.WindowPreview)
            {
                e.Mode = BrowserItemPlayMode.WindowPlay;
                if (MovieEditorModel != null)
                {
                    MovieEditorModel.PlayPauseSelectedSourceClip();
                }
            }

        }

        /// <summary>
        /// React to the changdes in the movie editor viewmodel
        /// For now react only to 
        ///     IsDualMode 
        ///     ActiveTimelinePreviewModel 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void OnModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // On a dual-mode switch: the active preview view is pointed at the model's active
                // preview model, and the profile for the new mode becomes current. The tab
                // controls are then rebuilt, and two derived properties that depend on IsDualMode
                // are announced again.
                case "IsDualMode":
                    if (ActiveTimelinePreviewView != null)
                    {
                        ActiveTimelinePreviewView.Model = MovieEditorModel.ActiveTimelinePreviewModel; ;
                    }
                    _currLayoutProfile = _gridLayoutProfiles[MovieEditorModel.IsDualMode];
                    ResetTabControls(MovieEditorModel.IsDualMode);
                    OnPropertyChanged("IsTrimModeExtended");
                    OnPropertyChanged("IsMainPreviewActive");
                    break;

                case "ActiveTimelinePreviewModel":
                    // The preview view is re-pointed only when both the view and the model's new
                    // preview model are non-null.
                    if ((ActiveTimelinePreviewView != null) && (MovieEditorModel.ActiveTimelinePreviewModel != null))
                        ActiveTimelinePreviewView.Model = MovieEditorModel.ActiveTimelinePreviewModel;

                    break;
                case "IsTrimMode":
                    OnPropertyChanged("IsTrimModeExtended");
                    break;
                case "ViewerMode":
                    // A ViewerMode change from the model moves the tab selections to match,
                    // without writing back, then re-announces IsMainPreviewActive.
                    RefreshPreviewSelections();

                    OnPropertyChanged("IsMainPreviewActive");
                    break;
            }
        }

        /// <summary>
        /// In dual mode with trim mode and the Trimming feature on, the preview slot holds the trim
        /// editor; otherwise it holds the timeline preview. Example: dual on, trim on, feature off
        /// gives the timeline preview.
        /// </summary>
        private IView ActiveTimelinePreviewView
        {
            get {
                if (IsTrimModeExtended)
                {
                    return TrimEditorView;
                }
                else
                    return TimelinePreviewView;
            }
        }


        /// <summary>
        /// True only when dual mode, trim mode and the Trimming feature are all on.
        /// </summary>
        public bool IsTrimModeExtended
        {
            get { return MovieEditorModel.IsDualMode && MovieEditorModel.IsTrimMode && MovieEditorModel.IsFeatureEnabled[PixieFeatureenum.Trimming.ToString()]; }
        }
        #endregion

        #region Tabs controls methods and properties

        /// <summary>
        /// Dual mode splits _tabsList by IsInMainTab, which with the constructor's list puts Source
        /// in the main control and Timeline in the second. Single mode puts all tabs in the main
        /// control and leaves the second source null. The selections and layout bindings are
        /// refreshed afterwards.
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
                MainTabControlSource = null;
                SecondTabControlSource = null;
                MainTabControlSource = _tabsList.ToList();
            }

            RefreshPreviewSelections();
            RefreshGridLayouts();
        }
        
        /// <summary>
        /// Announces all seven layout properties, so bindings read them again from the profile that
        /// is now current.
        /// </summary>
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
        /// For each tab control shown, selects the tab whose type equals ViewerMode. If none
        /// matches, the current selection stays when it is still listed, otherwise the first tab is
        /// taken. The chosen types go to SetActiveViewers. Example: dual mode, ViewerMode Timeline,
        /// main [Source], second [Timeline]: main has no match and keeps or takes Source, second
        /// takes Timeline, result [Source, Timeline]. Single mode with ViewerMode Timeline gives
        /// [Timeline].
        /// </summary>
        private void RefreshPreviewSelections()
        {
            if (MovieEditorModel == null)
            {
                return;
            }

            // Set around the selection changes so the setters do not push ViewerMode back to the
            // model. It is cleared once the active viewers are reported.
            _keepViewerMode = true;
            IList<PlayerBarViewModes> selectedViewModes = new List<PlayerBarViewModes>();

            TabItemDataView matchedTab;
            //main tab refresh 
            matchedTab = MainTabControlSource.FirstOrDefault(x => x.TabType == MovieEditorModel.ViewerMode);
            if (matchedTab == null && !MainTabControlSource.Contains(_mainTabSelectedView) && MainTabControlSource.Count > 0)
            {
                matchedTab = MainTabControlSource.First();
            }

            if (matchedTab != null)
            {
                MainTabSelectedView = matchedTab;
            }
            selectedViewModes.Add(MainTabSelectedView.TabType);

            // The second tab control is consulted only in dual mode, the only mode in which its
            // source is filled.
            if (MovieEditorModel.IsDualMode)
            {
                matchedTab = SecondTabControlSource.FirstOrDefault(x => x.TabType == MovieEditorModel.ViewerMode);
                if (matchedTab == null && !SecondTabControlSource.Contains(_secondTabSelectedView) && SecondTabControlSource.Count > 0)
                {
                    matchedTab = SecondTabControlSource.First();
                }

                if (matchedTab != null)
                {
                    SecondTabSelectedView = matchedTab;
                }
                selectedViewModes.Add(SecondTabSelectedView.TabType);
            }

            MovieEditorModel.SetActiveViewers(selectedViewModes);

            _keepViewerMode = false;

        }

        /// <summary>
        /// Tab source: Timeline is enabled by admin
        /// </summary>
        public bool IsTabSourceTimelineEnabled
        {
            // Asked from the feature handler once, then served from the cache for later reads.
            get { 
                if(_isTabSourceTimelineEnabled==null)
                {
                    IPixieHandler pix = PublicInterface.Get<IPixieHandler>();
                    _isTabSourceTimelineEnabled = pix.IsFeatureEnabled(PixieFeatureenum.TabSourceTimelineMode);
                }
                return _isTabSourceTimelineEnabled.Value; 
            }
        }

        /// <summary>
        /// Profile values are wrapped as star lengths, so only their ratio counts: 300 and 700
        /// split the width like 0.3 and 0.7. The setters skip equal values and write only into the
        /// current profile, so each mode keeps its own sizes.
        /// </summary>
        public GridLength LibraryColWidth
        {
            get{ return new GridLength( _currLayoutProfile.libraryColWidth, GridUnitType.Star ); }
            set
            {
                if( _currLayoutProfile.libraryColWidth == value.Value) return;

                _currLayoutProfile.libraryColWidth = value.Value;

                OnPropertyChanged("LibraryColWidth");
            }
        }

        /// <summary>
        /// The minimum widths are read-only here and come from the current profile.
        /// </summary>
        public double MinLibraryColWidth
        {
            get { return _currLayoutProfile.minLibraryColWidth; }
        }

        public GridLength PreviewColWidth
        {
            get { return new GridLength(_currLayoutProfile.previewColWidth, GridUnitType.Star); }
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

        public GridLength MainTabColWidth
        {
            get { return new GridLength( _currLayoutProfile.mainTabColWidth, GridUnitType.Star); }
            set
            {
                if( _currLayoutProfile.mainTabColWidth == value.Value) return;

                _currLayoutProfile.mainTabColWidth = value.Value;

                OnPropertyChanged("MainTabColWidth");
            }
        }

        public GridLength SecondTabColWidth
        {
            get { 
                return new GridLength(_currLayoutProfile.secondTabColWidth, GridUnitType.Star); 
            }
            set
            {
                if( _currLayoutProfile.secondTabColWidth == value.Value) return;

                _currLayoutProfile.secondTabColWidth = value.Value;
                
                OnPropertyChanged("SecondTabColWidth");
            }
        }

        public double MinSecondTabColWidth
        {
            get { return _currLayoutProfile.minSecondTabColWidth; }
        }

        /// <summary>
        /// The setters are private: only ResetTabControls and Shutdown replace these lists, and
        /// each replacement notifies the bound tab control.
        /// </summary>
        public List<TabItemDataView> MainTabControlSource
        {
            get { return _mainTabControlSource; }
            private set
            {
                _mainTabControlSource = value;
                OnPropertyChanged("MainTabControlSource");
            }
        }

        public List<TabItemDataView> SecondTabControlSource
        {
            get { return _secondTabControlSource; }
            private set
            {
                _secondTabControlSource = value;
                OnPropertyChanged("SecondTabControlSource");
            }
        }

        /// <summary>
        /// A selection made through the binding sets the model's ViewerMode to the tab's type,
        /// except while RefreshPreviewSelections is running. Setting the same tab again does
        /// nothing.
        /// </summary>
        public TabItemDataView MainTabSelectedView
        {
            get { return _mainTabSelectedView; }
            set
            {
                if (_mainTabSelectedView != value)
                {
                    _mainTabSelectedView = value;
                    OnPropertyChanged("MainTabSelectedView");
                    if (!_keepViewerMode && _mainTabSelectedView != null && MovieEditorModel != null)
                    {
                        MovieEditorModel.ViewerMode = _mainTabSelectedView.TabType;
                    }
                }
            }
        }

        /// <summary>
        /// Same rule as MainTabSelectedView, for the second tab control.
        /// </summary>
        public TabItemDataView SecondTabSelectedView
        {
            get { return _secondTabSelectedView; }
            set
            {
                if (_secondTabSelectedView != value)
                {
                    _secondTabSelectedView = value;
                    OnPropertyChanged("SecondTabSelectedView");
                    if (!_keepViewerMode && _secondTabSelectedView != null && MovieEditorModel != null)
                    {
                        MovieEditorModel.ViewerMode = _secondTabSelectedView.TabType;
                    }
                }
            }
        }

        /// <summary>
        /// Single mode always reports the main preview as active. In dual mode the tab whose type
        /// equals ViewerMode decides, and a mode with no tab counts as main. Example: dual mode
        /// with ViewerMode Timeline finds the Timeline tab, which is not in the main control, so
        /// the result is false.
        /// </summary>
        public bool IsMainPreviewActive
        {
            get
            {
                if (!MovieEditorModel.IsDualMode)
                {
                    return true;
                }

                var tab = _tabsList.FirstOrDefault(p => p.TabType == this.MovieEditorModel.ViewerMode);
                if (tab == null)
                {
                    return true;
                }

                return tab.IsInMainTab;
            }
        }

        #endregion

        #region Commands

        private ModelCommand _closeTopNestedPanelCommand;

        public ICommand CloseTopNestedPanelCommand
        {
            get { return _closeTopNestedPanelCommand; }
        }

        /// <summary>
        /// Closes the top nested item on the control's main canvas.
        /// </summary>
        private void ExecuteCloseTopNestedPanel(object parameter)
        {
            _userControl.MainCanvas.CloseTopNestedItem();
        }

        private ModelCommand _setTimelinePreviewModeCommand;

        public ICommand SetTimelinePreviewModeCommand
        {
            get { return _setTimelinePreviewModeCommand; }
        }

        /// <summary>
        /// Switches the model's viewer to the timeline player.
        /// </summary>
        private void ExecuteSetTimelinePreviewMode(object parameter)
        {
            MovieEditorModel.ViewerMode = PlayerBarViewModes.Timeline;
        }

        public ICommand ActivateMainPreviewCommand
        {
            get { return _activateMainPreviewCommand; }
        }

        /// <summary>
        /// Activation makes the selected tab's type the ViewerMode. It does nothing in single mode,
        /// and nothing when the click came from inside an element marked to be ignored.
        /// </summary>
        private void ExecuteActivateMainPreview(object parameter)
        {
            if (!MovieEditorModel.IsDualMode)
            {
                return;
            }

            if (!CanDoTabActivation(parameter)) return;

            MovieEditorModel.ViewerMode = MainTabSelectedView.TabType;
        }

        public ICommand ActivateSecondPreviewCommand
        {
            get { return _activateSecondPreviewCommand; }
        }

        private void ExecuteActivateSecondPreview(object parameter)
        {
            if (!MovieEditorModel.IsDualMode)
            {
                return;
            }

            if (!CanDoTabActivation(parameter)) return;

            MovieEditorModel.ViewerMode = SecondTabSelectedView.TabType;
        }

        /// <summary>
        /// Walks up the visual tree from the event's original source. If an element marked with
        /// MoveEditorHelper's ignore flag is found, the click belongs to a nested control and
        /// activation is refused. The parameter must wrap RoutedEventArgs.
        /// </summary>
        private bool CanDoTabActivation(object parameter)
        {
            EventCommandParameter<object, RoutedEventArgs> param = EventCommandParameter<object, RoutedEventArgs>.Cast(parameter);

            var uiElement = param.EventArgs.OriginalSource as UIElement;

            DependencyObject relevantParent = VisualTree.FindParentElementByCriteria(uiElement, p => MoveEditorHelper.GetIsElementIgnoredDueTabActivation(p as UIElement));

            if (relevantParent != null)
            {
                //it means that within the original button clicked there is a different control that should not be affected by the activation
                //at this stage it will not cause the tab activation
                return false;
            }

            return true;
        }

        private ModelCommand _mainGridSizeChangedCommand;
        public ICommand MainGridSizeChangedCommand
        {
            get { return _mainGridSizeChangedCommand; }
        }

        /// <summary>
        /// Width and height are adjusted separately, each only when that dimension changed in this
        /// event.
        /// </summary>
        private void MainGridSizeChangedCommandExec(object parameter)
        {
            EventCommandParameter<object, SizeChangedEventArgs> param = EventCommandParameter<object, SizeChangedEventArgs>.Cast(parameter);
            Grid mainGrid = param.EventArgs.OriginalSource as Grid;

            if (param.EventArgs.WidthChanged)
            {
                AdjustWidthChanges(mainGrid);
            }

            if (param.EventArgs.HeightChanged)
            {
                AdjustHeightChanges(mainGrid);
            }
        }

        /// <summary>
        /// Needs at least the library and preview columns. It rewrites the profile in pixels when a
        /// stored width is at or below its minimum, or when the stored sum exceeds the control
        /// width. Example: after loading 0.3/0.7 with a 400 minimum preview, 0.7 &lt;= 400 holds,
        /// so the next width change replaces the fractions with the columns' actual widths.
        /// </summary>
        private void AdjustWidthChanges(Grid mainGrid)
        {
            if (mainGrid.ColumnDefinitions.Count() < 2) return;

            ColumnDefinition colLibrary = mainGrid.ColumnDefinitions[0];
            ColumnDefinition colPreview = mainGrid.ColumnDefinitions[1];

            if (_currLayoutProfile.previewColWidth <= _currLayoutProfile.minPreviewColWidth
               || _currLayoutProfile.libraryColWidth <= _currLayoutProfile.minLibraryColWidth
               || _userControl.ActualWidth < _currLayoutProfile.libraryColWidth + _currLayoutProfile.previewColWidth)
            {
                // Each column takes its actual width, raised to its minimum if lower. A column
                // that ends at its minimum gives the rest of the control width to the other.
                // Example: control 1000 wide, library actual 150 with minimum 200: library becomes
                // 200 and preview 800.
                _currLayoutProfile.libraryColWidth = Math.Max(_currLayoutProfile.minLibraryColWidth, colLibrary.ActualWidth);
                _currLayoutProfile.previewColWidth = Math.Max(_currLayoutProfile.minPreviewColWidth, colPreview.ActualWidth);

                if (_currLayoutProfile.libraryColWidth == _currLayoutProfile.minLibraryColWidth)
                {
                    _currLayoutProfile.previewColWidth = _userControl.ActualWidth - _currLayoutProfile.libraryColWidth;
                }
                else if (_currLayoutProfile.previewColWidth == _currLayoutProfile.minPreviewColWidth)
                {
                    _currLayoutProfile.libraryColWidth = _userControl.ActualWidth - _currLayoutProfile.previewColWidth;
                }
                else if (_userControl.ActualWidth < _currLayoutProfile.libraryColWidth + _currLayoutProfile.previewColWidth)
                {
                    _currLayoutProfile.previewColWidth = _userControl.ActualWidth - _currLayoutProfile.libraryColWidth;
                }

                OnPropertyChanged("LibraryColWidth");
                OnPropertyChanged("PreviewColWidth");
            }
        }

        /// <summary>
        /// When one row has been squeezed to its minimum while the other still has room, the
        /// squeezed row is pinned at its minimum and the other takes the rest, as star weights.
        /// Example: grid 800 high, bottom bar at its 150 minimum: viewer 650*, bottom 150*. Nothing
        /// changes when both rows are above, or both at, their minimums.
        /// </summary>
        private void AdjustHeightChanges(Grid mainGrid)
        {
            if (mainGrid.RowDefinitions.Count() < 2)
            {
                return;
            }

            RowDefinition rowViewer = mainGrid.RowDefinitions[0];
            RowDefinition rowBottomBar = mainGrid.RowDefinitions[1];

            if (rowBottomBar.ActualHeight <= rowBottomBar.MinHeight
               && rowViewer.ActualHeight > rowViewer.MinHeight)
            {

                double newBottomBarHeight = rowBottomBar.MinHeight;
                rowViewer.Height = new GridLength(mainGrid.ActualHeight - newBottomBarHeight, GridUnitType.Star);
                rowBottomBar.Height = new GridLength(newBottomBarHeight, GridUnitType.Star);
            }
            else if (rowViewer.ActualHeight <= rowViewer.MinHeight
               && rowBottomBar.ActualHeight > rowBottomBar.MinHeight)
            {

                double newRowViewerHeight = rowViewer.MinHeight;
                rowViewer.Height = new GridLength(newRowViewerHeight, GridUnitType.Star);
                rowBottomBar.Height = new GridLength(mainGrid.ActualHeight - newRowViewerHeight, GridUnitType.Star);
            }
        }


        private ModelCommand _previewPanelSizeChangedCommand;
        public ICommand PreviewPanelSizeChangedCommand
        {
            get { return _previewPanelSizeChangedCommand; }
        }

        /// <summary>
        /// Runs only when the preview grid grew and has two columns, found by their Tag values Main
        /// and Second. Both columns are clamped to minSecondTabColWidth, and one at that minimum
        /// gives the rest of the grid width to the other. Example: grid 600, Main 150, Second 450,
        /// minimum 194: Main becomes 194, equal to the minimum, so Second becomes 406.
        /// </summary>
        private void PreviewPanelSizeChangedCommandExec(object parameter)
        {
            string mainColName = "Main";
            string secondColName = "Second";

            EventCommandParameter<object, SizeChangedEventArgs> param = EventCommandParameter<object, SizeChangedEventArgs>.Cast(parameter);

            Grid previewGrid = param.EventArgs.OriginalSource as Grid;

            if (previewGrid == null || (param.EventArgs.PreviousSize.Width >= param.EventArgs.NewSize.Width))
                return;

            if (previewGrid.ColumnDefinitions.Count() < 2) return;

            ColumnDefinition colMain = previewGrid.ColumnDefinitions.FirstOrDefault(p => p.Tag.Equals(mainColName));

            ColumnDefinition colSecond = previewGrid.ColumnDefinitions.FirstOrDefault(p => p.Tag.Equals(secondColName));

            _currLayoutProfile.mainTabColWidth = Math.Max(_currLayoutProfile.minSecondTabColWidth, colMain.ActualWidth);
            _currLayoutProfile.secondTabColWidth = Math.Max(_currLayoutProfile.minSecondTabColWidth, colSecond.ActualWidth);

            if (_currLayoutProfile.mainTabColWidth == _currLayoutProfile.minSecondTabColWidth)
            {
                _currLayoutProfile.secondTabColWidth = previewGrid.ActualWidth - _currLayoutProfile.mainTabColWidth;
            }
            else if (_currLayoutProfile.secondTabColWidth == _currLayoutProfile.minSecondTabColWidth)
            {
                _currLayoutProfile.mainTabColWidth = previewGrid.ActualWidth - _currLayoutProfile.secondTabColWidth;
            }
            else if (previewGrid.ActualWidth < _currLayoutProfile.mainTabColWidth + _currLayoutProfile.secondTabColWidth)
            {
                _currLayoutProfile.secondTabColWidth = previewGrid.ActualWidth - _currLayoutProfile.mainTabColWidth;
            }

            OnPropertyChanged("MainTabColWidth");
            OnPropertyChanged("SecondTabColWidth");

        }

        private ModelCommand _thumbDragDeltaCommand;
        public ICommand ThumbDragDeltaCommand
        {
            get { return _thumbDragDeltaCommand; }
        }

        /// <summary>
        /// The custom parameter is the grid holding two columns and two rows. A horizontal move
        /// applies only if both columns stay above their minimums: the library gets its width plus
        /// the change, the preview the control width minus that. Example: columns 300 and 700,
        /// change +50, minimums 100: library 350. Rows follow the same rule but are set directly on
        /// the grid as star weights, not in the profile.
        /// </summary>
        private void ThumbDragDeltaCommandExec(object parameter)
        {
            EventCommandParameter<object, System.Windows.Controls.Primitives.DragDeltaEventArgs> param = EventCommandParameter<object, System.Windows.Controls.Primitives.DragDeltaEventArgs>.Cast(parameter);
            Grid dragGrid = param.CustomParameter as Grid;
            ColumnDefinition col1 = dragGrid.ColumnDefinitions[0];
            ColumnDefinition col2 = dragGrid.ColumnDefinitions[1];
            RowDefinition row1 = dragGrid.RowDefinitions[0];
            RowDefinition row2 = dragGrid.RowDefinitions[1];

            double horizontalChange = param.EventArgs.HorizontalChange;
            double verticalChange = param.EventArgs.VerticalChange;

            if (col2.ActualWidth - horizontalChange > col2.MinWidth && col1.ActualWidth + horizontalChange > col1.MinWidth)
            {
                double newLibraryWidth = col1.ActualWidth + horizontalChange;
                _currLayoutProfile.libraryColWidth = newLibraryWidth;
                _currLayoutProfile.previewColWidth = _userControl.ActualWidth - newLibraryWidth;

                OnPropertyChanged("LibraryColWidth");
                OnPropertyChanged("PreviewColWidth");
            }

            if (row2.ActualHeight - verticalChange > row2.MinHeight && row1.ActualHeight + verticalChange > row1.MinHeight)
            {
                double newRowViewerHeight = row1.ActualHeight + verticalChange;
                row1.Height = new GridLength(newRowViewerHeight, GridUnitType.Star);
                row2.Height = new GridLength(dragGrid.ActualHeight - newRowViewerHeight, GridUnitType.Star);
            }
        }
        #endregion
    }

    /// <summary>
    /// One preview tab: its player type, localized header and tooltip, and which tab control holds
    /// it in dual mode.
    /// </summary>
    public class TabItemDataView
    {
        private bool _isInMainTab;

        public TabItemDataView(PlayerBarViewModes tabType, bool isMainPreview)
        {
            this.TabType = tabType;
            _isInMainTab = isMainPreview;
        }

        /// <summary>
        /// Header text comes from the text table for Source, Timeline and Presenter. Any other type
        /// gets an empty header.
        /// </summary>
        public string Header
        {
            get
            {
                switch (TabType)
                {
                    case PlayerBarViewModes.Source:
                        return NGTextTable.Instance().GetText(LocIds.SourcePlayer, LocType.Generic);                        
                    case PlayerBarViewModes.Timeline:
                        return NGTextTable.Instance().GetText(LocIds.TimelinePlayer, LocType.Generic);
                    case PlayerBarViewModes.Presenter:
                        return NGTextTable.Instance().GetText(LocIds.PresenterPlayer, LocType.Generic);
                    default:
                        return "";
                }
            }
        }

        /// <summary>
        /// Tooltip text for each player type, read from the text table. Any other type gets an
        /// empty tooltip.
        /// </summary>
        public string Tooltip
        {
            get
            {
                switch (TabType)
                {
                    case PlayerBarViewModes.Source:
                        return NGTextTable.Instance().GetText(LocIds.SourcePlayerTooltip, LocType.Tooltip);
                    case PlayerBarViewModes.Timeline:
                        return NGTextTable.Instance().GetText(LocIds.TimelinePlayerTooltip, LocType.Tooltip);
                    case PlayerBarViewModes.Presenter:
                        return NGTextTable.Instance().GetText(LocIds.Presenter, LocType.Generic);
                    default:
                        return "";
                }
            }
        }

        /// <summary>
        /// ResetTabControls reads this when it rebuilds the tab sources, and IsMainPreviewActive
        /// reads it on each get.
        /// </summary>
        public bool IsInMainTab
        {
            get { return _isInMainTab; }
            set{ _isInMainTab = value;}
        }
        /// <summary>
        /// Fixed at construction and matched against the model's ViewerMode when choosing tabs.
        /// </summary>
        public PlayerBarViewModes TabType { get; private set; }
    }
}
