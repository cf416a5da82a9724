using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.MediaBrowser.Properties;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    /// <summary>
    /// Interaction logic for TagManagerControl.xaml
    /// </summary>
    public partial class TagManagerControl : UserControl
    {
        public ICollectionView TagCollectionView
        {
            get
            {
                // DataContext must be a TagEditorModel, otherwise this throws.
                TagEditorModel model = DataContext as TagEditorModel;

                return CollectionViewSource.GetDefaultView(model.Tags);
            }
        }

        public TagManagerControl()
        {
            InitializeComponent();

            _dragDrop = new TagListDragDrop();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // It returns without setting _isLoaded, so a later Loaded can still initialize the
            // control.
            if (!this.IsArrangeValid)
            {
                return;
            }

            // The guard keeps a second Loaded from subscribing and initializing twice.
            if (_isLoaded)
            {
                return;
            }

            _isLoaded = true;

            TagEditorModel model = DataContext as TagEditorModel;

            // This can be null if the TagManagerControl is shared with the TagEditorControl.
            if (model.ManagerSelectionModel != null)
            {
                _selectionInfo = new TagEditorListSelectionInfo(model);

                // Create an adorner to track selection using mouse rubber banding.
                _selectionAdorner = new SelectionAdorner<TagListItem, Tag>(tagListBox, _selectionInfo, model.ManagerSelectionModel);

                // Disable lasso selection, we only use the regular multi-select features (control-click and shift-click)
                _selectionAdorner.IsLassoEnabled = false;

                // Temporarily set the selection mode to checkboxes for easier selection without the tags controls
                _selectionAdorner.ManualSelectionMode = SelectionAdornerSelectionMode.Auto;

                // Select the item on any click on the thumbnail.
                _selectionAdorner.SelectOnPreviewMouseDown = true;
                _selectionAdorner.SelectOnMouseMove = false;
            }


            // This must exist before the PropertyChanged subscription below, because the handler
            // triggers through it.
            _delayedInvoke = new DelayedInvoke(Dispatcher, DispatcherPriority.Normal);
            UpdateTagMatches();

            // Avoid costly match stats to weight on subsequent events.
            model.WantSimulatedMatchStats = false;

            // Paired with the unsubscription in OnUnloaded; the _isLoaded flag keeps the two
            // balanced.
            model.PropertyChanged += OnTagEditorModelPropertyChanged;

            _dragDrop.Init(DataContext as TagEditorModel, tagListBox, false);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (!_isLoaded)
            {
                return;
            }

            // The adorner is null when ManagerSelectionModel was null at load.
            if (_selectionAdorner != null)
            {
                _selectionAdorner.Detach();
                _selectionAdorner = null;
            }

            TagEditorModel model = DataContext as TagEditorModel;

            model.PropertyChanged -= OnTagEditorModelPropertyChanged;

            // Shutdown runs only after a successful Init, because of the _isLoaded guard.
            _dragDrop.Shutdown();
            _isLoaded = false;
        }

        private void OnTagEditorModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Consider the state of the following operations when an editor event is received:
            // 1. Control is unloaded by navigation.
            // Since the tag editor can be shared bewteen the unloaded manager and the active editor, it is safer
            // to ignore any or all operations holding a reference to the editor, pending it is required on next load.
            // 2. Shutdown is just in progress.
            // This is the transient situation. Normally, the shut down process put the editor back to an empty state
            // to trigger an unpdate and caught by this very method before the next timer tick. However, in the
            // Windows version of Interplay Access we saw the editor manager been unloaded for no apparent reason 
            // during the shut down process. Using the same guard condition here like for the Update tags command
            // avoids us to crash (in Access) upon receiving the (near) final editor reset sequence. 
            if (IsLoaded && (e.PropertyName == "Tags" || e.PropertyName == "SelectedDbObjects"))
            {
                // Use a very conservative timeout, we don't want to flood the app, especially if it's a remote volume...
                _delayedInvoke.Trigger(TimeSpan.FromMilliseconds(500), UpdateTagMatches);
            }
        }

        private void UpdateTagMatches()
        {
            TagEditorModel model = DataContext as TagEditorModel;

            // Stats are computed first, because SelectTagsMatching relies on them.
            model.UpdateTagMatchStats(model.SelectedDbObjects);
            model.SelectTagsMatching(TagMatchClass.All);
        }

        SelectionAdorner<TagListItem, Tag> _selectionAdorner;

        TagEditorListSelectionInfo _selectionInfo;

        TagListDragDrop _dragDrop;
        
        private bool _isLoaded;

        private DelayedInvoke _delayedInvoke;
    }
}
