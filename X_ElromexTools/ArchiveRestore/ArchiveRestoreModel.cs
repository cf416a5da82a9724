/*
 * Runs a modal dialog that either packs a document into a bundle file or unpacks a bundle into the
 * restore folder named in the folder settings, with the work done on a BackgroundWorker.
 * CreateBundle and UnPackBundle set the mode and bundle path through Initialize. RunDialog then
 * shows the dialog bound to this model and starts the worker at once through the start command.
 * The archiver service reports back through its ProgressInfo and Overwrite events: they update the
 * bound properties, pass the cancel flag back to the service and ask the user about overwrites.
 * ButtonState goes from Start to Cancel while the work runs and to Ok when it ends, and
 * DialogResult closes the dialog.
 */
namespace Braveren.NGStudio.ElromexTools.ArchiveRestore
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Threading;

    using Api;
    using Api.Desktop;
    using AppFramework;
    using AppFramework.WPF;

    using TaltaNia;
    using StringTranslator = AppFramework.WPF.StringTranslator;
    using ICommand = System.Windows.Input.ICommand;


    public class ArchiveRestoreModel : Model, IAchiveRestoreModel
    {
        #region Fields

        private bool _isArchiveProcess;
        /// <summary>
        /// Runs WorkerDoWork off the UI thread; only DoWork is hooked permanently, and Initialize
        /// adds a short-lived RunWorkerCompleted handler to wait for it.
        /// </summary>
        private readonly BackgroundWorker _worker;
        private readonly IArchiverService _arciveRestoreService;
        /// <summary>
        /// Document handed to ArchiveProject and to HasMissingMedia; only CreateBundle assigns it,
        /// and it starts at zero.
        /// </summary>
        private uint _documentId;
        /// <summary>
        /// Set during unpacking to each reported file name that ends with the project extension, so
        /// the last such file wins; the out overload of UnPackBundle returns it.
        /// </summary>
        private string _projectFileName;
        private string _title;
        private string _destinationFile;
        /// <summary>
        /// Percent copied from the progress event args; Reset sets it to 0 and a successful run
        /// sets it to 100.
        /// </summary>
        private double _progressStep;
        private string _progressFileName;
        private string _progressFilePath;
        private string _successMessage;
        private string _errorMessage;
        private bool? _dialogResult;
        /// <summary>
        /// While true, unpacking overwrites existing files without asking; Reset clears it for each
        /// run.
        /// </summary>
        private bool _isOvrewriteAll;
        private ArchiveRestoreButtonState _buttonState;

        #endregion

        #region Ctors

        public ArchiveRestoreModel()
        {
            _startOkCancelCommand = new ModelCommand(StartOkCancelCommandExecute, StartOkCancelCommandCanExecute);
            _closeCommand = new ModelCommand(CloseCommandExecute, param => true);

            // The restore folder is read once here, and nothing else assigns ProjectOutputPath, so
            // this instance keeps that value.
            var folderSettingPanelModel = PublicInterface.Get<IFolderSettingsInspectorControlPanelModel>();
            ProjectOutputPath = folderSettingPanelModel.RestoreProjectFolder;

            _arciveRestoreService = PublicInterface.Get<IArchiverService>();
            // These handlers can be raised while StartProcess runs on the worker, which is why the
            // overwrite prompt is sent to the UI dispatcher.
            _arciveRestoreService.ProgressInfo += ArciveRestoreServiceProgressInfoChanged;
            _arciveRestoreService.Overwrite += ArciveRestoreServiceOverwrite;

            // Cancellation does not go through CancelAsync; it uses ToCancelProcess, which reaches
            // the service through the progress event args.
            _worker = new BackgroundWorker { WorkerSupportsCancellation = true, WorkerReportsProgress = true };
            _worker.DoWork += WorkerDoWork;
        }

        #endregion

        #region public API

        /// <summary>
        /// Returns true once the user presses the button in its Ok state, which both a successful
        /// and a failed run end in; a declined missing-media prompt, Cancel, Close or a null result
        /// give false.
        /// </summary>
        public bool CreateBundle(uint documentId, String outProjectBundleFileName)
        {
            _documentId = documentId;
            Initialize("", outProjectBundleFileName);

            return RunDialog() ?? false;
        }

        /// <summary>
        /// projectFile is read after the dialog has closed, so it holds the project file seen
        /// during that run, or the earlier value if none was reported.
        /// </summary>
        public bool UnPackBundle(String inProjectBundleFileName, out String projectFile)
        {
            var result = UnPackBundle(inProjectBundleFileName);
            projectFile = _projectFileName;

            return result;
        }

        public bool UnPackBundle(string inProjectBundleFileName)
        {
            // Here DestinationFile holds the bundle to read, not a file to write; the empty input
            // leaves ProjectPath unchanged.
            Initialize("", inProjectBundleFileName, false);

            return RunDialog() ?? false;
        }

        public string Description
        {
            get { return "Create/Unpack Bundle logic"; }
        }

        #endregion

        #region Public properties

        public string Title
        {
            get { return _title; }
            private set
            {
                // Each setter returns early on an equal value, so PropertyChanged fires only on a
                // real change; strings compare by value.
                if (_title == value) return;

                _title = value;
                OnPropertyChanged("Title");
            }
        }

        public string DestinationFile
        {
            get { return _destinationFile; }
            // Public so the view can edit it; Reset raises CanExecuteChanged after Initialize sets
            // it, so the start command sees the new value.
            set
            {
                if (_destinationFile == value) return;

                _destinationFile = value;
                OnPropertyChanged("DestinationFile");
            }
        }

        public double ProgressStep
        {
            get { return _progressStep; }
            private set
            {
                if (_progressStep == value) return;

                _progressStep = value;
                OnPropertyChanged("ProgressStep");
            }
        }

        public string ProgressFileName
        {
            get { return _progressFileName; }
            private set
            {
                if (_progressFileName == value) return;

                _progressFileName = value;
                OnPropertyChanged("ProgressFileName");
            }
        }

        public string ProgressFilePath
        {
            get { return _progressFilePath; }
            private set
            {
                if (_progressFilePath == value) return;

                _progressFilePath = value;
                OnPropertyChanged("ProgressFilePath");
            }
        }

        public string SuccessMessage
        {
            get { return _successMessage; }
            private set
            {
                if (_successMessage == value) return;

                _successMessage = value;
                OnPropertyChanged("SuccessMessage");
            }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            private set
            {
                if (_errorMessage == value) return;

                _errorMessage = value;
                OnPropertyChanged("ErrorMessage");
            }
        }

        public bool? DialogResult
        {
            get { return _dialogResult; }
            private set
            {
                if (_dialogResult == value) return;

                _dialogResult = value;
                OnPropertyChanged("DialogResult");
            }
        }

        #endregion

        #region Private properties

        /// <summary>
        /// Target folder of a restore, passed both as the output folder and as the third argument
        /// of RestoreProject.
        /// </summary>
        private string ProjectOutputPath { get; set; }

        private string ProjectPath { get; set; }

        /// <summary>
        /// Set by Cancel and Close, read by the progress handler and by StartProcess on the worker;
        /// Reset clears it.
        /// </summary>
        private bool ToCancelProcess { get; set; }

        public bool IsOvrewriteAll
        {
            get { return _isOvrewriteAll; }
            set
            {
                if (_isOvrewriteAll == value) return;

                _isOvrewriteAll = value;
                OnPropertyChanged("IsOvrewriteAll");
            }
        }

        public ArchiveRestoreButtonState ButtonState
        {
            get { return _buttonState; }
            private set
            {
                if (_buttonState == value) return;

                _buttonState = value;
                OnPropertyChanged("ButtonState");
            }
        }

        public bool IsArchiveProcess
        {
            get { return _isArchiveProcess; }
            private set
            {
                if (_isArchiveProcess == value) return;
                _isArchiveProcess = value;
                OnPropertyChanged("IsArchiveProcess");
            }
        }

        #endregion

        #region StartOkCancel command

        private readonly ICommand _startOkCancelCommand;
        public ICommand StartOkCancelCommand { get { return _startOkCancelCommand; } }

        /// <summary>
        /// One check covers all three button states: without a bundle path the button stays
        /// disabled.
        /// </summary>
        private bool StartOkCancelCommandCanExecute(object parameter)
        {
            return !String.IsNullOrEmpty(DestinationFile);
        }

        private void StartOkCancelCommandExecute(object parameter)
        {
            // RunDialog calls this with null right after Reset has set Start, so the worker begins
            // as the dialog opens.
            if (ButtonState == ArchiveRestoreButtonState.Start)
            {
                // RunWorkerAsync throws InvalidOperationException on a busy worker; Initialize
                // waits for the worker before Reset sets Start, so it is idle here.
                _worker.RunWorkerAsync();
                ButtonState = ArchiveRestoreButtonState.Cancel;
            }
            else if (ButtonState == ArchiveRestoreButtonState.Cancel)
            {
                // The cancel request reaches the service at its next progress event, while the
                // dialog closes at once with false; the worker may still be running afterwards.
                ToCancelProcess = true;
                DialogResult = false;
            }
            else if (ButtonState == ArchiveRestoreButtonState.Ok)
            {
                DialogResult = true;
            }
        }

        #endregion

        #region Close command

        private readonly ICommand _closeCommand;
        public ICommand CloseCommand { get { return _closeCommand; } }

        private void CloseCommandExecute(object parameter)
        {
            // Closing during a run also asks the service to stop; the dialog closes with false
            // either way.
            if (_worker.IsBusy)
            {
                ToCancelProcess = true;
            }

            DialogResult = false;
        }

        #endregion

        #region Functions

        private void Initialize(String inProjectFileName, String outProjectFileName, bool isArchive = true)
        {
            // A cancelled run still busy is waited for with its cancel flag set, so it ends before
            // this run resets the state and starts the worker again.
            while (_worker.IsBusy)
            {
                // PushFrame pumps dispatcher messages here until the completed handler clears
                // Continue; the handler is then removed so handlers do not pile up on the shared
                // worker.
                var frame = new DispatcherFrame();
                RunWorkerCompletedEventHandler ended = (sender, e) => frame.Continue = false;
                _worker.RunWorkerCompleted += ended;
                Dispatcher.PushFrame(frame);
                _worker.RunWorkerCompleted -= ended;
            }

            IsArchiveProcess = isArchive;
            // The pack title uses only the file part of the bundle path, e.g. a path ending in
            // \x.bundle gives x.bundle.
            Title = isArchive
                ? String.Format(StringTranslator.GetString("ElromexTools.ProjectBundle.PackTitle"), Path.GetFileName(outProjectFileName))
                : StringTranslator.GetString("ElromexTools.ProjectBundle.UnPackTitle");

            if (!String.IsNullOrEmpty(inProjectFileName))
            {
                ProjectPath = inProjectFileName;
            }

            if (!String.IsNullOrEmpty(outProjectFileName))
            {
                DestinationFile = outProjectFileName;
            }

            // Reset comes last so each run starts with cleared progress, messages and flags and
            // with ButtonState set to Start, as RunDialog needs.
            Reset();
        }

        private bool? RunDialog()
        {
            // Answering No to the missing-media prompt returns false without showing the dialog.
            if (_arciveRestoreService.HasMissingMedia(_documentId))
            {
                if (BraverenMessageBox.Show(Application.Current.MainWindow, String.Format(StringTranslator.GetString("ElromexTools.ProjectBundle.MissingMediaNotificationText")),
                                        StringTranslator.GetString("ElromexTools.ProjectBundle.MissingMediaNotificationCaption"),
                                        MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.No)
                {
                    return false;
                }
            }


            var dlg = new ArchiveRestoreDialog { Owner = BraverenMessageBox.GetActiveWindow() };

            // The dialog binds to this model for the time ShowDialog blocks; the binding is
            // cleared afterwards so the closed dialog no longer points at the model.
            dlg.SetBinding(FrameworkElement.DataContextProperty, new Binding {
                Source = this
            });
            StartOkCancelCommandExecute(null);
            dlg.ShowDialog();
            dlg.ClearValue(FrameworkElement.DataContextProperty);

            // DialogResult is null if the window closed without a result; the public methods turn
            // that into false.
            return dlg.DialogResult;
        }

        private void Reset()
        {
            ProgressStep = 0;
            ProgressFilePath = "";
            ProgressFileName = "";
            SuccessMessage = "";
            ErrorMessage = "";
            ToCancelProcess = false;
            IsOvrewriteAll = false;
            ButtonState = ArchiveRestoreButtonState.Start;
            // The field is cleared without raising PropertyChanged, so the next assignment of true
            // or false passes the equality check and notifies.
            _dialogResult = null;

            ((ModelCommand)_startOkCancelCommand).OnCanExecuteChanged();
        }

        #endregion

        #region Events

        private void ArciveRestoreServiceOverwrite(object sender, FileOverwriteEventArgs e)
        {
            if (IsArchiveProcess)
            {
                // Packing always overwrites existing targets without asking.
                e.Overwrite = true;
            }
            else
            {
                String message = String.Format(StringTranslator.GetString("ElromexTools.ProjectBundle.Overwrite"), e.FileName);
                if (IsOvrewriteAll)
                {
                    e.Overwrite = IsOvrewriteAll;
                }
                else
                {
                    // Invoke blocks the caller until the user answers, so the service reads
                    // e.Overwrite only after the choice; Send priority runs the prompt ahead of
                    // queued work, and No is the default button.
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Send, (Action)(() =>
                        {
                            e.Overwrite = BraverenMessageBox.Show(message,
                                Title,
                                MessageBoxButton.YesNo,
                                MessageBoxImage.Question,
                                MessageBoxResult.No) == MessageBoxResult.Yes;
                        }));
                }
            }
        }

        private void ArciveRestoreServiceProgressInfoChanged(object sender, ArchiverProgressEventArgs e)
        {
            // Only unpacking records a project file, matched by extension without regard to case.
            if (!IsArchiveProcess && e.FileName.EndsWith(ProjectFileTypes.ProjectExt, StringComparison.InvariantCultureIgnoreCase))
            {
                _projectFileName = e.FileName;
            }

            // For a reported file such as C:\out\a\b.ext this gives the path C:\out\a and the name
            // \b.ext.
            ProgressFilePath = Path.GetDirectoryName(e.FileName);
            ProgressFileName = @"\" + Path.GetFileName(e.FileName);
            ProgressStep = e.Percent;
            // The service receives the cancel request through this flag on every progress event.
            e.Cancel = ToCancelProcess;
        }

        /// <summary>
        /// An exception of the process is shown as the unknown error, with the Ok state, as
        /// StartProcess shows a failure.
        /// </summary>
        private void WorkerDoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                StartProcess();
            }
            catch (Exception)
            {
                ErrorMessage = Application.Current.Resources["ARError_UnknownError"] as string;
                ButtonState = ArchiveRestoreButtonState.Ok;
            }
        }

        private void StartProcess()
        {
            bool result = false;

            // An empty bundle path leaves result false, so the run goes down the failure path.
            if (!String.IsNullOrEmpty(DestinationFile))
            {
                if (IsArchiveProcess)
                {
                    result = _arciveRestoreService.ArchiveProject(_documentId, DestinationFile);
                }
                else
                {
                    // The restore folder is created when it is missing, before the service writes
                    // into it.
                    if (!Directory.Exists(ProjectOutputPath))
                    {
                        Directory.CreateDirectory(ProjectOutputPath);
                    }
                    result = _arciveRestoreService.RestoreProject(DestinationFile, ProjectOutputPath, ProjectOutputPath);
                }
            }

            if (result)
            {
                // A successful run forces the bar to 100 whatever the last reported percent was.
                ProgressStep = 100;
                ButtonState = ArchiveRestoreButtonState.Ok;
                if (IsArchiveProcess)
                {
                    SuccessMessage = Application.Current.Resources["AE_Package_Success"] as string;
                }
                else
                {
                    SuccessMessage = Application.Current.Resources["AE_Unpackage_Success"] as string;
                }
            }
            else
            {
                if (ToCancelProcess)
                {
                    // A cancelled run first resets the state on the UI thread and waits for it;
                    // the mapping below still runs, so the run still ends in the Ok state with an
                    // error message.
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Send, (Action) (Reset));
                }

                string errorKey;
                // A description starting with an underscore maps to the internal error; any other
                // description, e.g. Foo, gives the key ARError_Foo. A null description throws
                // here, and WorkerDoWork then shows the unknown error.
                if (_arciveRestoreService.ErrorDescription.StartsWith("_"))
                {
                    errorKey = "ARError_InternalError";
                }
                else
                {
                    errorKey = "ARError_" + _arciveRestoreService.ErrorDescription;
                }

                // Keys missing from the application resources fall back to the unknown error text.
                if (!Application.Current.Resources.Contains(errorKey))
                {
                    errorKey = "ARError_UnknownError";
                }

                ErrorMessage = Application.Current.Resources[errorKey] as string;

                ButtonState = ArchiveRestoreButtonState.Ok;
                // The failed pack title is formatted with the bundle file name through the
                // translator; the failed unpack title comes from the application resources.
                Title = IsArchiveProcess
                    ? String.Format(StringTranslator.GetString("ElromexTools.ProjectBundle.PackTitle_Fail"), Path.GetFileName(DestinationFile))
                    : Application.Current.Resources["ElromexTools.ProjectBundle.UnPackTitle_Fail"] as string;
            }
        }

        #endregion
    }
}
