/*
 * Connects the watch folder editor control to a WatchFolderEditorModel through three commands and
 * a selected folder. The view sets itself, not the model, as the control's DataContext, so the
 * control reaches the model through the view. It listens to the model's PropertyChanged to show
 * errors and to refresh the Apply command, and it refreshes the Remove command when the selection
 * changes. Adding a folder goes through a folder picker and the model's CanAddFolder check before
 * a new UiWatchFolder joins the model's list.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.WatchFolderEditor
{
    /// <summary>
    /// The view for the MVC framework.
    /// </summary>
    public class WatchFolderEditorView : Braveren.AppFramework.WPF.View
    {
        private WatchFolderEditorViewControl _uiElement;
        private UiWatchFolder _selectedFolder;
        /// <summary>
        /// Filled on the first read of IsFeatureEnabled. If the lookup returns null, nothing is
        /// cached and the next read tries again.
        /// </summary>
        private IPixieHelper _isFeatureEnabled;

        /// <summary>
        /// Return the name of the view object.
        /// </summary>
        public override string ViewName => "WatchFolderEditor";

        /// <summary>
        /// Return the UIElement.
        /// </summary>
        public override FrameworkElement UIElement => _uiElement;

        /// <summary>
        /// Create a WatchFolderEditorView object.
        /// </summary>
        public WatchFolderEditorView()
        {
            // Remove and Apply have can-execute checks, and the view re-queries them itself when
            // their inputs change.
            AddFolderCommand = new ModelCommand(ExecuteAddFolder, null);
            RemoveFolderCommand = new ModelCommand(ExecuteRemoveFolder, CanExecuteRemoveFolder);
            ApplyChangesCommand = new ModelCommand(ExecuteApplyChanges, CanExecuteApplyChanges);

            _uiElement = new WatchFolderEditorViewControl();
        }

        /// <summary>
        /// Set the model object to this view object and initialize.
        /// </summary>
        public override IModel Model
        {
            get => base.Model;
            set
            {
                // Unhooks from the old model first, so a replaced model no longer reaches this
                // view's handler.
                if (Model != null)
                    Model.PropertyChanged -= OnWatchFolderModelPropertyChanged;

                base.Model = value;
                // The control reads the model as (DataContext as IView).Model, so DataContext must
                // be this view.
                _uiElement.DataContext = this;

                if (Model != null)
                    Model.PropertyChanged += OnWatchFolderModelPropertyChanged;
            }
        }

        private WatchFolderEditorModel WFModel => Model as WatchFolderEditorModel;

        public override void Shutdown()
        {
            base.Shutdown();

            // Without this, the model's event would keep a reference to the view after shutdown.
            if (Model != null)
                Model.PropertyChanged -= OnWatchFolderModelPropertyChanged;
        }

        private void OnWatchFolderModelPropertyChanged(
            object sender,
            System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Status":
                    // Any status other than None shows a message, and the control picks the text
                    // from the status.
                    if (WFModel.Status != WatchFolderEditorModel.Error.None)
                        _uiElement.ShowError();
                    break;
                case "HasUnsavedChanges":
                    (ApplyChangesCommand as ModelCommand)?.OnCanExecuteChanged();
                    break;
                default:
                    break;
            }
        }

        public UiWatchFolder SelectedFolder
        {
            get => _selectedFolder;
            set
            {
                // Only a real change raises the notification and re-queries RemoveFolderCommand,
                // which needs a selection.
                if (_selectedFolder != value)
                {
                    _selectedFolder = value;
                    OnPropertyChanged("SelectedFolder");
                    (RemoveFolderCommand as ModelCommand)?.OnCanExecuteChanged();
                }
            }
        }

        //
        // Commands
        //
        /// <summary>
        /// Add folder command.
        /// </summary>
        public ICommand AddFolderCommand { get; private set; }

        /// <summary>
        /// Remove folder command.
        /// </summary>
        public ICommand RemoveFolderCommand { get; private set; }

        /// <summary>
        /// Apply changes command.
        /// </summary>
        public ICommand ApplyChangesCommand { get; private set; }

        private void ExecuteAddFolder(object param)
        {
            FolderBrowserDialog folderSelectDialog = new FolderBrowserDialog();

            if (!string.IsNullOrEmpty(WFModel.StartDirectory))
                folderSelectDialog.SelectedPath = WFModel.StartDirectory;

            folderSelectDialog.Description = StringTranslator.GetString("Braveren.NGStudio.EditorComponents.WatchFolderEditor.SelectMediaFolder");
            DialogResult result = folderSelectDialog.ShowDialog();

            // A cancelled dialog, or a path the model refuses, adds nothing and leaves the start
            // directory as it was.
            if (result == DialogResult.OK && WFModel.CanAddFolder(folderSelectDialog.SelectedPath))
            {
                // Remembered so the next picker opens at the last added folder.
                WFModel.StartDirectory = folderSelectDialog.SelectedPath;
                // New folders watch all three media kinds, which ComboIndexMediaConverter shows as
                // index 3.
                var wf = new Braveren.TaltaNia.AssetWatcherService.WatchFolder
                {
                    Path = folderSelectDialog.SelectedPath,
                    Options = Braveren.TaltaNia.AssetWatcherService.FolderWatcherOptions.WatchPictureFiles
                              | Braveren.TaltaNia.AssetWatcherService.FolderWatcherOptions.WatchVideoFiles
                              | Braveren.TaltaNia.AssetWatcherService.FolderWatcherOptions.WatchAudioFiles
                };

                var uiWatchFolder = new UiWatchFolder(wf, WFModel);
                WFModel.Folders.Add(uiWatchFolder);
            }
        }

        private void ExecuteRemoveFolder(object param)
        {
            WFModel.Folders.Remove(SelectedFolder);
        }

        private bool CanExecuteRemoveFolder(object param)
        {
            return WFModel != null && (SelectedFolder != null);
        }

        private void ExecuteApplyChanges(object param)
        {
            WFModel.ApplyChanges();
        }

        private bool CanExecuteApplyChanges(object param)
        {
            return WFModel != null && WFModel.HasUnsavedChanges;
        }

        /// <summary>
        /// Return the PixieHelper service which provides license restriction functinality
        /// for both Web and Pinnacle.
        /// </summary>
        public IPixieHelper IsFeatureEnabled => _isFeatureEnabled ?? (_isFeatureEnabled = Braveren.AppFramework.PublicInterface.Get<IPixieHelper>());
    }
}
