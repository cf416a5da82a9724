using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using ICommand = System.Windows.Input.ICommand;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    public partial class NavigationPanel : UserControl, IModelChangeTrackerTarget<NavigationPanel>,
                                                       INotifyPropertyChanged
    {
        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        #endregion

        #region Dynamic Dependency Management

        // This self-registration must occur as early as possible, ideally embedded in the .cs file where
        // the class is defined. The compiler self-registers  when the class is accessed from XAML, but
        // not if the class is instantiated from code. Thi s early registration prevents problems if any
        // instance is instantiated from code, or from another DLL compiled later in build sequence
        // (which would create a cyclic dependncy if done after the class is instantiated)
        static NavigationPanel()
        {
            ModelChangeTracker<NavigationPanel>.Init();
        }

        #endregion

        #region IModelChangeNotificationTarget members

        public ModelChangeTracker<NavigationPanel> ChangeTracker
        {
            get { return _tracker; }
        }

        #endregion

        #region Dynamic Event Subscription

        // Subscribe to child model event changes DYNAMICALLY, only when this view is actually created
        //
        private ModelChangeTracker<NavigationPanel> _tracker;
        private IMediaLibraryModel _libraryModel;
        private RichLibraryModel _richLibModel;
        private IAssetTypeRegistry _assetTypeRegistry;

        private Dictionary<GroupTreeModel, IView> _treeViews = new Dictionary<GroupTreeModel, IView>();

        private void OnNavigationModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            NotifyPropertyChanged(e.PropertyName);
        }

        public NavigationPanel()
        {
            this.InitializeComponent();

            // Initialize dynamic subsciption for model event changes used by this view.
            // Any item of type UIElement that is using the ViewModel framework will act as
            // a view, for event subscription.
            _tracker = new ModelChangeTracker<NavigationPanel>(this, null);

            // All model wiring happens here rather than in OnLoaded, because the data context can
            // be replaced while the panel stays loaded.
            _tracker.DataContextChanged += OnDataContextChanged;

            _assetTypeRegistry = PublicInterface.Get<IAssetTypeRegistry>();
        }

        // This is important because we may get a new data context without being explicitly unloaded
        private void OnDataContextChanged(object sender, EventArgs e)
        {
            // Unhook any prior subscriptions before hooking a new data context source
            //
            _richLibModel = this.DataContext as RichLibraryModel;

            // A context that is not a RichLibraryModel returns early, leaving the previous
            // NavigationModel, library model and trees as they were.
            if (_richLibModel == null)
            {
                return;
            }
            this.NavigationModel = _richLibModel.NavigationModel;

            // Removing before adding keeps one subscription when the same NavigationModel arrives
            // again through a repeated context change.
            this.NavigationModel.PropertyChanged -= OnNavigationModelPropertyChanged;
            this.NavigationModel.PropertyChanged += OnNavigationModelPropertyChanged;

            this.NavigationModel.TreeModelsUpdated -= OnNavigationModelGroupTreesUpdated;
            this.NavigationModel.TreeModelsUpdated += OnNavigationModelGroupTreesUpdated;

            _libraryModel = _richLibModel.LibraryModel;
            // The collections context menu is dropped when there is no library model or the
            // smart-collections feature is off.
            if (_libraryModel == null
                || !_libraryModel.IsFeatureEnabled[PixieFeatureenum.SmartCollectionsFeature.ToString()])
            {
                this.CollectionsHeader.ContextMenu = null;
            }

            this.AttachGroupTreesToUi();
        }

        private void OnNavigationModelGroupTreesUpdated(object sender, EventArgs e)
        {
            this.AttachGroupTreesToUi();
        }

        /// <summary>
        /// Rebuilds every tree from scratch. _treeViews is cleared first because
        /// AttachGroupTreeToUi uses Dictionary.Add, which throws on a tree model that is already
        /// present.
        /// </summary>
        private void AttachGroupTreesToUi()
        {
            _treeViews.Clear();

            #region all media categories
            this.allMediaTreesRoot.Items.Clear();

            var photosSubcategoryTip = StringTranslator.GetString("NavigationPanel.photosSubCategoryTooltipString");
            var photosSubcategoryLinkedInfotip = ClassTypeImplementingInterface.CreateInstance<ILinkedToolTip>();
            photosSubcategoryLinkedInfotip.LinkedTooltipContent = photosSubcategoryTip;
            photosSubcategoryLinkedInfotip.LinkedTooltipMediaCaption = StringTranslator.GetString("HelpTool.LinkedInfotips.Link1_Caption");
            photosSubcategoryLinkedInfotip.LinkedTooltipMediaLink = StringTranslator.GetString("HelpTool.LinkedInfotips.Lesson_17_1.Link");
            var photosSubcategoryUiHints = new CustomFilterUiHints(StringTranslator.GetString("NavigationPanel.photosSubCategoryString"),
                "Skin_Image_Geometry", null, photosSubcategoryTip, CustomFilterUiHints.MainGroup.AllMedia, photosSubcategoryLinkedInfotip);
            this.AttachGroupTreeToUi("Picture", photosSubcategoryUiHints, this.allMediaTreesRoot);

            var videoSubcategoryUiHints = new CustomFilterUiHints(StringTranslator.GetString("NavigationPanel.videoSubCategoryString"),
                "Skin_Video_Geometry", null,
                StringTranslator.GetString("NavigationPanel.videoSubCategoryTooltipString"), CustomFilterUiHints.MainGroup.AllMedia, null);
            this.AttachGroupTreeToUi("Video", videoSubcategoryUiHints, this.allMediaTreesRoot);

            var audioSubcategoryUiHints = new CustomFilterUiHints(StringTranslator.GetString("NavigationPanel.audioSubCategoryString"),
                "Skin_Music_Geometry", null,
                StringTranslator.GetString("NavigationPanel.audioSubCategoryTooltipString"), CustomFilterUiHints.MainGroup.AllMedia, null);
            this.AttachGroupTreeToUi("Audio", audioSubcategoryUiHints, this.allMediaTreesRoot);

            var missingMediaTip = StringTranslator.GetString("NavigationPanel.missingMediaSubCategoryTooltipString");
            var missingMediaLinkedInfotip = ClassTypeImplementingInterface.CreateInstance<ILinkedToolTip>();
            missingMediaLinkedInfotip.LinkedTooltipMediaCaption = StringTranslator.GetString("HelpTool.LinkedInfotips.Link1_Caption");
            missingMediaLinkedInfotip.LinkedTooltipMediaLink = StringTranslator.GetString("HelpTool.LinkedInfotips.Lesson_06_2.Link");
            var missingMediaSubcategoryUiHints = new CustomFilterUiHints(StringTranslator.GetString("NavigationPanel.missingMediaSubcategoryString"),
                "Skin_ExplanationMark2_Geometry", null,
                missingMediaTip, CustomFilterUiHints.MainGroup.AllMedia, missingMediaLinkedInfotip);
            this.AttachGroupTreeToUi("MissingMedia", missingMediaSubcategoryUiHints, this.allMediaTreesRoot);

            #endregion All Media categories

            #region custom category definitions from www site

            this.projectTreesRoot.Items.Clear();

            // Only filters whose UiHints name the Project group get a tree. The tree name is the
            // type name of the first asset type, and First throws if AssetTypes is empty.
            foreach(var cf in _libraryModel.CustomFilters)
            {
                if(cf.UiHints == null || cf.UiHints.ParentGroup != CustomFilterUiHints.MainGroup.Projects)
                {
                    // null condition: the CD has no matching UI control tree
                    continue;
                }

                var treeName = _assetTypeRegistry.GetTypeNameById(cf.AssetTypes.First());
                this.AttachGroupTreeToUi(treeName, cf.UiHints, this.projectTreesRoot);
            }

            this.ceTreesRoot.Items.Clear();

            foreach (var cf in _libraryModel.CustomFilters)
            {
                if (cf.UiHints == null || cf.UiHints.ParentGroup != CustomFilterUiHints.MainGroup.CreativeElements)
                {
                    continue;
                }

                // The GroupTree Menu isn't controlled by an assetSearcher and isn't built with both of the Creative Element Tabs like the rest of our AssetSearcher code does.
                // The decision was made to hardcode the CE + AssetType Name for now,
                // but if someone is looking for an AssetSearcher refactor, this would be an interesting place to build a creative element tree with asset database.ConnectCE(CETab)
                var separator = String.Empty;
                var combineIt = cf.AssetTypes;
                // The tree name is "CE" followed by all asset type names joined with no separator.
                // For example, types named "A" and "B" give "CEAB". This must match the name
                // NavigationModel.FindTree knows.
                var secondaPartOfTreeName = String.Join(separator, combineIt.Select((assetId) => _assetTypeRegistry.GetTypeNameById(assetId)).ToArray());

                this.AttachGroupTreeToUi("CE"+secondaPartOfTreeName, cf.UiHints, this.ceTreesRoot);
            }

            #endregion category definitions
        }

        // Unsubscribe from wpf events while we are unloaded, since we can be kept active
        // in the app by a class that inherits from view helper, but instance is unloaded from
        // the visual tree after user switched to a different app
        //
        private bool _isLoaded = false;

        /// <summary>
        /// Does nothing until a library model is set. _isLoaded keeps the click handler from being
        /// added twice when Loaded fires more than once.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (_libraryModel == null)
                return;

            if (_isLoaded)
                return;
            _isLoaded = true;

            // handledEventsToo is true so mouse-ups that child controls already marked Handled
            // still reach OnCatchAllClicks.
            this.AddHandler(Mouse.MouseUpEvent, new RoutedEventHandler(OnCatchAllClicks), true);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (_libraryModel == null)
                return;

            // A new delegate instance still removes the handler, because delegates compare equal
            // by target and method.
            this.RemoveHandler(Mouse.MouseUpEvent, new RoutedEventHandler(OnCatchAllClicks));
            _isLoaded = false;
        }

        private void OnCatchAllClicks(object sender, RoutedEventArgs e)
        {
            // Find the model-related parent of the object that was clicked. When the model
            // is found, use its view model hints to determite if the view model has a category
            // handler waiting
            // For views that wish handle their own category messages, they must bypass this
            // logic by handling all events from the view that could modify the filter, and setting Handled to true.
            // There are some historical views that handle category clicks this way

            GroupCheckBox gcb = e.OriginalSource as GroupCheckBox;
            // The event is raised for a GroupCheckBox bound to this library model, or for any
            // click inside a TagSelectCheckBox. Everything else is ignored.
            if (gcb == null || gcb.SelectionGroup != this._libraryModel)
            {
                TagSelectCheckBox tcb = VisualTree.FindAssignableParent<TagSelectCheckBox>(e.OriginalSource as DependencyObject, true);
                if (tcb == null)
                {
                    return;
                }
            }

            this.RaiseEvent( new RoutedEventArgs(GroupTreeItemClickedEvent) );
        }

        /// <summary>
        /// This overload puts the view straight into a StackPanel. The ItemsControl overload below
        /// wraps it in a TreeViewItem instead. A name FindTree does not know is skipped silently.
        /// </summary>
        private void AttachGroupTreeToUi(string treeName, CustomFilterUiHints uiHints, StackPanel panel)
        {
            using (new GBMess(DebugUser.Perf.Misc.OpenEditor, String.Format("NavigationPanel.AttachGroupTreeToUi({0})", treeName)))
            {

                GroupTreeModel treeModel = this.NavigationModel.FindTree(treeName);
                if (treeModel == null)
                {
                    return;
                }
                treeModel.PropertyChanged += OnGroupTreePropertyChanged;
                treeModel.UiDispatcher = this.Dispatcher;
                // Get the TreeView view
                IView tv = ModelViewManager.GetView(treeModel, new MvViewHint(MvExpertLevel.Rookie, uiHints));
                // vu to vm
                panel.Children.Add(tv.UIElement);

                // Throws if the same tree model is attached twice before AttachGroupTreesToUi
                // clears the dictionary.
                _treeViews.Add(treeModel, tv);
            }

        }

        private void AttachGroupTreeToUi(string treeName, CustomFilterUiHints uiHints, ItemsControl panel)
        {
            var treeModel = this.NavigationModel.FindTree(treeName);
            if (treeModel == null)
            {
                return;
            }
            treeModel.PropertyChanged += OnGroupTreePropertyChanged;
            treeModel.UiDispatcher = this.Dispatcher;

            var tv = ModelViewManager.GetView(treeModel, new MvViewHint(MvExpertLevel.Rookie, uiHints));

            // So each TV can be individually targeted by the style engine. We do this for the CE trees so
            // we can give these trees custom styling. We need to use a named object for this to remove the
            // expander icon
            AddSubTreeViewItem(panel, treeName, tv.UIElement, new TreeViewItem());

            _treeViews.Add(treeModel, tv);
        }

        private void AddSubTreeViewItem(ItemsControl panel, string treeName, UIElement content, TreeViewItem subItem)
        {
            // FrameworkElement.Name must be a valid XAML name, so treeName may hold only
            // characters allowed in an identifier.
            subItem.Name = "tviwrapper_" + treeName;  // ex: "tviwrapper_myCeTree"
            // Keeps keyboard focus off the wrapper so it goes to the tree content inside.
            subItem.Focusable = false;
            subItem.Header = content;

            panel.Items.Add(subItem);
        }

        public event RoutedEventHandler GroupTreeItemClicked
        {
            add { this.AddHandler(GroupTreeItemClickedEvent, value);}
            remove { this.RemoveHandler(GroupTreeItemClickedEvent, value); }
        }

        public static readonly RoutedEvent GroupTreeItemClickedEvent =
            EventManager.RegisterRoutedEvent("GroupTreeItemClicked", RoutingStrategy.Bubble,
                                             typeof (RoutedEventHandler), typeof (NavigationPanel));

        /// <summary>
        /// Reacts only to SelectedGroups. An empty or null selection leaves the label untouched.
        /// The tree must have been attached through AttachGroupTreeToUi, or the _treeViews lookup
        /// throws.
        /// </summary>
        private void OnGroupTreePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedGroups")
            {
                var treeM = sender as GroupTreeModel;

                if (treeM.SelectedGroups != null && treeM.SelectedGroups.Count > 0)
                {
                    this.NavigationModel.ClearMainCategory();
                    string iconString;
                    GroupTreeNode node = treeM.SelectedNode;
                    // A selected root node is labelled with the generic "all" string rather than
                    // its own name.
                    if (node.Parent == null)
                    {
                        iconString = StringTranslator.GetString("navHeaderCategoryAllString");
                    }
                    else
                    {
                        iconString = node.DisplayName;
                    }

                    var uiHints = _treeViews[treeM].MvViewHint.config as CustomFilterUiHints;
                    this.NavigationModel.UpdateCurrentSelectionLabel(uiHints.Label,
                        iconString,
                        uiHints.IconGeometryResourceKey,
                        uiHints.ParentGroup.ToString());
                }
            }
        }

        #endregion

        // Temp, to make push button to hook into filters in IAF while building out UI
        //
        private UIElement _collectionsControl;
        public UIElement CollectionsControl
        {
            private get { return _collectionsControl; }
            set
            {
                _collectionsControl = value;

                // Every assignment adds another wrapper item, so setting this twice shows two
                // collection trees.
                this.AddSubTreeViewItem(this.fullLibraryCollectionsHeader, "collections", value, new TreeViewItem());
            }
        }

        public UIElement CollectionsHeaderControl
        {
            set { this.fullLibraryCollectionsHeaderSlot.Child = value; }
        }

        public NavigationModel NavigationModel
        {
            get { return _navigationModel; }
            // Raises the notification only when a different model is set.
            private set
            {
                if (_navigationModel != value)
                {
                    _navigationModel = value;
                    NotifyPropertyChanged("NavigationModel");
                }
            }
        }

        private NavigationModel _navigationModel;

        #region Private (mosly UI event handlers)

        private void OnCollectionHeaderPreviewGotKeyboardFocus(object sender,
                                                               KeyboardFocusChangedEventArgs e)
        {
            // Applies only when the header item itself is about to get focus. Marking it Handled
            // stops the header from taking focus and sends it into the collections tree instead.
            if (e.Source == this.fullLibraryCollectionsHeader)
            {
                // Attempt to force the focus into the content of tree
                var collections = _collectionsControl as HierarchicalTagEditorViewControl;
                if (collections != null)
                {
                    collections.FocusFirstVisibleTag();
                }
                e.Handled = true;
            }
        }

        #endregion

        private void OnCreateNewMovieProject(object sender, RoutedEventArgs e)
        {
            ICommand command = CommandRegistry.GetActiveModelCommand("MovieEditor.New");
            CreateNewProject(command);
        }

        private void OnCreateNewDVDProject(object sender, RoutedEventArgs e)
        {
            ICommand command = CommandRegistry.GetActiveModelCommand("DVDEditor.New");
            CreateNewProject(command);
        }

        /// <summary>
        /// An unregistered command is skipped, but GroupTreeItemClicked is still raised so
        /// listeners react as they would to a tree click.
        /// </summary>
        private void CreateNewProject(ICommand cmd)
        {
            if (cmd != null)
                cmd.Execute(null);

            this.RaiseEvent(new RoutedEventArgs(GroupTreeItemClickedEvent));
        }
    }
}
