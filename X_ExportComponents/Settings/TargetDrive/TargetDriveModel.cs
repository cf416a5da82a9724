/*
 * Tracks the export destination and the space left on its drive, and answers the transformer
 * service's requests for output folders and paths. Initialize resolves the error handler, control
 * panel, root export model and state manager, and throws when any is missing. It then subscribes
 * to the service's query events and to document changes, computes the drive figures, and starts a
 * two-second timer that recomputes them. The target directory is not stored here but read and
 * written through ExportUtils on the export file stream and control panel. Cancelling a dialog or
 * hitting a locked file stops the export through the state manager, and Shutdown detaches the
 * handlers and stops the timer.
 */
using System;
using System.CodeDom.Compiler;
using System.Globalization;
using System.IO;
using System.Timers;
using System.Windows.Threading;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.LocalizationTools;
using Braveren.NGStudio.EditorComponents.Export.ExportControlPanel;
using Braveren.NGStudio.EditorComponents.Export.Tools;
using Braveren.TaltaNia;
using Timer = System.Timers.Timer;

namespace Braveren.NGStudio.EditorComponents.Export.Settings.TargetDrive
{
    public class TargetDriveModel : Model, ITargetDriveModel
    {
        /// <summary>
        /// Cap on the space NoSpace demands: it is set only when free space is below the smaller of
        /// ExportedSize and this limit.
        /// </summary>
        public const long NoSpaceLimit = 1024 * 1024 * 200; // 200 MB ~ 1h
        /// <summary>
        /// Serializes CalculateProgress between the timer's pool thread and calls made from
        /// Initialize and document changes.
        /// </summary>
        readonly object _syncObj = new object();
        /// <summary>
        /// Compared with the current transformer's Operator; on a match the final target path is
        /// handed to the transformer instead of a temp path.
        /// </summary>
        readonly Guid ImageListGuid = new Guid("403076939660440c8aa17bb0633a0296");

        IErrorHandler _errorHandler;
        IExportControlPanelModel _controlPanel;
        readonly Braveren.TaltaNia.ITransformerService _transformerService;
        IExportModel _exportModel;
        IExportStateManager _exportStateManager;
        bool _lowDiscSpace;
        bool _noSpace;
        bool _allowAutonaming;
        bool _showEstimatedSize;
        string _destinationCaption;
        bool _isCloudExport;
        long _usedSize;
        long _exportedSize;
        long _totalSize;

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so the periodic drive checks
        /// run off the creating thread.
        /// </summary>
        readonly Timer _timer = new Timer();
        /// <summary>
        /// Captured at construction, so it belongs to the thread that created the model; modal
        /// errors raised from QueryFilePath are marshalled onto it.
        /// </summary>
        readonly System.Windows.Threading.Dispatcher _dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

        public TargetDriveModel()
        {
            // The service is resolved in the constructor, not in Initialize; construction throws
            // when it is not registered.
            var transformerService = AppFramework.PublicInterface.Get<ITransformerService>();
            if (transformerService == null)
            {
                throw new InvalidOperationException("Can not find transformer service");
            }
            _transformerService = transformerService;
        }

        public bool NoSpace
        {
            get { return _noSpace; }
            // Set only by CalculateProgress; NoSpace is raised only on a real change, so the
            // two-second polling does not spam notifications.
            private set
            {
                if (value == NoSpace)
                {
                    return;
                }
                _noSpace = value;
                OnPropertyChanged("NoSpace");
            }
        }

        public bool LowDiscSpace
        {
            get { return _lowDiscSpace; }
            private set
            {
                if (value == LowDiscSpace)
                {
                    return;
                }
                _lowDiscSpace = value;
                OnPropertyChanged("LowDiscSpace");
            }
        }

        public bool ShowEstimatedSize
        {
            get { return _showEstimatedSize; }
            set
            {
                if (_showEstimatedSize == value)
                {
                    return;
                }
                _showEstimatedSize = value;
                OnPropertyChanged("ShowEstimatedSize");
            }
        }

        public bool AllowAutonaming
        {
            get { return _allowAutonaming; }
            set
            {
                if (_allowAutonaming == value)
                {
                    return;
                }
                _allowAutonaming = value;
                OnPropertyChanged("AllowAutonaming");
            }
        }

        /// <summary>
        /// No backing field: the value lives on the control panel. Automatic naming needs both this
        /// and AllowAutonaming to be true.
        /// </summary>
        public bool EnableAutonaming
        {
            get
            {
                return _controlPanel.EnableAutonaming;
            }
            set
            {
                if (_controlPanel.EnableAutonaming == value)
                {
                    return;
                }
                _controlPanel.EnableAutonaming = value;
                OnPropertyChanged("EnableAutonaming");
            }
        }

        /// <summary>
        /// The value is read from and written to the export file stream and control panel through
        /// ExportUtils, so the property works only after Initialize has set both. The setter
        /// compares first, so an equal value raises no notification.
        /// </summary>
        public string CurrentDirectory
        {
            get
            {
                return Tools.ExportUtils.GetTargetDirectory(_exportModel.ExportFileStream, _controlPanel);
            }
            set
            {
                if (CurrentDirectory == value)
                {
                    return;
                }
                Tools.ExportUtils.SetTargetDirectory(_exportModel.ExportFileStream, _controlPanel, value);
                OnPropertyChanged("CurrentDirectory");
            }
        }

        public long UsedSize
        {
            get { return _usedSize; }
            set
            {
                if ((_usedSize != value))
                {
                    _usedSize = value;
                    OnPropertyChanged("UsedSize");
                }
            }
        }


        public long ExportedSize
        {
            get { return _exportedSize; }
            set
            {
                if (_exportedSize != value)
                {
                    _exportedSize = value;
                    OnPropertyChanged("ExportedSize");
                }
            }
        }

        public long TotalSize
        {
            get { return _totalSize; }
            set
            {
                if (_totalSize != value)
                {
                    _totalSize = value;
                    OnPropertyChanged("TotalSize");
                }
            }
        }

        public string DestinationCaption
        {
            get { return _destinationCaption; }
            set
            {
                if (_destinationCaption == value)
                {
                    return;
                }
                _destinationCaption = value;
                OnPropertyChanged("DestinationCaption");
            }
        }

        public bool IsCloudExport
        {
            get { return _isCloudExport; }
            set
            {
                if (_isCloudExport == value)
                {
                    return;
                }
                _isCloudExport = value;
                OnPropertyChanged("IsCloudExport");
            }
        }

        public string Description
        {
            get { return "Target drive model"; }
        }

        #region IModel Members

        /// <summary>
        /// Each dependency lookup throws InvalidOperationException when it fails, so an incomplete
        /// model tree stops initialization.
        /// </summary>
        public override void Initialize(MVCInfo info)
        {
            _errorHandler = PublicInterface.Get<IErrorHandler>();

            if (_errorHandler == null)
            {
                throw new InvalidOperationException("IErrorHandler implementation is not found");
            }

            _controlPanel = FindRootModel().FindModel(typeof(ExportControlPanel.ExportControlPanelModel), false) as IExportControlPanelModel;

            if (_controlPanel == null)
            {
                throw new InvalidOperationException("Can not get Control Panel");
            }

            // The root model itself has to implement IExportModel; its ExportFormatModel,
            // ProjectName and ExportFileStream are used later.
            _exportModel = FindRootModel() as IExportModel;

            if (_exportModel != null)
            {
                _exportModel.ExportDocumentChanged += OnExportModelExportDocumentChanged;
            }
            else
            {
                throw new InvalidOperationException("Can not get Export  model");
            }

            _exportStateManager = _exportModel.ExportStateManager;
            if (_exportStateManager == null)
            {
                throw new InvalidOperationException("Can not get export state manager");
            }

            // From here the service may call back into this model to ask for folders and paths.
            _transformerService.QueryFilename += OnTransformerServiceQueryFilename;
            _transformerService.QueryFolder += OnTransformerServiceQueryFolder;
            _transformerService.QueryPathname += OntransformerServiceQueryPathname;

            // Runs once before the timer starts, so the size flags have values straight away; it
            // returns early while no directory is set.
            CalculateProgress();

            // Interval in milliseconds, so the drive figures refresh every two seconds.
            _timer.Interval = 2000;
            _timer.Elapsed += OnTimerElapsed;
            _timer.Start();
            
            base.Initialize(info);
          
        }

        /// <summary>
        /// Undoes every subscription made in Initialize and stops polling before the base shutdown.
        /// </summary>
        public override bool Shutdown()
        {
            _exportModel.ExportDocumentChanged -= OnExportModelExportDocumentChanged;
            _transformerService.QueryFilename -= OnTransformerServiceQueryFilename;
            _transformerService.QueryFolder -= OnTransformerServiceQueryFolder;
            _transformerService.QueryPathname -= OntransformerServiceQueryPathname;

            _timer.Elapsed -= OnTimerElapsed;
            _timer.Stop();

            return base.Shutdown();
        }
       
      
        private void OnExportModelExportDocumentChanged(object sender, EventArgs e)
        {   
            if (IsCloudExport)
            {
                // For cloud exports the caption gets the current transformer's name appended after
                // a colon.
                DestinationCaption = string.Format("{0}: {1}", LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export.TargetDrive/DestinationCaption"), _transformerService.CurrentTransformerTypeDescription.name);
            }
            else
            {
                DestinationCaption = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export.TargetDrive/DestinationCaption");
            }
            
            // The getter reads from the export model's file stream, so a new document can change
            // the directory without the setter running; the notification is raised by hand.
            OnPropertyChanged("CurrentDirectory");

            // Essence and container estimates are added, and a missing estimate counts as 0. For
            // example, 400 MB of essence plus 5 MB of container gives an ExportedSize of 405 MB.
            var esEstimation = _transformerService.EstimateDiskSpace(DiscSpaceEstimationType.discSpaceType_EssenceData);
            long estimatedEssenceDataSize = (esEstimation != null) ? (long)esEstimation.SpaceNeeded : 0;

            var estimationContainer = _transformerService.EstimateDiskSpace(DiscSpaceEstimationType.discSpaceType_ContainerData);
            long estimatedContainerDataSize = (estimationContainer != null) ? (long)estimationContainer.SpaceNeeded : 0;

            ExportedSize = estimatedEssenceDataSize + estimatedContainerDataSize;


            // Recomputes LowDiscSpace and NoSpace against the new estimate.
            CalculateProgress();
        }

        #endregion
        #region Public methods
        public delegate void SaveDialogEventHandler(object sender, SaveDialogEventArgs args);

        /// <summary>
        /// Raised in the manual branch of QueryFilePath; the handler fills in Success and FileName.
        /// </summary>
        public event SaveDialogEventHandler QuarySaveDialog;

        public delegate void FileAlreadyExistEventHandler(object sender, FileAlreadyExistEventArgs args);

        /// <summary>
        /// Lets a handler decide, through Overwrite, whether an existing file with the project name
        /// is replaced or renamed.
        /// </summary>
        public event FileAlreadyExistEventHandler FileAlreadyExist;

        public delegate void FolderRequestEventHandler(object sender, Braveren.TaltaNia.QueryFolderEventArgs args);

        /// <summary>
        /// Lets a handler replace the proposed Folder, or set it to null to cancel the export.
        /// </summary>
        public event FolderRequestEventHandler QuaryFolder;

        #endregion
        #region Private Methods

        /// <summary>
        /// Leaves all figures unchanged when the directory is empty, when DriveInfo rejects the
        /// path with ArgumentException, or when the drive is not ready.
        /// </summary>
        private void CalculateProgress()
        {
            lock (_syncObj)
            {
                if (string.IsNullOrEmpty(CurrentDirectory)) return;

                DriveInfo driveInfo;
                try
                {
                    driveInfo = new DriveInfo(CurrentDirectory);
                }
                catch (ArgumentException)
                {
                    return;
                }

                if (driveInfo != null && driveInfo.IsReady)
                {
                    // TotalFreeSpace counts all free bytes on the volume, not just the amount
                    // available to the current user.
                    UsedSize = driveInfo.TotalSize - driveInfo.TotalFreeSpace;
                    TotalSize = driveInfo.TotalSize;
                    // Example: with 500 MB estimated and 300 MB free, LowDiscSpace is true.
                    // NoSpace compares min(500 MB, 200 MB) = 200 MB with 300 MB free, so it stays
                    // false.
                    LowDiscSpace = ExportedSize > driveInfo.TotalFreeSpace;
                    NoSpace = (ExportedSize < NoSpaceLimit ? ExportedSize : NoSpaceLimit) > driveInfo.TotalFreeSpace;
                }
            }
        }


        #region Event Handling

        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // The timer is disabled while working, so a slow drive query cannot overlap the next
            // tick. Any exception is swallowed, and finally turns polling back on.
            _timer.Enabled = false;

            try
            {
                CalculateProgress();
            }
            catch
            {
            }
            finally
            {
                _timer.Enabled = true;
            }
        }

        private void OntransformerServiceQueryPathname(object sender, QueryPathnameEventArgs e)
        {
            // The returned path can be null when the user cancels or the file is locked; the
            // export has then already been stopped.
            e.PathName = QueryFilePath(e.DefaultName, e.DefaultExtension);
        }

        private void OnTransformerServiceQueryFolder(object sender, QueryFolderEventArgs e)
        {
            // With automatic naming the current directory is offered only if it exists; otherwise
            // e.Folder keeps whatever the service supplied.
            if (_controlPanel.EnableAutonaming && _allowAutonaming)
            {
                if (Directory.Exists(CurrentDirectory))
                {
                    e.Folder = CurrentDirectory;
                }
            }
            else
            {
                e.Folder = CurrentDirectory;

                // The handler receives the current directory as a default and may replace it or
                // clear it.
                if (QuaryFolder != null)
                {
                    QuaryFolder(this, e);
                }

                if (e.Folder == null)
                {
                    // A null folder means the request was cancelled: the export is stopped, and
                    // LastExportResult is left untouched.
                    _exportStateManager.Stop();
                    return;
                }

                try
                {
                    // Any existing folder at the chosen path is deleted with its contents before
                    // export; failures to delete are ignored.
                    if (Directory.Exists(e.Folder))
                    {
                        Directory.Delete(e.Folder, true);
                    }
                }
                catch (Exception)
                {
                }

                var exportModel = ParentModel as IExportModel;
                // When the chosen folder's last segment equals the export model's ExportDirectory,
                // its parent is stored instead. For example, "D:\Out\X" with ExportDirectory "X"
                // stores "D:\Out".
                if (exportModel != null && Path.GetFileName(e.Folder) == exportModel.ExportDirectory)
                {
                    CurrentDirectory = Path.GetDirectoryName(e.Folder);
                }
                else
                {
                    CurrentDirectory = e.Folder;
                }
            }


            // Reached in both branches except on cancel, so the control panel records a folder
            // result.
            _controlPanel.LastExportResult = ExportResult.Folder;
        }

        private void OnTransformerServiceQueryFilename(object sender, QueryFilenameEventArgs e)
        {
            throw new InvalidOperationException("This method is not implemented");
        }


        /// <summary>
        /// Picks the output path handed to the transformer. Automatic naming applies when both
        /// autonaming flags are set or the export goes to the cloud; otherwise the user picks a
        /// file through QuarySaveDialog. The target and temp paths are stored on the control panel,
        /// and the return value is whichever one the transformer writes to.
        /// </summary>
        private string QueryFilePath(string defaultName, string defaultExtention)
        {
            string result = null;

            // Read once up front because both branches compare it with ImageListGuid.
            var currentTransformer = _exportModel.ExportFormatModel.GetTransformer().Operator;

            if ((_controlPanel.EnableAutonaming && _allowAutonaming) || IsCloudExport)
            {
                // Trailing backslashes are trimmed before one is joined, e.g.
                // "D:\Videos\" + "Clip" + ".mp4" gives "D:\Videos\Clip.mp4".
                var defaultFilePath = string.Format(CultureInfo.InvariantCulture, "{0}\\{1}{2}", CurrentDirectory.TrimEnd('\\'), IsCloudExport ? defaultName : _exportModel.ProjectName, defaultExtention);
                if (File.Exists(defaultFilePath))
                {
                    // Cloud exports always rename a clashing file. Local exports rename it unless
                    // a FileAlreadyExist handler sets Overwrite.
                    if (IsCloudExport)
                    {
                        defaultFilePath = FileUtil.AutonameFile(defaultFilePath, "({0})");
                    }
                    else
                    {
                        var args = new FileAlreadyExistEventArgs(Path.GetFileName(defaultFilePath));

                        if (FileAlreadyExist != null)
                        {
                            FileAlreadyExist(this, args);
                        }

                        if (args.Overwrite == false)
                        {
                            defaultFilePath = FileUtil.AutonameFile(defaultFilePath, "({0})");
                        }
                    }
                }

                if (!ExportUtils.IsFileLocked(defaultFilePath))
                {
                    _controlPanel.LastExportResult = ExportResult.File;

                    var extension = Path.GetExtension(defaultFilePath);
                    // The temp name is generated in the target directory with the target's
                    // extension.
                    _controlPanel.TempFilePath = FileUtil.GetRandomName(CurrentDirectory, extension);
                    _controlPanel.TargetFilePath = defaultFilePath;

                    // Cloud exports and the image-list transformer write straight to the target;
                    // everything else writes to the temp path.
                    if (IsCloudExport || currentTransformer == ImageListGuid)
                    {
                        result = _controlPanel.TargetFilePath;
                    }
                    else
                    {
                        result = _controlPanel.TempFilePath;
                    }

                }
                else
                {
                    // Invoke is synchronous, so the error has been shown and the export stopped
                    // before the method returns null.
                    _dispatcher.Invoke((Action)(() =>
                    {
                        var fileName = Path.GetFileName(defaultFilePath);

                        _errorHandler.ReportModalError(null,
                            "Export",
                            string.Format(LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export/FileLockedMessage"), fileName),
                           LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export/Information"));

                        _exportStateManager.Stop();

                    }));
                }
            }
            else
            {

                bool repeateDialog = false;

                // The filter repeats the extension, so ".mp4" gives ".mp4|*.mp4".
                SaveDialogEventArgs args = new SaveDialogEventArgs
                                               {
                                                   Filter = string.Format("{0}|*{0}", defaultExtention),
                                                   DefaultFolder = CurrentDirectory
                                               };
                do
                {
                    repeateDialog = false;
                    // Success is reset on every pass, so a result from an earlier pass cannot be
                    // reused after a retry.
                    args.Success = false;

                    if (QuarySaveDialog != null)
                    {
                        QuarySaveDialog(this, args);
                    }

                    if (args.Success)
                    {
                        if (!ExportUtils.IsFileLocked(args.FileName))
                        {
                            _controlPanel.LastExportResult = ExportResult.File;
                            _controlPanel.TargetFilePath = args.FileName;
                            // Moving CurrentDirectory to the chosen file's folder puts the temp
                            // file beside the target and makes that folder the next default.
                            CurrentDirectory = Path.GetDirectoryName(args.FileName);

                            var extension = Path.GetExtension(args.FileName);
                            _controlPanel.TempFilePath = FileUtil.GetRandomName(CurrentDirectory, extension);

                            // The image-list transformer and ".iso" targets, compared without
                            // regard to case, are written directly; other outputs go to the temp
                            // path.
                            if (currentTransformer == ImageListGuid || extension.Equals(".iso", StringComparison.OrdinalIgnoreCase))
                            {
                                result = _controlPanel.TargetFilePath;
                            }
                            else
                            {
                                result = _controlPanel.TempFilePath;
                            }



                        }
                        else
                        {

                            // Invoke blocks until the user answers, so repeateDialog is set before
                            // the loop condition is checked. Retry reopens the dialog, and
                            // anything else stops the export.
                            _dispatcher.Invoke((Action)(() =>
                            {
                                var fileName = Path.GetFileName(args.FileName);

                                var response = _errorHandler.ReportModalError(
                                    null,
                                    "Export",
                                    string.Format(LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export/ChangeFilename"), fileName),
                                    LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export/Information"),
                                    ErrorModalOptions.RetryCancel,
                                    ErrorModalResponse.Retry);

                                if (response == ErrorModalResponse.Retry)
                                {
                                    repeateDialog = true;
                                }
                                else
                                {
                                    _exportStateManager.Stop();
                                }

                            }));
                        }

                    }
                    else
                    {
                        // A dialog that was not confirmed, or no subscribed handler at all, stops
                        // the export.
                        _exportStateManager.Stop();
                    }

                } while (repeateDialog);
            }


            // Null whenever no usable path was chosen.
            return result;
        }
        #endregion
        #endregion
    }
}
