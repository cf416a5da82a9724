namespace Braveren.NGStudio.EditorComponents.MediaBrowser {
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Threading;
    using Braveren.NGStudio.Api;
    using Braveren.NGStudio.EditorComponents.Util;
    
    /// <summary>
    /// The full-size library (FullSizeLibrary/FullSizeLibraryControl.xaml).
    /// </summary>
#if false   // generated from the XAML, which builds these members now
    [GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    internal class FullSizeLibraryControl : Braveren.NGStudio.EditorComponents.MediaBrowser.RichLibraryControl, System.Windows.Markup.IComponentConnector
#else
    internal partial class FullSizeLibraryControl : Braveren.NGStudio.EditorComponents.MediaBrowser.RichLibraryControl
#endif
    {
        private bool _isLoaded;

        private Thickness _taggingPanelMargin;

        private bool _isInspectorVisible;

        private IAddNewTag _addNewTagControl;
#if false   // generated from the XAML, which builds these members now

        #pragma warning disable 169
        internal System.Windows.Controls.Grid mediaLibraryTopLevelGrid;

        internal System.Windows.Controls.Grid searchControlsHolder;

        internal Braveren.AppFramework.WPF.StateButton _S3DButton;

        internal Braveren.AppFramework.WPF.StateButton taggingButton;

        internal SearchBox searchBox;

        internal Braveren.AppFramework.WPF.ExtendedTabControl libraryPresetTabs;

        internal System.Windows.Controls.Border tabControlBorder;

        internal Braveren.NGStudio.EditorComponents.MediaBrowser.NavigationPanel filterPane;

        internal FilterBarControl filterBarControl;

        internal System.Windows.Controls.Border mediaLibraryBorder;

        internal System.Windows.Controls.Border tagEditorPanel;

        internal System.Windows.Controls.Border tagEditorContainer;

        internal System.Windows.Controls.Grid animatedAssetInspectorBorder;

        internal System.Windows.Controls.Border assetInspectorBorder;

        internal BarToolPanel barToolPanel;

        internal System.Windows.Controls.StackPanel statusText;

        internal Braveren.AppFramework.WPF.StateButton gotoNewItemButton;

        internal Braveren.NGStudio.EditorComponents.MediaBrowser.BarToolButtonBox barToolButtonBox;

        internal Braveren.AppFramework.WPF.StateButton infoToggleButton;

        internal Braveren.AppFramework.WPF.StateButton scenesToggleButton;

        internal Braveren.NGStudio.EditorComponents.MediaBrowser.ViewMenus menuButtonPane;

        internal Braveren.NGStudio.EditorComponents.MediaBrowser.IconZoomSlider iconZoomSlider;

        #pragma warning restore 169

        private bool _contentLoaded;

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/X_MediaBrowserComponents;component/fullsizelibrary/fullsizelibrarycontrol.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\FullSizeLibrary\FullSizeLibraryControl.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId) {
                case 1:
                    this.mediaLibraryTopLevelGrid = ((System.Windows.Controls.Grid)(target));
                    return;
                case 2:
                    ((Braveren.AppFramework.WPF.StateButton)(target)).Click += new System.Windows.RoutedEventHandler(this.OnQuickImportClicked);
                    return;
                case 3:
                    this.searchControlsHolder = ((System.Windows.Controls.Grid)(target));
                    return;
                case 4:
                    this._S3DButton = ((Braveren.AppFramework.WPF.StateButton)(target));
                    return;
                case 5:
                    this.taggingButton = ((Braveren.AppFramework.WPF.StateButton)(target));
                    this.taggingButton.Click += new System.Windows.RoutedEventHandler(this.OnTaggingButtonClicked);
                    return;
                case 6:
                    this.searchBox = ((SearchBox)(target));
                    return;
                case 7:
                    this.libraryPresetTabs = ((Braveren.AppFramework.WPF.ExtendedTabControl)(target));
                    this.libraryPresetTabs.Loaded += new System.Windows.RoutedEventHandler(this.OnTabControlLoaded);
                    return;
                case 8:
                    this.tabControlBorder = ((System.Windows.Controls.Border)(target));
                    return;
                case 9:
                    this.filterPane = ((Braveren.NGStudio.EditorComponents.MediaBrowser.NavigationPanel)(target));
                    return;
                case 10:
                    this.filterBarControl = ((FilterBarControl)(target));
                    return;
                case 11:
                    this.mediaLibraryBorder = ((System.Windows.Controls.Border)(target));
                    return;
                case 12:
                    this.tagEditorPanel = ((System.Windows.Controls.Border)(target));
                    return;
                case 13:
                    this.tagEditorContainer = ((System.Windows.Controls.Border)(target));
                    return;
                case 14:
                    this.animatedAssetInspectorBorder = ((System.Windows.Controls.Grid)(target));
                    return;
                case 15:
                    this.assetInspectorBorder = ((System.Windows.Controls.Border)(target));
                    return;
                case 16:
                    this.barToolPanel = ((BarToolPanel)(target));
                    return;
                case 17:
                    this.statusText = ((System.Windows.Controls.StackPanel)(target));
                    return;
                case 18:
                    this.gotoNewItemButton = ((Braveren.AppFramework.WPF.StateButton)(target));
                    return;
                case 19:
                    this.barToolButtonBox = ((Braveren.NGStudio.EditorComponents.MediaBrowser.BarToolButtonBox)(target));
                    return;
                case 20:
                    this.infoToggleButton = ((Braveren.AppFramework.WPF.StateButton)(target));
                    this.infoToggleButton.Click += new System.Windows.RoutedEventHandler(this.OnInfoToggleClicked);
                    return;
                case 21:
                    this.scenesToggleButton = ((Braveren.AppFramework.WPF.StateButton)(target));
                    return;
                case 22:
                    this.menuButtonPane = ((Braveren.NGStudio.EditorComponents.MediaBrowser.ViewMenus)(target));
                    return;
                case 23:
                    this.iconZoomSlider = ((Braveren.NGStudio.EditorComponents.MediaBrowser.IconZoomSlider)(target));
                    return;
            }
            this._contentLoaded = true;
        }
#endif

        public FullSizeLibraryControl() {
            InitializeComponent();
            InitCommands();
            barToolButtonBox.ToolPanel = barToolPanel;
            this.SetNavPanelAndTabs(filterPane, libraryPresetTabs);
            this.GotoLastNewItemButton = gotoNewItemButton;
        }

        public override void ExpandCategory(NavigationModel.GroupCategory category) {
            filterPane.NavigationModel.SetIsExpanded(category, true);
        }

        public override void AddEmbeddedLibraryControl(UIElement libraryControl) {
            mediaLibraryBorder.Child = libraryControl;
        }

        public override void AddEmbeddedTagControl(UIElement tagControl) {
            tagEditorContainer.Child = tagControl;
            _addNewTagControl = tagControl as IAddNewTag;
            ICloseUserControlView closer = tagControl as ICloseUserControlView;
            if (closer != null) {
                closer.CloseUserControlView += ToggleTaggingPanel;
            }
        }

        public override void AddEmbeddedCollectionsControl(UIElement collectionsControl, UIElement addCollectionControl) {
            filterPane.CollectionsControl = collectionsControl;
            filterPane.CollectionsHeaderControl = addCollectionControl;
        }

        public override void AddEmbeddedInspectorControl(UIElement inspectorControl) {
            assetInspectorBorder.Child = inspectorControl;
        }

        public void ShowFilterPane() {
            filterPane.Visibility = Visibility.Visible;
        }

        public void HideFilterPane() {
            filterPane.Visibility = Visibility.Collapsed;
        }

        public void ShowMenus() {
            menuButtonPane.Visibility = Visibility.Visible;
        }

        public void HideMenus() {
            menuButtonPane.Visibility = Visibility.Collapsed;
        }

        public void ShowZoomSlider(bool isEnabled) {
            iconZoomSlider.Visibility = Visibility.Visible;
            iconZoomSlider.IsEnabled = isEnabled;
        }

        public void HideZoomSlider() {
            iconZoomSlider.Visibility = Visibility.Collapsed;
        }

        public void ShowStatusText() {
            statusText.Visibility = Visibility.Visible;
        }

        public void HideStatusText() {
            statusText.Visibility = Visibility.Collapsed;
        }

        private void ActivateInspectorModel() {
            LibModel.InspectorModel.Detail = AssetInspectorLevelOfDetail.Detailed;
        }

        private void DeactivateInspectorModel() {
            LibModel.InspectorModel.Detail = AssetInspectorLevelOfDetail.Essentials;
        }

        protected override void OnEditorModelActivated() {
            base.OnEditorModelActivated();
            if (null == LibModel) {
                return;
            }
            if (_isLoaded) {
                return;
            }
            _isLoaded = true;
            if (_isInspectorVisible) {
                ActivateInspectorModel();
            }
            InitVisibleParts();
            if (null != Settings) {
                double gridWidth = Settings.ReadSettingDouble("MediaLibrary2", "TreeWidth", 0);
                if (0 != gridWidth && null != this.mediaLibraryTopLevelGrid && 0 < mediaLibraryTopLevelGrid.ColumnDefinitions.Count) {
                    this.mediaLibraryTopLevelGrid.ColumnDefinitions[0].Width = new GridLength(gridWidth);
                }
            }
        }

        protected override void ActivateSearchBox() {
            this.searchBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
        }

        protected override void OnEditorModelDeactivated() {
            base.OnEditorModelDeactivated();
            if (null == LibModel) {
                return;
            }
            if (!_isLoaded) {
                return;
            }
            DeactivateInspectorModel();
            if (null != Settings && null != mediaLibraryTopLevelGrid && 0 < mediaLibraryTopLevelGrid.ColumnDefinitions.Count) {
                Settings.WriteSettingDouble("MediaLibrary2", "TreeWidth", mediaLibraryTopLevelGrid.ColumnDefinitions[0].ActualWidth);
            }
            _isLoaded = false;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e) {
        }

        protected override void InitVisibleParts() {
            if ((0 == (VisibleParts & BrowserLayoutParts.FilterPanel))) {
                HideFilterPane();
            }
            else {
                ShowFilterPane();
            }
            if ((0 == (VisibleParts & BrowserLayoutParts.Menus))) {
                HideMenus();
            }
            else {
                ShowMenus();
            }
            if ((0 == (VisibleParts & BrowserLayoutParts.ZoomSlider))) {
                HideZoomSlider();
            }
            else {
                ShowZoomSlider((ItemDisplayStyle.Text != LibModel.ItemDisplay));
            }
            if ((0 == (VisibleParts & BrowserLayoutParts.StatusText))) {
                HideStatusText();
            }
            else {
                ShowStatusText();
            }
            SetTaggingButtonState();
        }

        private void OnTaggingButtonClicked(object sender, RoutedEventArgs e) {
            ToggleTaggingPanel();
        }

        public override bool IsTaggingPanelVisible {
            get {
                return (1 == taggingButton.State);
            }
        }

        public override void ToggleTaggingPanel() {
            taggingButton.State = ((taggingButton.State == 1) ? 0 : 1);
            // ensure tag list header is visible
            ((ElasticTagEditorView)_addNewTagControl).IsHeaderVisible = true;
            LibView.IsAutoSizingItems = true;
            if (tagEditorPanel.Visibility != Visibility.Visible) {
                LibView.AutoSizingMaxItemSize = LibModel.ItemDisplaySize;
            }
            _taggingPanelMargin = tagEditorPanel.Margin;
            DispatcherTimer timer = new DispatcherTimer();
            timer.Tick += OnTaggingPanelTimerTick;
            timer.Interval = TimeSpan.FromMilliseconds(500);
            timer.Start();
        }

        public override void FocusTaggingPanel() {
            if (taggingButton.State == 0) {
                ToggleTaggingPanel();
            }
            if (_addNewTagControl != null) {
                _addNewTagControl.AddNewTag();
            }
        }

        private void OnTaggingPanelTimerTick(object sender, EventArgs e) {
            if (tagEditorPanel.Margin.Equals(_taggingPanelMargin)) {
                LibView.IsAutoSizingItems = false;
                (sender as DispatcherTimer).Stop();
            }
            _taggingPanelMargin = tagEditorPanel.Margin;
        }

        protected override void SetTaggingButtonState() {
            taggingButton.State = ((tagEditorPanel.Visibility != Visibility.Visible) ? 0 : 1);
        }

        private void OnPropertyViewEditClicked(object sender, RoutedEventArgs e) {
            IRichLibraryModel model = this.DataContext as IRichLibraryModel;
            model.OpenSelectedItemsInEditor();
        }

        private void OnPropertyViewInfoClicked(object sender, RoutedEventArgs e) {
            IRichLibraryModel model = this.DataContext as IRichLibraryModel;
            InfoPlayerWindow.EnsureVisible(model.LibraryModel, InfoPlayerMode.DoubleClick);
        }

        private void OnInfoToggleClicked(object sender, RoutedEventArgs e) {
            Braveren.AppFramework.WPF.StateButton btn = sender as Braveren.AppFramework.WPF.StateButton;
            btn.State = ((btn.State == 0) ? 1 : 0);
            if (btn.State == 1) {
                ActivateInspectorModel();
                _isInspectorVisible = true;
            }
            else {
                DeactivateInspectorModel();
                _isInspectorVisible = false;
            }
        }

        private void OnQuickImportClicked(object sender, RoutedEventArgs e) {
            View.LaunchQuickImport();
        }
    }
}
