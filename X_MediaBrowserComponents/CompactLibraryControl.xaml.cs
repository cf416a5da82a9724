/*
 * Compact media library panel. The constructor loads the XAML, sets up commands and hands the
 * navigation pane and preset tabs to the base RichLibraryControl. The overrides then place
 * embedded controls and copy the current view filter onto the toolbar buttons. Editor-model
 * activation and deactivation are paired through _isLoaded: the tagging button's state is saved on
 * deactivation and restored on the next activation. The tagging panel counts as shown when
 * taggingButton.State is 1, and FocusTaggingPanel opens it before calling AddNewTag on the
 * TagEditor floating window's element.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;

using Braveren.AppFramework.WPF;
using Braveren.AppFramework.WPF.Controls.FloatingWindow;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.Util;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    /// <summary>
    /// Interaction logic for CompactLibraryControl.xaml
    /// </summary>
    internal partial class CompactLibraryControl : RichLibraryControl
    {
        /// <summary>
        /// Bit mask tested against VisibleParts; with VisibleParts 12, 12 &amp; 8 is 8 and the zoom
        /// slider is shown, while with 4 the result is 0 and it is collapsed.
        /// </summary>
        private const int ZoomSliderPart = 8;

        /// <summary>
        /// Tagging button state saved on deactivation and put back on the next activation; it
        /// starts at 0.
        /// </summary>
        private int _stateOnDeactivation;
        /// <summary>
        /// True from an activation until the next deactivation, so repeated activation or
        /// deactivation calls run their body only once.
        /// </summary>
        private bool _isLoaded;

        public CompactLibraryControl()
        {
            InitializeComponent();
            InitCommands();
            // Must follow InitializeComponent, because Connect is what assigns filterPane and
            // compactLibraryPresetTabs.
            SetNavPanelAndTabs(filterPane, compactLibraryPresetTabs);
            GotoLastNewItemButton = gotoNewItemButton;
        }

        public override void ExpandCategory(NavigationModel.GroupCategory category)
        {
            filterPane.NavigationModel.SetIsExpanded(category, true);
        }

        public override void AddEmbeddedLibraryControl(UIElement libraryControl)
        {
            mediaLibraryBorder.Child = libraryControl;
        }

        public override void AddEmbeddedTagControl(UIElement tagControl)
        {
        }

        public override void AddEmbeddedCollectionsControl(UIElement collectionsControl, UIElement addCollectionControl)
        {
            filterPane.CollectionsControl = collectionsControl;
            filterPane.CollectionsHeaderControl = addCollectionControl;
        }

        public override void AddEmbeddedInspectorControl(UIElement inspectorControl)
        {
        }

        protected override void OnEditorModelActivated()
        {
            base.OnEditorModelActivated();
            if (LibModel == null) return;
            if (_isLoaded) return;
            _isLoaded = true;

            InitVisibleParts();
            // Restores the state captured in OnEditorModelDeactivated, so a tagging panel that was
            // open comes back open.
            taggingButton.State = _stateOnDeactivation;
            filterPane.DataContext = this.DataContext;
        }

        protected override void OnEditorModelDeactivated()
        {
            base.OnEditorModelDeactivated();
            if (LibModel == null) return;
            if (!_isLoaded) return;
            _isLoaded = false;

            InfoPlayerWindow.HideWindow();
            // The state is saved before it is forced to 0, which keeps the tagging panel hidden
            // while the editor model is inactive.
            _stateOnDeactivation = taggingButton.State;
            taggingButton.State = 0;
        }

        private void OnLoaded(object sender, RoutedEventArgs args)
        {
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
        }

        protected override void InitVisibleParts()
        {
            // When the slider is shown, it is enabled only if items are not displayed as text.
            if (((int)VisibleParts & ZoomSliderPart) == 0)
                HideZoomSlider();
            else
                ShowZoomSlider(LibModel.ItemDisplay != ItemDisplayStyle.Text);

            SetTaggingButtonState();
        }

        public void ShowZoomSlider(bool isEnabled)
        {
            iconZoomSlider.Visibility = Visibility.Visible;
            iconZoomSlider.IsEnabled = isEnabled;
        }

        public void HideZoomSlider()
        {
            iconZoomSlider.Visibility = Visibility.Collapsed;
        }

        private void OnQuickImportClicked(object sender, RoutedEventArgs e)
        {
            View.LaunchQuickImport();
        }

        protected override void SetTaggingButtonState()
        {
            bool isActive = LibModel.CurrentViewFilter.HasNamedPatterns("tags:") &&
                            LibModel.CurrentViewFilter.GetNamedPatternEnabled("tags:");
            // Tag is "Active" only when the filter has a "tags:" named pattern and that pattern is
            // enabled; otherwise it is an empty string.
            taggingButton.Tag = isActive ? "Active" : "";
        }

        protected override void SetRatingButtonState()
        {
            // Any nonzero rating in the current filter marks the rating button as Active.
            ratingButton.Tag = (LibModel.CurrentViewFilter.Rating != 0) ? "Active" : "";
        }

        protected override void ActivateSearchBox()
        {
            searchBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
        }

        public override bool IsTaggingPanelVisible
        {
            get { return taggingButton.State == 1; }
        }

        public override void ToggleTaggingPanel()
        {
            // Any state other than 1, not only 0, becomes 1.
            taggingButton.State = (taggingButton.State == 1) ? 0 : 1;
        }

        public override void FocusTaggingPanel()
        {
            if (taggingButton.State == 0)
                ToggleTaggingPanel();

            // The as cast gives null when the resource is not a FloatingWindowItemCollection, and
            // the method then stops after only opening the panel.
            FloatingWindowItemCollection windows = this.FindResource("LibraryFloatingWindows") as FloatingWindowItemCollection;
            if (windows == null) return;

            // First throws InvalidOperationException when no window is named TagEditor; AddNewTag
            // is called only if that window's element implements IAddNewTag.
            FloatingWindowItem tagEditor = windows.First(t => t.Name == "TagEditor");
            IAddNewTag addNewTag = tagEditor.PanelView.UIElement as IAddNewTag;
            if (addNewTag != null)
                addNewTag.AddNewTag();
        }
    }
}
