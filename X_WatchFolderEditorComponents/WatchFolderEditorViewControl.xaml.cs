/*
 * Code-behind of the watch folder editor. It shows a modal progress window while the model removes
 * database items, asks whether to save changes, and shows error messages. It finds the model
 * through the view in its DataContext. While loaded, it listens for RemoveDbItemsStarting; the
 * progress window then follows Progress for as long as it is open and passes Cancel on to the
 * model.
 */
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.ElromexTools;
using System;
using System.Windows;
using System.Windows.Threading;

namespace Braveren.NGStudio.EditorComponents.WatchFolderEditor
{
    public partial class WatchFolderEditorViewControl
    {
        /// <summary>
        /// Null when DataContext is not an IView or when its model is not a WatchFolderEditorModel.
        /// </summary>
        private WatchFolderEditorModel WatchFolderModel => (DataContext as IView)?.Model as WatchFolderEditorModel;

        public WatchFolderEditorViewControl()
        {
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            WatchFolderModel.RemoveDbItemsStarting += OnModelRemoveDbItemsStarting;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            WatchFolderModel.RemoveDbItemsStarting -= OnModelRemoveDbItemsStarting;
        }

        private void OnModelRemoveDbItemsStarting(object sender, EventArgs e)
        {
            // BeginInvoke queues ShowProgress on the UI dispatcher and returns, so the code that
            // raised the event is not held up by the modal window.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(ShowProgress));
        }

        private void ShowProgress()
        {
            // The removal may have ended before the queued call runs; in that case no window is
            // shown.
            if (!WatchFolderModel.IsRemoveRunning)
                return;

            // Subscribed before ShowDialog, which blocks until the window closes, and removed
            // after it, so updates reach the window only while it is open.
            WatchFolderModel.Progress += OnRemoveProgress;

            _progressWindow = new ProgressWindow(
                StringTranslator.GetString("Braveren.NGStudio.EditorComponents.WatchFolderEditor.DeleteProgressCaption"),
                StringTranslator.GetString("Braveren.NGStudio.EditorComponents.WatchFolderEditor.DeleteProgressDescription"));

            _progressWindow.Cancel += OnProgressWindowCancel;
            _progressWindow.ShowDialog();
            _progressWindow.Cancel -= OnProgressWindowCancel;
            WatchFolderModel.Progress -= OnRemoveProgress;
        }

        private ProgressWindow _progressWindow;

        private void OnRemoveProgress(object sender, WatchFolderEditorProgressEventArgs e)
        {
            _progressWindow.Progress = e.Progress;
            _progressWindow.ProgressText = e.ProgressText;
        }

        private void OnProgressWindowCancel(object sender, System.EventArgs e)
        {
            WatchFolderModel.CancelRemoveDbItems();
        }

        public void AskToSaveChanges()
        {
            string caption = StringTranslator.GetString("Braveren.NGStudio.EditorComponents.WatchFolderEditor.WatchFolders");
            string msg = StringTranslator.GetString(
                "Braveren.NGStudio.EditorComponents.WatchFolderEditor.SaveChanges");
            // Only Yes applies the changes; No leaves them pending.
            if (BraverenMessageBox.Show(msg, caption, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                WatchFolderModel.ApplyChanges();
            }
         }

        /// <summary>
        /// Show an error message to inform about the problem which is stored
        /// in the Status of the model.
        ///</summary>
        public void ShowError()
        {
            string caption = StringTranslator.GetString("Braveren.NGStudio.EditorComponents.WatchFolderEditor.WatchFolders");

            if (WatchFolderModel.Status == WatchFolderEditorModel.Error.CantAddFolder)
            {
                string msg = StringTranslator.GetString("Braveren.NGStudio.EditorComponents.WatchFolderEditor.Cantadd");

                // The CantAddFolder text is a format string that takes ErrorDetail as its
                // argument.
                BraverenMessageBox.Show(string.Format(msg, WatchFolderModel.ErrorDetail), caption);
                return;
            }

            // Default - unknown error
            string unknown = StringTranslator.GetString("Braveren.NGStudio.EditorComponents.WatchFolderEditor.Unknownerror");
            // Any other status shows the generic text followed by the status name.
            BraverenMessageBox.Show(unknown + " " + WatchFolderModel.Status, caption);
        }
    }
}
