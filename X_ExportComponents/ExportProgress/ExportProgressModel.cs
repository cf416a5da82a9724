#region Using directives

using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.IO;
using Braveren.TaltaNia;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.AppFramework.WPF.Shell;
using Braveren.NGStudio.EditorComponents.Export.Tools;
using Braveren.LocalizationTools;

#endregion

namespace Braveren.NGStudio.EditorComponents.Export.ExportProgress
{
    //
    // Export progress model
    //
    public class ExportProgressModel : Model, IExportProgressModel
    {
        //
        // Data members
        //
        private string _progressStatus = string.Empty;
        /// <summary>
        /// Filled only from an update whose stage is WebUploaded, and never cleared here, so a
        /// later export keeps the previous link until a new upload reports one.
        /// </summary>
        private string _linkToUploadedFile = string.Empty;
        private IExportModel _exportModel = null;
        private ITransformerService _transformerService = null;
        /// <summary>
        /// Captured in the constructor, so the model must be created on the UI thread for the
        /// marshalled events below to reach it.
        /// </summary>
        private Dispatcher _dispatcher = null;

        /// <summary>
        /// Replaced only when an update carries a bitmap, and reset to null when the transformation
        /// finishes.
        /// </summary>
        private BitmapData _bitmapData; // The bits of currenly exported bitmap
        private double _progressValue;

        //
        // Constructor
        //
        public ExportProgressModel()
        {
            // Get transformerservice
            _transformerService = PublicInterface.Get<ITransformerService>();
            // The service is required from construction on, since Initialize and Shutdown use it
            // without checking.
            if (_transformerService == null)
            {
                throw new InvalidOperationException("Can not find transformer service");
            }

            // Get dispatcher
            _dispatcher = Dispatcher.CurrentDispatcher;
        }

        #region IModel Members

        public string Description
        {
            get { return "Export progress model"; }
        }

        #endregion

        #region Event members

        //
        // QueryLogin
        //
        public event EventHandler<QueryLoginEventArgs> QueryLogin;


        //
        // Displays the error in the proper UI thread
        //
        public event EventHandler<DisplayErrorEventArgs> DisplayError;


        //
        // Transformation finished
        //
        public event EventHandler<TransformationFinishedEventArgs> TransformationFinished;


        //
        // Query bitmap buffer
        //
        public event EventHandler<QueryBitmapBufferEventArgs> QueryBitmapBuffer;


        //
        // Replace a file in a robust way (for example when move is not possible due the file is locked by another process)
        //
        private bool ReplaceFile(string sourcePath, string destinationPath)
        {
            // First try to delete destination
            if (File.Exists(destinationPath))
            {
                // The shell delete is tried first; File.Delete is the fallback when it reports
                // failure, and a file still locked is reported as not replaced.
                if (!ShellAPI.DeleteFileOperation(destinationPath))
                {
                    try
                    {
                        File.Delete(destinationPath);
                    }
                    catch (Exception)
                    {
                        return false;
                    }
                }
            }

            // Then try to move source
            try
            {
                // After a failed move the result stays only at the source path.
                File.Move(sourcePath, destinationPath);
            }
            catch (Exception)	// When the move operation fails, report it
            {
                return false;
            }
            return true;
        }


        //
        // Transformation finished
        //
        private void OnTransformerServiceTransformationFinished(object sender, TransformationFinishedEventArgs e)
        {
            // Set default status
            ProgressStatus = string.Empty;
            // Reset before the file work so a stale percentage and preview are not shown once the
            // export has ended.
            ProgressValue = 0;
            BitmapData = null;

            // Get export type
            Guid exportType = _exportModel.ExportTypeSelectorModel.TargetType;

            // Web export is special, it needs to delete the old file even when it succeeds
            if (exportType == ExporterDefines.WebTargetGuid)
            {
                // This delete runs for web exports on success and failure alike.
                string destinationFilePath = _exportModel.ControlPanelModel.TargetFilePath;
                if (File.Exists(destinationFilePath))
                {
                    File.Delete(destinationFilePath);
                }
            }

            // File targets only: DVD and web exports leave nothing at the temporary path to move.
            if (e.IsSucceed)
            {
                // Set target path
                string destinationFilePath = _exportModel.ControlPanelModel.TargetFilePath;

                // Move temporary file to actual destination when exporting to file
                if (exportType != ExporterDefines.DvdTargetGuid && exportType != ExporterDefines.WebTargetGuid)
                {
                    // A file that could not be moved to its destination is reported as a failed export.
                    if (!ReplaceFile(_exportModel.ControlPanelModel.TempFilePath, destinationFilePath))
                    {
                        e = new TransformationFinishedEventArgs(false, e.TransformerID, e.NewDocumentID);
                    }
                }
            }
            else
            {
                // After failed transformation, try to delete the temporary source file
                string sourceFilePath = _exportModel.ControlPanelModel.TempFilePath;
                // Only failure removes the temporary file; on success it was moved away by
                // ReplaceFile.
                if (File.Exists(sourceFilePath))
                {
                    File.Delete(sourceFilePath);
                }
            }

            // Inform user interface
            _dispatcher.BeginInvoke(new ThreadStart(() =>
            {
                // BeginInvoke queues this without waiting, so handlers run on the UI thread after
                // the file work above is done.
                if (TransformationFinished != null)
                {
                    TransformationFinished(this, e);
                }
            }));
        }


        //
        // Update event
        //
        private void OnTransformerServiceUpdate(object sender, UpdateEventArgs e)
        {
            // Update progress bar
            if (e.Permille != uint.MaxValue)
            {
                // Per mille to percent with integer division, for example 537 becomes 53.
                // uint.MaxValue means the update carries no progress and leaves the bar unchanged.
                ProgressValue = e.Permille / 10;
            }

            // Update status bar for autonaming
            if (_exportModel.ControlPanelModel.EnableAutonaming && _transformerService.TargetType == ExporterDefines.FileTargetGuid)
            {
                // Get file name and extension only
                ProgressStatus = String.Format(LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export.ExportProgress.TextBlock.Status/Autonaming"), Path.GetFileName(_exportModel.ControlPanelModel.TargetFilePath), e.Text);
            }
            // Remember the uploaded file link for web export
            else if (e.Stage == UpdateEventArgs.UpdateEventArgsStage.UploadCompleted)
            {
                // The link is stored and the status text is left unchanged for this update.
                _linkToUploadedFile = e.Text;
            }
            // Update status bar for normal export
            else
            {
                ProgressStatus = String.Format(LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export.ExportProgress.TextBlock.Status"), e.Text);
            }

            // Set current bitmap
            if (e.BitmapData != null)
            {
                // A null bitmap keeps the previous preview frame.
                BitmapData = e.BitmapData;
            }
        }


        //
        // Error event
        //
        private void OnTransformerServiceDisplayError(object sender, DisplayErrorEventArgs e)
        {
            // Invoke blocks the caller until the UI-side handlers have seen the error.
            _dispatcher.Invoke(new Action(() =>
            {
                if (DisplayError != null)
                {
                    DisplayError(this, e);
                }
            }));
        }


        //
        // Login event
        //
        private void OnTransformerServiceQueryLogin(object sender, QueryLoginEventArgs e)
        {
            // If this is dynamic url login, handle it directly.
            if (e.IsULLogin)
            {
                // This branch runs on the caller's thread and raises QueryLogin without a null
                // check, so a handler must be attached when such a login arrives.
                ExportDebug.Write(ExportDebugLevel.Trace, "ExportProgressModel", string.Format("URL from UML: {0}", e.GetAccountURL));

                // Call Query login
                QueryLogin(this, e);
            }
            // Otherwise, run login in UI thread
            else
            {
                // Invoke blocks the service until the login dialog has returned.
                _dispatcher.Invoke(new Action(() =>
                {
                    // Get settings interface
                    ISettings iSettings = PublicInterface.Get<ISettings>();

                    // Read status
                    e.UserName = ExportUtils.UnprotectData(iSettings.ReadSettingString(_settingsTagPath, _settingsUserName, string.Empty));
                    // Stored values are protected; an empty setting is passed through unprotect as
                    // well.
                    e.Password = ExportUtils.UnprotectData(iSettings.ReadSettingString(_settingsTagPath, _settingsPassword, string.Empty));
                    // Both flags default to true for remember-me and false for keep-signed-in the
                    // first time round.
                    e.ShowRememberMe = iSettings.ReadSettingBool(_settingsTagPath, _settingsShowRememberMe, true);
                    e.ShowKeepMeSignedIn = iSettings.ReadSettingBool(_settingsTagPath, _settingsShowKeepMeSignedIn, false);

                    // Without a handler nothing is written back, so the stored credentials stay as
                    // they were.
                    if (QueryLogin != null)
                    {
                        // Call Query login
                        QueryLogin(this, e);

                        // Save state into opt file
                        if (!e.UserCancelled)
                        {
                            // User name is stored only when remember-me is ticked; otherwise the
                            // stored name is cleared.
                            if (e.ShowRememberMe)
                            {
                                iSettings.WriteSettingString(_settingsTagPath, _settingsUserName, ExportUtils.ProtectData(e.UserName));
                            }
                            else
                            {
                                iSettings.WriteSettingString(_settingsTagPath, _settingsUserName, string.Empty);
                            }
                            // Password is stored only when keep-signed-in is ticked; otherwise it
                            // is cleared.
                            if (e.ShowKeepMeSignedIn)
                            {
                                iSettings.WriteSettingString(_settingsTagPath, _settingsPassword, ExportUtils.ProtectData(e.Password));
                            }
                            else
                            {
                                iSettings.WriteSettingString(_settingsTagPath, _settingsPassword, string.Empty);
                            }
                            // Flags are saved after the credentials so the next dialog opens with
                            // the same choices.
                            iSettings.WriteSettingBool(_settingsTagPath, _settingsShowRememberMe, e.ShowRememberMe);
                            iSettings.WriteSettingBool(_settingsTagPath, _settingsShowKeepMeSignedIn, e.ShowKeepMeSignedIn);
                        }
                    }
                }));
            }
        }

        //
        // QueryBitmapBuffer
        //
        private void OnTransformerServiceQueryBitmapBuffer(object sender, QueryBitmapBufferEventArgs e)
        {
            // Fill buffer if there are handlers attached
            if (e.BitmapData != null && QueryBitmapBuffer != null)
            {
                // Handlers are asked to fill the buffer only when one is supplied.
                QueryBitmapBuffer(this, e);
            }
        }

        #endregion //Event members

        #region Properties

        //
        // Access to the transformation status
        //
        public string ProgressStatus
        {
            get
            {
                return _progressStatus;
            }
            set
            {
                // Raises change notification only on a real change, so repeated identical status
                // updates do not refresh bindings.
                if (value != _progressStatus)
                {
                    _progressStatus = value;

                    OnPropertyChanged("ProgressStatus");
                }
            }
        }


        //
        // Access to the transformation progress
        //
        public double ProgressValue
        {
            get
            {
                return _progressValue;
            }
            set
            {
                if (value != _progressValue)
                {
                    _progressValue = value;

                    OnPropertyChanged("ProgressValue");
                }
            }
        }


        //
        // Access to the intermediate export bitmap
        //
        public BitmapData BitmapData
        {
            get
            {
                return _bitmapData;
            }
            set
            {
                // Reference comparison decides whether a new frame is announced.
                if (_bitmapData != value)
                {
                    _bitmapData = value;

                    OnPropertyChanged("BitmapData");
                }
            }
        }


        //
        // Access to the uploaded file link
        //
        public string LinkToUploadedFile
        {
            get
            {
                return _linkToUploadedFile;
            }
        }

        #endregion //Properties

        #region Data members

        // For save password
        private string _settingsTagPath = "WebExport";
        private string _settingsUserName = "UserName";
        private string _settingsPassword = "Password";
        private string _settingsShowRememberMe = "ShowRememberMe";
        private string _settingsShowKeepMeSignedIn = "ShowKeepMeSignedIn";

        #endregion Data members

        #region Operations

        //
        // Initialize progress model
        //
        public override void Initialize(MVCInfo info)
        {
            // The root model must be the export model; TargetFilePath, TempFilePath and the target
            // type are read from it on every event.
            _exportModel = FindRootModel() as IExportModel;
            if (_exportModel == null)
            {
                throw new InvalidOperationException("Can not get export model");
            }

            // Subscribe to the transformer service events
            _transformerService.TransformationFinished += new EventHandler<TransformationFinishedEventArgs>(OnTransformerServiceTransformationFinished);
            // Handlers are attached before base initialization, so events may arrive while the
            // base is still initializing.
            _transformerService.Update += new EventHandler<UpdateEventArgs>(OnTransformerServiceUpdate);
            _transformerService.DisplayError += new EventHandler<DisplayErrorEventArgs>(OnTransformerServiceDisplayError);
            _transformerService.QueryLogin += new EventHandler<QueryLoginEventArgs>(OnTransformerServiceQueryLogin);
            _transformerService.QueryBitmapBuffer += new EventHandler<QueryBitmapBufferEventArgs>(OnTransformerServiceQueryBitmapBuffer);

            // Initialize base
            base.Initialize(info);
        }

        public override bool Shutdown()
        {
            // New delegates over the same method and instance compare equal, so these calls detach
            // the ones added in Initialize.
            _transformerService.TransformationFinished -= new EventHandler<TransformationFinishedEventArgs>(OnTransformerServiceTransformationFinished);
            _transformerService.Update -= new EventHandler<UpdateEventArgs>(OnTransformerServiceUpdate);
            _transformerService.DisplayError -= new EventHandler<DisplayErrorEventArgs>(OnTransformerServiceDisplayError);
            _transformerService.QueryLogin -= new EventHandler<QueryLoginEventArgs>(OnTransformerServiceQueryLogin);
            _transformerService.QueryBitmapBuffer -= new EventHandler<QueryBitmapBufferEventArgs>(OnTransformerServiceQueryBitmapBuffer);

            return base.Shutdown();
        }

        #endregion Operations
    }
}
