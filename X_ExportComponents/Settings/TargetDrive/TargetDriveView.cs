/*
 * Hosts the target drive panel, bound to this view, and answers two TargetDriveModel requests. One
 * is the file to save to, answered with a save dialog. The other is whether to overwrite an
 * existing file, answered with a Yes/No error dialog that defaults to No. Both handlers run their
 * dialog synchronously on the control's dispatcher and write the answer into the event arguments,
 * which the raising code can read once the event returns. Initialize subscribes and Shutdown
 * unsubscribes.
 */
using System;
using System.Windows;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.LocalizationTools;
using Braveren.NGStudio.ElromexTools;
using Microsoft.Win32;

namespace Braveren.NGStudio.EditorComponents.Export.Settings.TargetDrive
{
    /// <summary>
    /// The target folder and drive of the export. It answers the target drive model's questions
    /// (the file to save to, whether to overwrite) with dialogs; they come from the export's
    /// thread and are shown on the view's.
    /// </summary>
    public class TargetDriveView : View, IViewEnableState
    {
        public const string ViewId = "TargetDriveView";

        private readonly TargetDriveControl _userControl = new TargetDriveControl();
        private bool _isViewEnabled = true;

        public override string ViewName
        {
            get { return ViewId; }
        }

        public override FrameworkElement UIElement
        {
            get { return _userControl; }
        }

        /// <summary>
        /// Cast to the TargetDriveModel class, which carries both events; null for any other model.
        /// </summary>
        public TargetDriveModel TargetDriveModel
        {
            get { return Model as TargetDriveModel; }
        }

        public override void Initialize(MVCInfo info)
        {
            _userControl.DataContext = this;
            TargetDriveModel.QuarySaveDialog += OnQuarySaveDialog;
            TargetDriveModel.FileAlreadyExist += OnFileAlreadyExist;
            base.Initialize(info);
        }

        public override void Shutdown()
        {
            TargetDriveModel.QuarySaveDialog -= OnQuarySaveDialog;
            TargetDriveModel.FileAlreadyExist -= OnFileAlreadyExist;
            base.Shutdown();
        }

        private void OnQuarySaveDialog(object sender, SaveDialogEventArgs args)
        {
            // Invoke, not BeginInvoke: the raising thread waits until Success and FileName are
            // filled in.
            _userControl.Dispatcher.Invoke((Action)(() =>
            {
                // OverwritePrompt makes the dialog itself confirm before an existing file is
                // chosen.
                SaveFileDialog dialog = new SaveFileDialog { Filter = args.Filter, InitialDirectory = args.DefaultFolder, OverwritePrompt = true };
                // ShowDialog returns a nullable bool; only an explicit true counts as success.
                // FileName is copied either way, so callers check Success first.
                args.Success = dialog.ShowDialog(Window.GetWindow(_userControl)) == true;
                args.FileName = dialog.FileName;
            }));
        }

        private void OnFileAlreadyExist(object sender, FileAlreadyExistEventArgs args)
        {
            _userControl.Dispatcher.Invoke((Action)(() =>
            {
                // The error handler is fetched from the application's service registry each time
                // the question is asked.
                IErrorHandler errorHandler = PublicInterface.Get<IErrorHandler>();
                // Only an explicit Yes allows overwriting; No, which is the default, or any other
                // response leaves Overwrite false.
                args.Overwrite = errorHandler.ReportModalError(Window.GetWindow(_userControl), "Export",
                    String.Format(LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export/FileAlreadyExistMessage"), args.FileName),
                    LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export/Information"),
                    ErrorModalOptions.YesNo, ErrorModalResponse.No) == ErrorModalResponse.Yes;
            }));
        }

        public bool IsViewEnabled
        {
            get { return _isViewEnabled; }
            set
            {
                if (value != _isViewEnabled)
                {
                    _isViewEnabled = value;
                    OnPropertyChanged("IsViewEnabled");
                }
            }
        }
    }
}
