/*
 * List view of the media library whose model is the DataContext, cast to MediaLibraryModel. The
 * constructor creates a ModelChangeTracker that routes the model's property changes to
 * OnModelPropertyChanged and raises install and release events. On install, the view subscribes to
 * the model's selection model, gives the model this view's dispatcher and triggers an immediate
 * view update; on release, it unsubscribes. Both change handlers scroll the active item of
 * mediaFileListBox into view, but only while the control is loaded. The row and sizing properties
 * pass straight through to mediaFileListBox.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    /// <summary>
    /// Interaction logic for MediaLibraryView.xaml
    /// </summary>
    public partial class MediaLibraryView : UserControlView, IModelChangeTrackerTarget<MediaLibraryView>
    {
        /// <summary>
        /// Selection model captured at install time, so the release handler detaches from the
        /// instance it subscribed to rather than reading LibModel again.
        /// </summary>
        private SelectionModel<uint> _selectionModel;
        private bool _isLoaded;

        #region Properties

        /// <summary>
        /// Null when the DataContext is not a MediaLibraryModel.
        /// </summary>
        private MediaLibraryModel LibModel
        {
            get { return DataContext as MediaLibraryModel; }
        }

        public int ItemsPerRow
        {
            get { return this.mediaFileListBox.ItemsPerRow; }
            set { this.mediaFileListBox.ItemsPerRow = value; }
        }
        public bool IsAutoSizingItems
        {
            get { return this.mediaFileListBox.IsAutoSizingItems; }
            set { this.mediaFileListBox.IsAutoSizingItems = value; }
        }
        public double AutoSizingMaxItemSize
        {
            get { return this.mediaFileListBox.AutoSizingMaxItemSize; }
            set { this.mediaFileListBox.AutoSizingMaxItemSize = value; }
        }
        
        #endregion

        public override string ViewName
        {
            get { return "MediaLibraryView"; }
        }


        private ModelChangeTracker<MediaLibraryView> _libModelTracker;
        /// <summary>
        /// Static constructor, so ModelChangeTracker&lt;MediaLibraryView&gt;.Init runs once for the
        /// type before any instance creates its tracker.
        /// </summary>
        static MediaLibraryView()
        {
            ModelChangeTracker<MediaLibraryView>.Init();
        }

        public ModelChangeTracker<MediaLibraryView> ChangeTracker
        {
            get { return _libModelTracker; }
        }

        public MediaLibraryView()
        {
            InitializeComponent();
            _libModelTracker = new ModelChangeTracker<MediaLibraryView>(
                this, new PropertyChangedEventHandler(this.OnModelPropertyChanged));
            _libModelTracker.ModelHandlerInstalled += this.OnModelHandlerInstalled;
            _libModelTracker.ModelHandlerReleased += this.OnModelHandlerReleased;
        }

        public Rect GetSelectedItemRect()
        {
            return this.mediaFileListBox.GetSelectedItemRect();
        }

        public UIElement GetControlForItem(uint recordId)
        {
            return this.mediaFileListBox.GetControlForItem(recordId);
        }

        private void OnModelHandlerInstalled(object sender, EventArgs e)
        {
            _selectionModel = LibModel.SelectionModel;
            if (_selectionModel != null)
                _selectionModel.PropertyChanged += this.OnSelectionModelPropertyChanged;

            // The dispatcher is set and updates are enabled before UpdateViewImmediate(false), so
            // the first update runs with both in place.
            LibModel.UiDispatcher = this.Dispatcher;
            LibModel.IsUpdateViewEnabled = true;
            LibModel.UpdateViewImmediate(false);
        }

        private void OnModelHandlerReleased(object sender, EventArgs e)
        {
            if (_selectionModel != null)
                _selectionModel.PropertyChanged -= OnSelectionModelPropertyChanged;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        private void OnLoaded(object sender, RoutedEventArgs args)
        {
            if (_isLoaded) return;
            _isLoaded = true;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            _isLoaded = false;
        }


        #region Event Handling

        public void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Checks FrameworkElement.IsLoaded, so a dirty active record is scrolled into view
            // only while the control is in the visual tree.
            if (e.PropertyName == "ActiveRecordDirty" && this.IsLoaded)
                this.mediaFileListBox.BringItemIntoView(_selectionModel.ActiveItem);
        }

        private void OnSelectionModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The second argument is 0.8 when the last activation change came from a command and
            // 0.0 for any other source.
            if (e.PropertyName == "ActiveItem" && this.IsLoaded)
                this.mediaFileListBox.BringItemIntoView(_selectionModel.ActiveItem,
                    (_selectionModel.LastActivationChangeInfo == ActivationChangeInfo.Command) ?
                    0.8 : 0.0);
        }

        #endregion
    }
}
