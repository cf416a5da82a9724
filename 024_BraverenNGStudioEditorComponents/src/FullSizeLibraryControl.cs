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
    internal partial class FullSizeLibraryControl : Braveren.NGStudio.EditorComponents.MediaBrowser.RichLibraryControl
    {
        private bool _isLoaded;

        private Thickness _taggingPanelMargin;

        private bool _isInspectorVisible;

        private IAddNewTag _addNewTagControl;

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
            LibModel.InspectorModel.Detail = AssetInspectorLevelOfDetail.Full;
        }

        private void DeactivateInspectorModel() {
            LibModel.InspectorModel.Detail = AssetInspectorLevelOfDetail.Compact;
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
