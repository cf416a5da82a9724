/*
 * Holds what the compact and full library controls share. It follows the model in DataContext
 * through PropertyChanged: IsActive changes become OnEditorModelActivated or
 * OnEditorModelDeactivated, and view filter changes refresh the tagging and rating buttons. The
 * library model is read afresh from DataContext each time it is needed. Picking a preset tab
 * activates that preset, and the last new item button single-selects the record the navigation
 * model last added.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    /// <summary>
    /// Base of the library controls that RichLibraryView hosts (compact and full size): the parts
    /// the view embeds, the visible parts, the preset tabs and the "go to last new item" button.
    /// The derived control calls InitCommands, SetNavPanelAndTabs and sets GotoLastNewItemButton
    /// once its XAML is loaded. OnEditorModelActivated and OnEditorModelDeactivated follow the
    /// IsActive of the library model in DataContext.
    /// </summary>
    internal class RichLibraryControl : UserControl
    {
        /// <summary>
        /// All parts are visible until VisibleParts is set.
        /// </summary>
        private BrowserLayoutParts _visibleParts = BrowserLayoutParts.All;
        /// <summary>
        /// Kept so that a new DataContext can first unsubscribe from the previous model.
        /// </summary>
        private INotifyPropertyChanged _observedModel;
        private NavigationPanel _navPanel;
        private ExtendedTabControl _presetTabs;
        private StateButton _gotoLastNewItemButton;

        public RichLibraryView View { get; set; }

        /// <summary>
        /// The library view the control embeds; its icon zoom slider works on it.
        /// </summary>
        public MediaLibraryView LibView
        {
            get { return (MediaLibraryView)GetValue(LibViewProperty); }
            set { SetValue(LibViewProperty, value); }
        }

        public static readonly DependencyProperty LibViewProperty =
            DependencyProperty.Register("LibView", typeof(MediaLibraryView), typeof(RichLibraryControl));

        public BrowserLayoutParts VisibleParts
        {
            get { return _visibleParts; }
            set
            {
                _visibleParts = value;
                // Without a library model the value is only stored.
                if (LibModel != null)
                    InitVisibleParts();
            }
        }

        protected MediaLibraryModel LibModel
        {
            get
            {
                IRichLibraryModel model = DataContext as IRichLibraryModel;
                // Null when DataContext is not an IRichLibraryModel or its library model is not a
                // MediaLibraryModel.
                return model == null ? null : model.LibraryModel as MediaLibraryModel;
            }
        }

        protected ISettings Settings
        {
            get { return PublicInterface.Get<ISettings>(); }
        }

        /// <summary>
        /// The button selects the record that was added last; it is enabled while there is one.
        /// </summary>
        protected StateButton GotoLastNewItemButton
        {
            get { return _gotoLastNewItemButton; }
            set
            {
                // Unhooks the old button so that a replaced button no longer selects anything.
                if (_gotoLastNewItemButton != null)
                    _gotoLastNewItemButton.Click -= OnGotoLastNewItemClicked;
                _gotoLastNewItemButton = value;
                if (_gotoLastNewItemButton != null)
                {
                    _gotoLastNewItemButton.Click += OnGotoLastNewItemClicked;
                    // The new button's enabled state is set at once rather than at the next
                    // activation.
                    UpdateGotoLastNewItemButton();
                }
            }
        }

        /// <summary>
        /// Follows the model in DataContext, so that its activation reaches the control.
        /// </summary>
        protected void InitCommands()
        {
            // Call once: each call adds another DataContextChanged handler.
            DataContextChanged += OnDataContextChanged;
            // The current DataContext is taken up at once, because DataContextChanged reports only
            // later changes.
            ObserveModel(DataContext as INotifyPropertyChanged);
        }

        protected void SetNavPanelAndTabs(NavigationPanel navPanel, ExtendedTabControl presetTabs)
        {
            _navPanel = navPanel;
            _presetTabs = presetTabs;
        }

        /// <summary>
        /// Fills the preset tabs with the library's presets, selects the current one, and
        /// activates a preset when its tab is picked.
        /// </summary>
        protected void OnTabControlLoaded(object sender, RoutedEventArgs e)
        {
            MediaLibraryModel libModel = LibModel;
            if (_presetTabs == null || libModel == null)
                return;
            // Removing the handler first stops a repeated Loaded from subscribing twice. It also
            // keeps the ItemsSource and SelectedItem changes below from activating a preset.
            _presetTabs.SelectionChanged -= OnPresetTabChanged;
            _presetTabs.DisplayMemberPath = "Label";
            _presetTabs.ItemsSource = libModel.ViewFilterPresets;
            _presetTabs.SelectedItem = libModel.CurrentViewFilterPreset;
            _presetTabs.SelectionChanged += OnPresetTabChanged;
        }

        /// <summary>
        /// These hooks are empty here, and IsTaggingPanelVisible is false; derived controls can
        /// override them.
        /// </summary>
        public virtual void ExpandCategory(NavigationModel.GroupCategory category) { }
        public virtual void AddEmbeddedLibraryControl(UIElement libraryControl) { }
        public virtual void AddEmbeddedTagControl(UIElement tagControl) { }
        public virtual void AddEmbeddedCollectionsControl(UIElement collectionsControl, UIElement addCollectionControl) { }
        public virtual void AddEmbeddedInspectorControl(UIElement inspectorControl) { }
        public virtual bool IsTaggingPanelVisible { get { return false; } }
        public virtual void ToggleTaggingPanel() { }
        public virtual void FocusTaggingPanel() { }

        /// <summary>
        /// Each activation recomputes whether the last new item button is enabled.
        /// </summary>
        protected virtual void OnEditorModelActivated()
        {
            UpdateGotoLastNewItemButton();
        }

        protected virtual void OnEditorModelDeactivated() { }
        protected virtual void InitVisibleParts() { }
        protected virtual void SetTaggingButtonState() { }
        protected virtual void SetRatingButtonState() { }
        protected virtual void ActivateSearchBox() { }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ObserveModel(e.NewValue as INotifyPropertyChanged);
        }

        private void ObserveModel(INotifyPropertyChanged model)
        {
            if (_observedModel != null)
                _observedModel.PropertyChanged -= OnModelPropertyChanged;
            _observedModel = model;
            if (_observedModel != null)
            {
                _observedModel.PropertyChanged += OnModelPropertyChanged;
                IEditorModel editorModel = model as IEditorModel;
                // A model that is already active when taken up gets the activation call now, since
                // no IsActive change will report it.
                if (editorModel != null && editorModel.IsActive)
                    OnEditorModelActivated();
            }
        }

        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IEditorModel editorModel = sender as IEditorModel;
            if (e.PropertyName == "IsActive" && editorModel != null)
            {
                if (editorModel.IsActive)
                    OnEditorModelActivated();
                else
                    OnEditorModelDeactivated();
            }
            else if (e.PropertyName == "CurrentViewFilter" || e.PropertyName == "CurrentViewFilterPreset")
            {
                // The tagging and rating buttons are refreshed on either view filter change.
                SetTaggingButtonState();
                SetRatingButtonState();
            }
        }

        private void OnPresetTabChanged(object sender, SelectionChangedEventArgs e)
        {
            ViewFilterPresetInfo preset = _presetTabs.SelectedItem as ViewFilterPresetInfo;
            RichLibraryModel model = DataContext as RichLibraryModel;
            // Picking the tab of the preset that is already current activates nothing.
            if (preset != null && model != null && preset != LibModel.CurrentViewFilterPreset)
                model.ActivatePreset(preset.Name);
        }

        private NavigationModel NavModel
        {
            get
            {
                RichLibraryModel model = DataContext as RichLibraryModel;
                return model == null ? null : model.NavigationModel;
            }
        }

        private void UpdateGotoLastNewItemButton()
        {
            // Disabled when DataContext is not a RichLibraryModel or no record was last added.
            if (_gotoLastNewItemButton != null)
                _gotoLastNewItemButton.IsEnabled = NavModel != null && NavModel.LastAddedRecordInfo != null;
        }

        private void OnGotoLastNewItemClicked(object sender, RoutedEventArgs e)
        {
            MediaLibraryModel libModel = LibModel;
            NavigationModel navModel = NavModel;
            // The record is checked again here, because the enabled state is refreshed only on
            // activation and when the button is set.
            if (libModel != null && navModel != null && navModel.LastAddedRecordInfo != null)
                libModel.SingleSelect(navModel.LastAddedRecordInfo.RecordId);
        }
    }
}
