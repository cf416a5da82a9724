/*
 * Runs the export panel: it hosts the nested format, preview, progress and destination views, and
 * exposes the commands that the export control binds to. Each command reads the export model, runs
 * StartValidation, applies operator interpolation settings and then starts or stops the shared
 * export state manager. State changes come back through the manager's PropertyChanged event and
 * are marshalled to the UI dispatcher, which relabels, enables and shows or hides the buttons. For
 * web targets, the progress model's QueryLogin blocks its caller while the embedded browser walks
 * the account pages, until navigation reaches a finishing or cancelling path. Initialize must run
 * before any command or handler, because it fills the model fields they use, and Shutdown detaches
 * the handlers that Initialize attached.
 */
namespace Braveren.NGStudio.EditorComponents.Export
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Interop;

    using mshtml;
    using ICommand = System.Windows.Input.ICommand;

    using Braveren.AppFramework;
    using Braveren.AppFramework.WPF;
    using Braveren.LocalizationTools;
    using Braveren.TaltaNia;
    using Braveren.NGStudio.EditorComponents.Export.Controls;
    using Braveren.NGStudio.EditorComponents.Export.ExportDVD;
    using Braveren.NGStudio.EditorComponents.Export.ExportProgress;
    using Braveren.NGStudio.EditorComponents.Export.ExportTypeSelector;
    using Braveren.NGStudio.EditorComponents.Export.Settings.ExportFormat;
    using Braveren.NGStudio.EditorComponents.Export.Settings.TargetDrive;
    using Braveren.NGStudio.EditorComponents.Export.Tools;
    using Braveren.NGStudio.EditorComponents.Export.VideoPreview;
    using Braveren.NGStudio.ElromexTools;

    /// <summary>
    /// View for the export editor that also implements IViewEnableState, so the state-change
    /// handler can enable or disable it together with its sibling views.
    /// </summary>
    public class ExportView : View, IViewEnableState
    {
        #region Fields

        /// <summary>
        /// Preset id passed to ExportFormatModel.SetPreset when the user picks automatic adjustment
        /// in the DVD not-enough-space dialog.
        /// </summary>
        private const Int32 AUTO_VIDEO_PRESE_ID = 501;
        /// <summary>
        /// Shortest accepted preview duration, compared against the transport Duration after a cast
        /// to MTime; the validation message shows this number followed by the localized seconds
        /// suffix.
        /// </summary>
        private const Int32 MinimalExportDuration = 1;
        /// <summary>
        /// Operator id for the interpolation action that receives the project name before a web
        /// upload starts.
        /// </summary>
        private const Int32 TitleNameID = 500;

        private ExportControl _userControl;
        private IExportStateManager _exportStateManager;
        private IExportTypeSelectorModel _exportTypeSelectorModel;
        private ITargetDriveModel _exportTargetDriveModel;
        private IErrorHandler _errorHandler;
        /// <summary>
        /// Records which command started the running process, so UpdateTaskButtonsState can keep
        /// that one button enabled as a cancel button; it is set back to Unknown once the state is
        /// Stopped.
        /// </summary>
        private ExportProcessType _exportProcessType;
        private ExportFormatView _exportFormatView;
        private String _exportHeaderCaption;
        private String _detailsHeaderCaption;
        /// <summary>
        /// True while a non-web export is running, or after the web app finished without a cancel;
        /// it decides whether cancelling asks for confirmation first.
        /// </summary>
        private Boolean _isExporting;

        private IView _videoPlayerPreviewView;
        private IView _exportingPreviewView;
        private IView _exportProgressView;

        /// <summary>
        /// Signalled by StopWebApp and waited on by ProgressModelQueryLogin, so the caller of
        /// QueryLogin stays blocked until the browser interaction ends.
        /// </summary>
        private AutoResetEvent _webAppInteractionFinished;
        /// <summary>
        /// Result of the last web interaction, copied into QueryLoginEventArgs.UserCancelled once
        /// the wait ends.
        /// </summary>
        private Boolean _userCanceled;

        /// <summary>
        /// Bound flags: the browser is shown once a running upload navigates to an interactive
        /// page, and the loading page is shown from the start of a web upload until StopWebApp.
        /// </summary>
        private Boolean _showWebBrowser;
        private Boolean _showLoadingPage;
        /// <summary>
        /// Drives StartPublishingButton.IsEnabled; only SetStartPublishingButtonEnabled changes it,
        /// and that call also refreshes the buttons.
        /// </summary>
        private Boolean _isStartPublishingEnabled;

        private WebBrowser _webBrower;
       
        private ICommand _exportTaskCommand;
        private ICommand _createImageCommand;
        private ICommand _burnDiscCommand;
        private ICommand _burnImageCommand;
        private ICommand _burnDiscDataCommand;
        private ICommand _startPublishingCommand;

        #endregion

        /// <summary>
        /// Creates the control and the commands; the models are not available yet, so any model
        /// access waits until Initialize.
        /// </summary>
        public ExportView()
        {
            _userControl = new ExportControl();

            // None of these commands is given a second delegate, so whether a command can run is
            // governed by the buttons' IsEnabled values set in UpdateTaskButtonsState.
            _exportTaskCommand = new ModelCommand(ExecuteExportCommand, null);
            _createImageCommand = new ModelCommand(ExecuteCreateImageCommand, null);
            _burnDiscCommand = new ModelCommand(ExecuteBurnDiscCommand, null);
            _burnImageCommand = new ModelCommand(ExecuteBurnImageCommand, null);
            _burnDiscDataCommand = new ModelCommand(ExecuteBurnDiscDataCommand, null);
            _startPublishingCommand = new ModelCommand(ExecuteStartPublishingCommand, null);
        }

        /// <summary>
        /// Returns null when the attached model is not an IExportModel; every command and handler
        /// below dereferences it without a check.
        /// </summary>
        public IExportModel ExportModel
        {
            get { return Model as IExportModel; }
        }

        #region View Override

        public override string ViewName
        {
            get { return "ExportView"; }
        }

        public override FrameworkElement UIElement
        {
            get { return _userControl; }
        }

        /// <summary>
        /// Always empty; no tooltip is supplied for the header.
        /// </summary>
        public string HeaderToolTip
        {
            get { return String.Empty; }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The two captions are filled only by UpdateHeaders, which runs when the selector's
        /// TargetType changes, so they stay null until the first change.
        /// </summary>
        public String ExportHeaderCaption
        {
            get { return _exportHeaderCaption; }
        }

        public String DetailsHeaderCaption
        {
            get { return _detailsHeaderCaption; }
        }

        /// <summary>
        /// Returns the main (polling) preview view.
        /// </summary>
        public IView ExportingPreviewView
        {
            get { return _exportingPreviewView; }
        }

        public IView VideoPlayerPreviewView
        {
            get { return _videoPlayerPreviewView; }
        }

        public Boolean IsExporting
        {
            get { return _isExporting; }
        }

        public IView ExportProgressView
        {
            get { return _exportProgressView; }
        }

        public Boolean ShowWebBrowser
        {
            get { return _showWebBrowser; }
        }

        public Boolean ShowLoadingPage
        {
            get { return _showLoadingPage; }
        }

        #endregion

        #region Command

        public ICommand BurnDiscCommand
        {
            get { return _burnDiscCommand; }
        }

        public ICommand CreateImageCommand
        {
            get { return _createImageCommand; }
        }

        public ICommand ExportTaskCommand
        {
            get { return _exportTaskCommand; }
        }

        public ICommand BurnImageCommand
        {
            get { return _burnImageCommand; }
        }

        public ICommand BurnDiscDataCommand
        {
            get { return _burnDiscDataCommand; }
        }

        public ICommand StartPublishingCommand
        {
            get { return _startPublishingCommand; }
        }

        /// <summary>
        /// Starts a disc burn: it refuses to run when no writer device is listed, and otherwise
        /// goes through the common export path with the BurnDisc process type.
        /// </summary>
        private void ExecuteBurnDiscCommand(Object parameter)
        {
            // A null list and an empty list are treated alike: both show a warning and nothing is
            // started.
            if (ExportModel.ExportDVDModel.ExportDeviceWriters == null || ExportModel.ExportDVDModel.ExportDeviceWriters.Count == 0)
            {
                _errorHandler.ReportModalError(Window.GetWindow(_userControl), "Export",
                    LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export/NoDeviceConnected"),
                    LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export/Warning"));
                return;
            }

            // The operator setting is changed only when no export is running; if one is running,
            // the common path below offers to cancel it instead.
            if (_exportStateManager.State == ExportState.Stopped)
            {
                // Sets operator 303 to 1; the create-image command sets the same operator to 0,
                // which is the only model-side difference between the two commands before the
                // shared path runs.
                var operatorSetting = ExportUtils.GetInterpolationAction<Int32>(303, 1);
                Boolean mustKeepGenerationResult = false;
                ExportModel.ExecuteInterpolationCommand(new OperatorInterpolationAction[] { operatorSetting }, false, ref mustKeepGenerationResult);
            }

            // The process type is passed as the command parameter, so ExecuteExportCommand records
            // BurnDisc rather than falling back to FileExport.
            ExecuteExportCommand(ExportProcessType.BurnDisc);
        }

        /// <summary>
        /// Create image video file command execution.
        /// </summary>
        private void ExecuteCreateImageCommand(Object parameter)
        {
            // Same flow as the burn command, but without the writer check and with operator 303
            // set to 0, so it can run with no disc drive attached.
            if (_exportStateManager.State == ExportState.Stopped)
            {
                var operatorSetting = ExportUtils.GetInterpolationAction<Int32>(303, 0);
                Boolean mustKeepGenerationResult = false;
                ExportModel.ExecuteInterpolationCommand(new OperatorInterpolationAction[] { operatorSetting }, false, ref mustKeepGenerationResult);
            }

            ExecuteExportCommand(ExportProcessType.CreateImage);
        }

        /// <summary>
        /// Shared start/cancel toggle: when the state is Stopped it prepares the model and calls
        /// Start, and when it is Running it stops the export after an optional confirmation. The
        /// parameter selects the process type; anything that is not an ExportProcessType, including
        /// null from the task button binding, counts as FileExport.
        /// </summary>
        private void ExecuteExportCommand(Object parameter)
        {
            // make sure "In" & "Out" details are the one requested by user
            ExportModel.VideoPreviewModel.ForceSetMarkInOut();

            // there might be an ongoing document update, if so we wait for it to finish before using the clip
            if (ExportModel.DocumentUpdateOperation != null && ExportModel.DocumentUpdateOperation.Status != System.Windows.Threading.DispatcherOperationStatus.Completed)
            {
                // The wait is capped at five seconds; after that the export proceeds whatever the
                // status of the update operation.
                ExportModel.DocumentUpdateOperation.Wait(TimeSpan.FromSeconds(5));
            }

            // StartValidation shows its own dialogs; a false result leaves the state untouched.
            if (StartValidation())
            {
                // Cancelling state matches neither branch, so pressing the button while a stop is
                // in progress does nothing.
                if (_exportStateManager.State == ExportState.Stopped)
                {
                    // change UI link to browser begin processing upload process
                    if (ExportModel.VideoPreviewModel != null)
                    {
                        ExportModel.VideoPreviewModel.UnloadPlayer();
                    }

                    // For web uploads the project title is pushed into the model before starting.
                    // SourceName wins over DefaultProjectName when it is non-empty, minus its
                    // extension, e.g. "Holiday.mp4" gives "Holiday".
                    if (ExportModel.ExportTypeSelectorModel.TargetType == ExporterDefines.WebTargetGuid)
                    {
                        String projectName = ExportModel.DefaultProjectName;

                        if (!String.IsNullOrEmpty(ExportModel.SourceName))
                        {
                            projectName = RemoveExtension(ExportModel.SourceName);
                        }

                        var operatorSetting = ExportUtils.GetInterpolationAction<String>(TitleNameID, projectName);
                        Boolean mustKeepGenerationResult = false;
                        ExportModel.ExecuteInterpolationCommand(new OperatorInterpolationAction[] { operatorSetting }, false, ref mustKeepGenerationResult);

                        // The loading page is raised here and cleared by StopWebApp once the
                        // browser interaction finishes or is cancelled.
                        _showLoadingPage = true;
                    }
                    else
                    {
                        _showLoadingPage = false;
                    }
                    OnPropertyChanged("ShowLoadingPage");

                    // Must be set before Start: the state change triggers UpdateTaskButtonsState,
                    // which reads this value to decide which button stays enabled.
                    _exportProcessType = (parameter is ExportProcessType) ? (ExportProcessType)parameter : ExportProcessType.FileExport;

                    // For DVD targets, the disc name goes into the preset format model as operator
                    // 301, through the preset model's own Interpolation rather than
                    // ExecuteInterpolationCommand.
                    if (ExportModel.ExportTypeSelectorModel.TargetType == ExporterDefines.DvdTargetGuid)
                    {
                        var operatorSetting = ExportUtils.GetInterpolationAction<String>(301, ExportModel.ExportDVDModel.DiscName);
                        ExportModel.ExportDVDModel.PresetFormatModel.Interpolation(new OperatorInterpolationAction[] { operatorSetting }, false);
                    }

                    // Start raises the State change, which later runs
                    // OnExportStateManagerPropertyChanged on the dispatcher to relabel and disable
                    // the controls.
                    _exportStateManager.Start();
                }
                else if (_exportStateManager.State == ExportState.Running)
                {
                    // Web uploads and file exports use different cancel prompts.
                    String message = _exportTypeSelectorModel.TargetType == ExporterDefines.WebTargetGuid ?
                        LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Upload/CancelUploadMessage") :
                        LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export/CancelExportMessage");

                    // Defaults to Yes, so when _isExporting is false (a web upload still in its
                    // browser phase) the stop happens without asking.
                    var result = ErrorModalResponse.Yes;
                    if (_isExporting)
                    {
                        result = _errorHandler.ReportModalError(Window.GetWindow(_userControl), "Export", message,
                            LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export/Warning"),
                            ErrorModalOptions.YesNo, ErrorModalResponse.No);
                    }

                    // Stopping also disables Start Publishing and ends the web interaction as
                    // cancelled, which releases any thread blocked in ProgressModelQueryLogin with
                    // UserCancelled set.
                    if (result == ErrorModalResponse.Yes)
                    {
                        _exportStateManager.Stop();
                        SetStartPublishingButtonEnabled(false);
                        StopWebApp(true);
                    }
                }
            }
        }

        /// <summary>
        /// Hands the burn directly to the model; no validation or state check is made here.
        /// </summary>
        private void ExecuteBurnImageCommand(Object parameter)
        {
            ExportModel.BurnImage();
        }

        /// <summary>
        /// Makes the same ExportModel.BurnImage call as the burn-image command.
        /// </summary>
        private void ExecuteBurnDiscDataCommand(Object parameter)
        {
            ExportModel.BurnImage();
        }

        /// <summary>
        /// Presses the web app's own start control through the MSHTML document object model, since
        /// the page offers no other hook from the host.
        /// </summary>
        private void ExecuteStartPublishingCommand(Object parameter)
        {
            // the only way to simulate click event in plain web app, when it loaded in webBrowser
            IHTMLDocument2 activeDocument = (IHTMLDocument2)_userControl.webBrowser.Document;
            if (activeDocument == null)
            {
                return;
            }

            // Looks up the element named or identified as "start" in the document's element
            // collection; if the page has none, the command does nothing.
            IHTMLElement button = activeDocument.all.item("start", Type.Missing) as IHTMLElement;
            if (button == null)
            {
                return;
            }

            button.click();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Cuts the text after the last dot, dot included: "a.b.mp4" gives "a.b", "clip" is
        /// unchanged and ".mp4" gives an empty string. Null or empty input is returned as is.
        /// </summary>
        private String RemoveExtension(String name)
        {
            if (String.IsNullOrEmpty(name))
            {
                return name;
            }

            Int32 i = name.LastIndexOf('.');

            String rs = name;
            if (i >= 0)
            {
                rs = name.Remove(i);
            }

            return rs;
        }

        /// <summary>
        /// True only when the format view exists and its selected transformer is named "Image"; in
        /// that case the minimal-duration check is skipped, because a still image has no playback
        /// length to check.
        /// </summary>
        private Boolean IsImageTransformer()
        {
            return _exportFormatView != null && _exportFormatView.SelectedTransformer != null && _exportFormatView.SelectedTransformer.Name == "Image";
        }

        /// <summary>
        /// Runs every check without stopping at the first failure, so one attempt can show several
        /// dialogs; the result is false if any check failed.
        /// </summary>
        private Boolean StartValidation()
        {
            // Starts as true and each failing check clears it; nothing sets it back to true.
            Boolean res = true;

            // check avaliable space on target drive
            if (_exportTargetDriveModel.LowDiscSpace)
            {
                _errorHandler.ReportModalError(Window.GetWindow(_userControl), "Export",
                    LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export/NotEnoughSpaceMessage"),
                    LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export/Information"));
                res = false;
            }

            // check if player has still image
            if (ExportModel.VideoPreviewModel != null && !IsImageTransformer())
            {
                // Example: with MinimalExportDuration = 1, a preview whose transport duration is
                // below 1 in MTime units fails and shows the minimal-duration message.
                if (ExportModel.VideoPreviewModel.PreviewMediaPlayerModel.M_Transport.Duration < (MTime)(Double)MinimalExportDuration)
                {
                    _errorHandler.ReportModalError(Window.GetWindow(_userControl), "Export",
                        LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export/MinimalDurationMessage") + MinimalExportDuration.ToString() +
                        LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export/Sec"), LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export/Information"));
                    res = false;
                }
            }

            // check avaliable space on target disc when exporting dvd
            if (_exportTypeSelectorModel.TargetType == ExporterDefines.DvdTargetGuid && !ExportModel.ExportDVDModel.IsEnoughSpace)
            {
                // The DVD space dialog offers four remedies, but every path leaves res false, so
                // the user has to press the export button again after acting on the choice.
                NoEnoughSpaceMessage window = new NoEnoughSpaceMessage();
                window.Owner = Window.GetWindow(UIElement);
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                window.ShowInTaskbar = false;

                Boolean? resWindow = window.ShowDialog();

                // A null or false dialog result (closed or cancelled) skips all remedies.
                if (resWindow.HasValue && resWindow.Value)
                {
                    // The options are checked in order, so only the first one set takes effect.
                    // Trimming only explains what to trim: DVD projects get the disc text,
                    // projects still under the default name get the library-clip text, and all
                    // others get the movie text.
                    if (window.TrimVideo)
                    {
                        String message = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export.NoEnoughSpace.TrimVideo/Movie");

                        if (ExportModel.IsDVDProject)
                        {
                            message = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export.NoEnoughSpace.TrimVideo/Disc");
                        }
                        else if (ExportModel.ProjectName == ExportModel.DefaultProjectName)
                        {
                            message = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export.NoEnoughSpace.TrimVideo/LibraryClip");
                        }

                        _errorHandler.ReportModalError(Window.GetWindow(_userControl), "Export", message,
                            LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export.NoEnoughSpace.TrimVideo/Header"));
                    }
                    else if (window.ChangeTargetDisc)
                    {
                        _errorHandler.ReportModalError(Window.GetWindow(_userControl), "Export",
                            String.Format(LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export.NoEnoughSpace.ChangeTargetDisc/Message"),
                            DescriptionHelper.GetSizeDescription(ExportModel.ExportDVDModel.UsedSpace, false)),
                            LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export.NoEnoughSpace.ChangeTargetDisc/Header"));
                    }
                    else if (window.AdjustSettingsAuto)
                    {
                        // Switches the format model to the automatic preset; it takes effect on
                        // the next export attempt.
                        ExportModel.ExportFormatModel.SetPreset(AUTO_VIDEO_PRESE_ID);
                    }
                    else if (window.AdjustSettingsManually)
                    {
                        // Searches the whole view tree from the root and runs the
                        // advanced-settings command of the format view it finds; if none is found
                        // nothing happens.
                        IView exportFormatView = FindRootView().FindView("ExportFormatView", true);
                        if (exportFormatView != null)
                        {
                            ((ExportFormatView)exportFormatView).AdvancedSettingsCommand.Execute(null);
                        }
                    }
                }

                // Set for every dialog outcome, so an export never starts while the DVD space is
                // short.
                res = false;
            }

            // Feeds the decision in ExecuteExportCommand; a false result leaves the export state
            // unchanged.
            return res;
        }

        /// <summary>
        /// Reacts to changes of the export state manager, which can be raised off the UI thread, by
        /// running the whole update synchronously on the control's dispatcher.
        /// </summary>
        private void OnExportStateManagerPropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            _userControl.Dispatcher.Invoke(new ThreadStart(() =>
            {
                if (e.PropertyName == "State")
                {
                    UpdateTaskButtonsState();
                    UpdateBottomButtons();

                    // When the state returns to Stopped, the preview player unloaded at start is
                    // reloaded, and a web interaction still pending is closed as cancelled.
                    if (_exportStateManager.State == ExportState.Stopped)
                    {
                        if (ExportModel.VideoPreviewModel != null)
                        {
                            ExportModel.VideoPreviewModel.ReloadPlayer();
                        }

                        if (ExportModel.ExportTypeSelectorModel.TargetType == ExporterDefines.WebTargetGuid)
                        {
                            StopWebApp(true);
                        }
                    }

                    // Web uploads never count as exporting here; _isExporting is true only for
                    // non-web targets in any state other than Stopped.
                    _isExporting = _exportStateManager.State != ExportState.Stopped &&
                        ExportModel.ExportTypeSelectorModel.TargetType != ExporterDefines.WebTargetGuid;
                    OnPropertyChanged("IsExporting");

                    // The sibling views and this view are enabled only while the state is Stopped,
                    // so the user cannot change the target, format, type or DVD settings during a
                    // run.
                    List<IViewEnableState> list = new List<IViewEnableState>();
                    list.Add((IViewEnableState)FindView("TargetDriveView"));
                    list.Add((IViewEnableState)FindView("ExportFormatView"));
                    list.Add((IViewEnableState)FindView("ExportTypeSelectorView"));
                    list.Add((IViewEnableState)FindView("ExportDVDView"));
                    list.Add(this);

                    foreach (IViewEnableState state in list)
                    {
                        state.IsViewEnabled = _exportStateManager.State == ExportState.Stopped;
                    }
                }
            }), System.Windows.Threading.DispatcherPriority.Normal);
        }

        /// <summary>
        /// Updates tasks buttons state.
        /// </summary>
        private void UpdateTaskButtonsState()
        {
            // First the three task buttons follow the state, then the one that started the current
            // process is re-enabled so that it can be used to cancel.
            bool isExportStopped = _exportStateManager.State == ExportState.Stopped;

            _userControl.TaskButton.IsEnabled = isExportStopped;
            _userControl.CreateImageButton.IsEnabled = isExportStopped;
            _userControl.BurnDiscButton.IsEnabled = isExportStopped;

            // The old enabled value is read before the update, so focus moves to Start Publishing
            // only on a change from disabled to enabled.
            Boolean isStartPublishingButtonEnabled = _userControl.StartPublishingButton.IsEnabled;
            _userControl.StartPublishingButton.IsEnabled = _isStartPublishingEnabled;

            if (!isStartPublishingButtonEnabled && _isStartPublishingEnabled)
            {
                _userControl.StartPublishingButton.Focus();
            }
            
            // Example: during a running BurnDisc process, TaskButton and CreateImageButton are
            // disabled while BurnDiscButton stays enabled and shows the cancel text. Unknown and
            // FileExport fall to the default branch, so TaskButton stays enabled whatever the
            // state.
            switch (_exportProcessType)
            {
                case ExportProcessType.CreateImage:
                    _userControl.CreateImageButton.IsEnabled = true;
                    UpdateButtonContent(_userControl.CreateImageButton,
                        "Braveren.NGStudio.EditorComponents.Export.ExportControl.CreateImageButton");
                    break;
                case ExportProcessType.BurnDisc:
                    _userControl.BurnDiscButton.IsEnabled = true;
                    UpdateButtonContent(_userControl.BurnDiscButton,
                        "Braveren.NGStudio.EditorComponents.Export.ExportControl.BurnDiscButton");
                    break;
                // The default branch also picks the resting label by target: upload wording for
                // web targets, export wording for all others.
                default:
                    _userControl.TaskButton.IsEnabled = true;
                    String content;
                    if (_exportTypeSelectorModel.TargetType == ExporterDefines.WebTargetGuid)
                    {
                        content = "Braveren.NGStudio.EditorComponents.Export.ExportControl.StartUploadButton";
                    }
                    else
                    {
                        content = "Braveren.NGStudio.EditorComponents.Export.ExportControl.StartExportButton";
                    }

                    UpdateButtonContent(_userControl.TaskButton, content);
                    break;
            }

            // Reset must follow the switch: the running process type is needed to pick the button
            // above, and Unknown then makes the next run start from the default branch.
            if (_exportStateManager.State == ExportState.Stopped)
            {
                _exportProcessType = ExportProcessType.Unknown;
            }
        }

        /// <summary>
        /// Sets a button's label from the export state: the given resource key when Stopped, and
        /// cancel or cancelling wording (upload or export by target) while Running or Cancelling.
        /// No label change is made for any other state.
        /// </summary>
        private void UpdateButtonContent(StateButton button, String defaultContent)
        {
            switch (_exportStateManager.State)
            {
                case ExportState.Stopped:
                    button.Content = LocalizationHelper.GetString(defaultContent);

                    // set tool tip only for "task" button
                    if (button == _userControl.TaskButton)
                    {
                        // The tooltip resource key is the label key with ".ToolTipContent"
                        // appended.
                        String toolTipContent = LocalizationHelper.GetString(defaultContent + ".ToolTipContent");
                        CustomToolTipService.SetContent(button, toolTipContent);
                    }
                    break;

                // Running and Cancelling clear the tooltip, so no stale start hint is shown next
                // to a cancel label.
                case ExportState.Running:
                    if (_exportTypeSelectorModel.TargetType == ExporterDefines.WebTargetGuid)
                    {
                        button.Content = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export.ExportControl.CancelUploadButton");
                    }
                    else
                    {
                        button.Content = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export.ExportControl.CancelExportButton");
                    }
                    CustomToolTipService.SetContent(button, String.Empty);
                    break;

                case ExportState.Cancelling:
                    if (_exportTypeSelectorModel.TargetType == ExporterDefines.WebTargetGuid)
                    {
                        button.Content = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export.ExportControl.CancellingUploadButton");
                    }
                    else
                    {
                        button.Content = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export.ExportControl.CancellingExportButton");
                    }
                    CustomToolTipService.SetContent(button, String.Empty);
                    break;
            }

            // Called for every state, after the content and tooltip text have been set.
            button.AttachToolTip();
        }

        /// <summary>
        /// Updates visibility of bottom buttons.
        /// </summary>
        private void UpdateBottomButtons()
        {
            // Burn Image appears only for DVD targets, Burn Disc Data only for file targets after
            // a successful export, and Start Publishing only for web targets while running.
            _userControl.BurnImageButton.Visibility = (_exportTypeSelectorModel.TargetType == ExporterDefines.DvdTargetGuid) ?
                Visibility.Visible : Visibility.Collapsed;

            _userControl.BurnDiscDataButton.Visibility = (_exportStateManager.IsExportSucceed && _exportTypeSelectorModel.TargetType == ExporterDefines.FileTargetGuid) ?
                Visibility.Visible : Visibility.Collapsed;

            _userControl.StartPublishingButton.Visibility = (_exportTypeSelectorModel.TargetType == ExporterDefines.WebTargetGuid && _exportStateManager.State == ExportState.Running) ?
                Visibility.Visible : Visibility.Collapsed;

            // DVD targets replace the single task button with the Create Image and Burn Disc pair;
            // all other targets show only the task button.
            if (_exportTypeSelectorModel.TargetType == ExporterDefines.DvdTargetGuid)
            {
                _userControl.CreateImageButton.Visibility = Visibility.Visible;
                _userControl.BurnDiscButton.Visibility = Visibility.Visible;
                _userControl.TaskButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                _userControl.CreateImageButton.Visibility = Visibility.Collapsed;
                _userControl.BurnDiscButton.Visibility = Visibility.Collapsed;
                _userControl.TaskButton.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Picks the two header captions by target type and raises change notifications, because
        /// the captions are plain fields with no notifying setters.
        /// </summary>
        private void UpdateHeaders()
        {
            using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "ExportView.UpdateHeaders"))
            {
                if (_exportTypeSelectorModel.TargetType == ExporterDefines.WebTargetGuid)
                {
                    _exportHeaderCaption = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export.ExportControl.ExportHeader/UploadProject");
                    _detailsHeaderCaption = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export.ExportControl.ExportHeader/Details");
                }
                else
                {
                    _exportHeaderCaption = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export.ExportControl.ExportHeader/ExportingProject");
                    _detailsHeaderCaption = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export.ExportControl.ExportHeader/PresetDetails");
                }

                OnPropertyChanged("ExportHeaderCaption");
                OnPropertyChanged("DetailsHeaderCaption");
            }
        }

        /// <summary>
        /// Fills the destination area with the DVD view for DVD targets and with the target drive
        /// view for all others.
        /// </summary>
        private void UpdateDestinationArea()
        {
            IView view = null;
            if (_exportTypeSelectorModel.TargetType == ExporterDefines.DvdTargetGuid)
            {
                view = FindView("ExportDVDView");
            }
            else
            {
                // The DVD control's target drive presenter is cleared before the target drive view
                // is placed; a WPF element can have only one visual parent, so content still held
                // there could not be shown in the destination area.
                IView v = FindView("ExportDVDView");
                if (v != null)
                {
                    ExportDVDControl exportDVDControl = v.UIElement as ExportDVDControl;
                    if (exportDVDControl != null && exportDVDControl.TargetDrivePresenter != null)
                    {
                        exportDVDControl.TargetDrivePresenter.Content = null;
                    }
                }

                view = FindView("TargetDriveView");
            }

            // If the lookup finds no view, the area is emptied rather than keeping the previous
            // content.
            _userControl.DestinationAreaPresenter.Content = view == null ? null : view.UIElement;
        }

        /// <summary>
        /// Refreshes the destination area, the buttons and the headers when the selected target
        /// type changes, running on the UI thread whichever thread raised the event.
        /// </summary>
        private void OnExportTypeSelectorModelPropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            Action action = () =>
            {
                if (e.PropertyName == "TargetType")
                {
                    // update destination area content depend on the target view
                    UpdateDestinationArea();

                    // update the export task button state (content, enabled etc)
                    UpdateTaskButtonsState();

                    // update the bottom buttons state (content, enabled etc)
                    UpdateBottomButtons();

                    // update the headers
                    UpdateHeaders();
                }
            };

            // Invokes synchronously when called off the UI thread, so the update is complete
            // before the raising thread continues.
            if (!_userControl.Dispatcher.CheckAccess())
            {
                _userControl.Dispatcher.Invoke(action, null);
            }
            else
            {
                action();
            }
        }

        /// <summary>
        /// Closes the host window, first stopping a running export. While the state is not Stopped,
        /// the window is closed only after the state manager reports Stopped.
        /// </summary>
        private void OnExportControlCloseBtnClick(Object sender, RoutedEventArgs e)
        {
            Window window = Window.GetWindow(_userControl);
            if (window != null)
            {
                // Outside Stopped, a confirmation is asked only for a running non-web export; a
                // web upload or a Cancelling state proceeds without a prompt.
                if (_exportStateManager.State != ExportState.Stopped)
                {
                    ErrorModalResponse res = ErrorModalResponse.Yes;
                    if (_isExporting && _exportStateManager.State == ExportState.Running)
                    {
                        res = _errorHandler.ReportModalError(Window.GetWindow(_userControl), "Export",
                            LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export/CancelExportMessage"),
                            LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export/Warning"),
                            ErrorModalOptions.YesNo, ErrorModalResponse.No);
                    }

                    if (res == ErrorModalResponse.Yes)
                    {
                        // Stop is issued only from Running; in Cancelling, a stop is already under
                        // way and the code just waits for it.
                        if (_exportStateManager.State == ExportState.Running)
                        {
                            _exportStateManager.Stop();
                            StopWebApp(true);
                        }

                        // The wait runs off the UI thread so that the dispatcher stays free to
                        // process the stop; the state is polled every 250 ms until it is Stopped.
                        Action start = new Action(() =>
                        {
                            while (_exportStateManager.State != ExportState.Stopped)
                            {
                                System.Threading.Thread.Sleep(250);
                            }

                            // Closing has to happen on the dispatcher thread that owns the window.
                            _userControl.Dispatcher.Invoke(new Action(window.Close), null);
                        });

                        // BeginInvoke runs the delegate on a thread-pool thread; nothing collects
                        // its result.
                        start.BeginInvoke(null, null);
                    }
                }
                else
                {
                    // With no export active, the window closes at once.
                    window.Close();
                }
            }
        }

        /// <summary>
        /// Toggles between maximized and normal; the button's look follows through
        /// OnExportWindowStateChanged.
        /// </summary>
        private void OnExportControlMaximizeBtnClick(Object sender, RoutedEventArgs e)
        {
            Window window = Window.GetWindow(_userControl);
            if (window != null)
            {
                if (window.WindowState == WindowState.Maximized)
                {
                    window.WindowState = WindowState.Normal;
                }
                else
                {
                    window.WindowState = WindowState.Maximized;
                }
            }
        }

        /// <summary>
        /// Subscribes to the host window's StateChanged once the control is loaded, because
        /// Window.GetWindow can find the window only after the control sits in its visual tree.
        /// </summary>
        private void OnUserControlLoaded(object sender, RoutedEventArgs e)
        {
            Window window = Window.GetWindow(_userControl);
            if (window != null)
            {
                window.StateChanged += OnExportWindowStateChanged;
            }
        }

        private void OnExportWindowStateChanged(object sender, EventArgs e)
        {
            Window window = sender as Window;
            if (window != null && _userControl != null)
            {
                // State 1 marks the maximized look of the button and 0 the normal one, covering
                // changes made by this button and any other source.
                _userControl.PART_ButtonMaximize.State = (window.WindowState == WindowState.Maximized ? 1 : 0);
            }
        }

        private void OnHelpBtnClick(object sender, RoutedEventArgs e)
        {
            Help.ShowF1Help(_userControl);
        }

        /// <summary>
        /// Shows the completion dialog after a successful transformation and opens what the user
        /// picks; a failed transformation shows nothing here.
        /// </summary>
        private void ProgressModel_TransformationFinished(object sender, TransformationFinishedEventArgs e)
        {
            if (e.IsSucceed)
            {
                // show message box when export is finished
                var window = new ExportFinishMessage();
                var context = new ExportFinishContext();
                window.DataContext = context;

                // Button rules: Explorer for file and device targets, Web Browser for web targets,
                // and QuickTime or Media Player only for file targets whose output file exists and
                // that the player helper reports as playable.
                var type = _exportTypeSelectorModel.TargetType;
                String path = ExportModel.ControlPanelModel.TargetFilePath;

                context.OpenTextBlockText = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export.ExportFinish.OpenInPlayer");
                context.FinishedMessage = type == ExporterDefines.WebTargetGuid ?
                    LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export.ExportControl.UploadFinished") :
                    LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export.ExportControl.ExportFinished");

                context.ShowExplorerBtn = (type == ExporterDefines.FileTargetGuid || type == ExporterDefines.DeviceTargetGuid) ?
                    Visibility.Visible : Visibility.Collapsed;

                context.ShowWebBrowserBtn = (type == ExporterDefines.WebTargetGuid) ?
                    Visibility.Visible : Visibility.Collapsed;

                context.ShowQuickTimeBtn = (type == ExporterDefines.FileTargetGuid && File.Exists(path) && PlayerHelper.CanQuickTimePlaying(path)) ?
                    Visibility.Visible : Visibility.Collapsed;

                context.ShowMediaPlayerBtn = (type == ExporterDefines.FileTargetGuid && File.Exists(path) && PlayerHelper.CanWMPPlaying(path)) ?
                    Visibility.Visible : Visibility.Collapsed;

                // The "open in" text shows when any open button is visible; otherwise the plain
                // finished text is shown instead, so exactly one of the two is visible.
                context.OpenTextBlockVisibility = (context.ShowExplorerBtn == Visibility.Visible || context.ShowMediaPlayerBtn == Visibility.Visible ||
                    context.ShowQuickTimeBtn == Visibility.Visible || context.ShowWebBrowserBtn == Visibility.Visible ? Visibility.Visible : Visibility.Collapsed);

                context.FinishedTextBlockVisibility = (context.OpenTextBlockVisibility == Visibility.Visible ?
                    Visibility.Collapsed : Visibility.Visible);

                window.ShowInTaskbar = false;
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;

                // The export window is the owner only if it is still visible, for example if it
                // has not been closed during the run; otherwise the application's main window owns
                // the dialog.
                Window ownerWindow = Window.GetWindow(_userControl);
                if (ownerWindow != null && ownerWindow.IsVisible)
                {
                    window.Owner = ownerWindow;
                }
                else
                {
                    window.Owner = Application.Current.MainWindow;
                }

                // A closed or cancelled dialog opens nothing.
                Boolean? res = window.ShowDialog();
                if (!res.HasValue || !res.Value)
                {
                    return;
                }

                // The checks run in order and only the first set flag is acted on.
                if (window.RunExplorer)
                {
                    ExportModel.OpenExplorer();
                }
                else if (window.RunMediaPlayer)
                {
                    ExportModel.OpenMediaPlayer();
                }
                else if (window.RunQuickTime)
                {
                    ExportModel.OpenQuickTimePlayer();
                }
                else if (window.RunWebBrowser)
                {
                    ExportModel.OpenWebBrowser();
                }
            }
        }

        #endregion

        #region View Initialize/Shutdown

        /// <summary>
        /// Wires the view to its models and builds the nested views. Order matters: the required
        /// services and models are fetched first, then the nested views are added, then the format
        /// view is looked up from the root, and the initial UI refresh runs last, before
        /// base.Initialize.
        /// </summary>
        public override void Initialize(MVCInfo info)
        {
            using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "ExportView.Initialize"))
            {
                // The error handler is required; without it, initialization stops with
                // InvalidOperationException before any handler is attached.
                _errorHandler = PublicInterface.Get<IErrorHandler>();
                if (_errorHandler == null)
                {
                    throw new InvalidOperationException("IErrorHandler implementation is not found");
                }

                // The control binds to this view, so the commands and the caption, preview and
                // flag properties are resolved against it.
                _userControl.DataContext = this;
                _userControl.CloseBtn.Click += new RoutedEventHandler(OnExportControlCloseBtnClick);
                _userControl.PART_ButtonMaximize.Click += new RoutedEventHandler(OnExportControlMaximizeBtnClick);
                _userControl.HelpBtn.Click += new RoutedEventHandler(OnHelpBtnClick);
                _userControl.Loaded += new RoutedEventHandler(OnUserControlLoaded);

                // Each missing model throws InvalidOperationException, and handlers attached
                // earlier stay attached in that case.
                _exportStateManager = ExportModel.ExportStateManager;
                if (_exportStateManager == null)
                {
                    throw new InvalidOperationException("Can not get IExportStateManager");
                }
                _exportStateManager.PropertyChanged += OnExportStateManagerPropertyChanged;

                _exportTypeSelectorModel = ExportModel.ExportTypeSelectorModel;
                if (_exportTypeSelectorModel == null)
                {
                    throw new InvalidOperationException("Can not get IExportTypeSelectorModel");
                }
                _exportTypeSelectorModel.PropertyChanged += OnExportTypeSelectorModelPropertyChanged;

                using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "ExportView.Initialize.TargetDrive"))
                {
                    _exportTargetDriveModel = ExportModel.TargetDriveModel;
                    if (_exportTargetDriveModel == null)
                    {
                        throw new InvalidOperationException("Can not get IExportTargetDriveModel");
                    }
                }

                using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "ExportView.Initialize.TypeSelector"))
                {
                    // Assumes the type selector view exists; a null lookup result fails on
                    // UIElement.
                    IView typeSelectorView = FindView("ExportTypeSelectorView");
                    _userControl.ExportTypeSelectorPresenter.Content = typeSelectorView.UIElement;
                }

                using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "ExportView.Initialize.ExportFormat"))
                {
                    // Each ExportFormatModel view is requested with a hint naming the view and
                    // added as a nested view; only the basic format and details views get a
                    // presenter here.
                    IView exportFormatView = ModelViewManager.GetView(ExportModel.FindModel(typeof(ExportFormatModel)),
                        new MvViewHint(MvExpertLevel.Expert, "ExportFormatView"));
                    AddNestedView(exportFormatView);
                    _userControl.ExportFormatPresenter.Content = exportFormatView.UIElement;
                }

                using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "ExportView.Initialize.advExportFormat"))
                {
                    IView advancedExportFormatView = ModelViewManager.GetView(ExportModel.FindModel(typeof(ExportFormatModel)),
                        new MvViewHint(MvExpertLevel.Expert, "AdvancedExportFormatView"));
                    AddNestedView(advancedExportFormatView);
                }

                // The progress model supplies two views: the exporting preview and the progress
                // view, both exposed as properties for binding.
                _exportingPreviewView = ModelViewManager.GetView(ExportModel.FindModel(typeof(ExportProgressModel)),
                        new MvViewHint(MvExpertLevel.Expert, "ExportPreviewView"));
                AddNestedView(_exportingPreviewView);

                _exportProgressView = ModelViewManager.GetView(ExportModel.FindModel(typeof(ExportProgressModel)),
                        new MvViewHint(MvExpertLevel.Expert, "ExportProgressView"));
                AddNestedView(_exportProgressView);

                _videoPlayerPreviewView = ModelViewManager.GetView(ExportModel.FindModel(typeof(VideoPreviewModel)),
                        new MvViewHint(MvExpertLevel.Expert, "VideoPreviewView"));
                AddNestedView(_videoPlayerPreviewView);

                using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "ExportView.Initialize.exportFormatDetails"))
                {
                    IView exportFormatView = ModelViewManager.GetView(ExportModel.FindModel(typeof(ExportFormatModel)),
                        new MvViewHint(MvExpertLevel.Expert, "ExportFormatDetailsView"));
                    AddNestedView(exportFormatView);
                    _userControl.ExportFormatDetailsPresenter.Content = exportFormatView.UIElement;
                }

                using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "ExportView.Initialize.advExportFormatDetails"))
                {
                    IView advancedExportFormatView = ModelViewManager.GetView(ExportModel.FindModel(typeof(ExportFormatModel)),
                        new MvViewHint(MvExpertLevel.Expert, "AdvancedExportFormatDetailsView"));
                    AddNestedView(advancedExportFormatView);
                }

                // Runs after AddNestedView, so the basic format view added above is reachable from
                // the root; IsImageTransformer returns false while this is null.
                _exportFormatView = FindRootView().FindView("ExportFormatView", true) as ExportFormatView;

                // These model events drive the completion dialog, the browser login flow and
                // model-raised warnings; Shutdown removes the same handlers.
                ExportModel.ProgressModel.TransformationFinished += ProgressModel_TransformationFinished;
                ExportModel.ProgressModel.QueryLogin += ProgressModelQueryLogin;
                ExportModel.ShowMessage += OnExportModelShowMessage;
                // Created before the browser handlers are attached, since StopWebApp, called from
                // those handlers, sets it.
                _webAppInteractionFinished = new AutoResetEvent(false);
                _userControl.webBrowser.Navigating += OnWebBrowserNavigating;
                _userControl.webBrowser.MessageHook += webBrowser_MessageHook;
                _userControl.webBrowser.LoadCompleted += OnWebBrowserLoadCompleted;
                _userControl.webBrowser.Navigated += OnWebBrowserNavigated;

                // Initial refresh so that the destination area and the buttons match the current
                // target type and state before the first change event arrives.
                UpdateDestinationArea();
                UpdateTaskButtonsState();
                UpdateBottomButtons();

                base.Initialize(info);
            }
        }

        /// <summary>
        /// Returns the window handle it receives and leaves handled untouched.
        /// </summary>
        IntPtr webBrowser_MessageHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            return hwnd;
        }

        /// <summary>
        /// Ends the web app phase: it hides the loading page and the browser, sets _isExporting to
        /// the opposite of canceled, stores the cancel flag and releases the thread waiting in
        /// ProgressModelQueryLogin.
        /// </summary>
        private void StopWebApp(Boolean canceled)
        {
            _showLoadingPage = false;
            OnPropertyChanged("ShowLoadingPage");

            _showWebBrowser = false;
            OnPropertyChanged("ShowWebBrowser");

            // After a successful web interaction the upload counts as exporting, so later cancel
            // requests ask for confirmation.
            _isExporting = !canceled;
            OnPropertyChanged("IsExporting");

            _userCanceled = canceled;
            // Set comes last, so the waiting thread reads the _userCanceled value just written.
            _webAppInteractionFinished.Set();
        }

        /// <summary>
        /// Shows the embedded browser when a running upload reaches any page other than the two
        /// finishing paths.
        /// </summary>
        private void OnWebBrowserNavigated(Object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // The finishing paths are matched with EndsWith on LocalPath, so a query string does
            // not affect the match.
            if (!e.Uri.LocalPath.EndsWith("/Publish/StartExport") && !e.Uri.LocalPath.EndsWith("/Shared/Complete") &&
                _exportStateManager.State == ExportState.Running)
            {
                _showWebBrowser = true;
                OnPropertyChanged("ShowWebBrowser");
            }
        }

        /// <summary>
        /// Start Publishing is enabled once a running upload loads a page whose local path contains
        /// "/Publish", and disabled on every other non-finishing page.
        /// </summary>
        private void OnWebBrowserLoadCompleted(Object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            if (!e.Uri.LocalPath.EndsWith("/Publish/StartExport") && !e.Uri.LocalPath.EndsWith("/Shared/Complete") &&
                _exportStateManager.State == ExportState.Running)
            {
                SetStartPublishingButtonEnabled(e.Uri.LocalPath.Contains("/Publish"));
            }
        } 

        /// <summary>
        /// Watches navigation targets to end the web interaction: the finishing paths end it as a
        /// success and a path containing "/Login/Cancelled" ends it as a cancel; any other target
        /// only proceeds.
        /// </summary>
        private void OnWebBrowserNavigating(Object sender, System.Windows.Navigation.NavigatingCancelEventArgs e)
        {
            // Navigations without a URI are ignored.
            if (e == null || e.Uri == null || e.Uri.LocalPath == null)
            {
                return;
            }

            // Success disables Start Publishing before StopWebApp, so the button cannot be pressed
            // while the upload moves on.
            if (e.Uri.LocalPath.EndsWith("/Publish/StartExport") || e.Uri.LocalPath.EndsWith("/Shared/Complete"))
            {
                SetStartPublishingButtonEnabled(false);
                StopWebApp(false);
            }
            else if (e.Uri.LocalPath.Contains("/Login/Cancelled"))
            {
                // A cancelled login releases the waiting caller with UserCancelled set to true.
                StopWebApp(true);
            }
        }

        /// <summary>
        /// Stores the flag and reapplies all task button states at once, so the stored flag and the
        /// button stay in step.
        /// </summary>
        private void SetStartPublishingButtonEnabled(Boolean isEnabled)
        {
            _isStartPublishingEnabled = isEnabled;
            UpdateTaskButtonsState();
        }

        /// <summary>
        /// Handles the progress model's login request by navigating the embedded browser on the UI
        /// thread, then blocking the calling thread until StopWebApp signals, and reports back
        /// whether the user cancelled.
        /// </summary>
        private void ProgressModelQueryLogin(Object sender, QueryLoginEventArgs e)
        {
            _userControl.Dispatcher.Invoke(new Action(() =>
            {
                // Reset runs before navigation and within the synchronous Invoke, so a signal left
                // over from an earlier interaction cannot release the wait below.
                _webAppInteractionFinished.Reset();
                _userControl.webBrowser.Navigate(new Uri(e.GetAccountURL, UriKind.RelativeOrAbsolute));
            }));

            // Waits with no timeout; only StopWebApp releases it, whether from navigation, a
            // cancel command, the close button or the return to Stopped.
            _webAppInteractionFinished.WaitOne();
            e.UserCancelled = _userCanceled;
        }

        /// <summary>
        /// Shows model-supplied message text as a warning dialog owned by the export window.
        /// </summary>
        private void OnExportModelShowMessage(String e)
        {
            _errorHandler.ReportModalError(Window.GetWindow(_userControl), "Export",
                e, LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export/Warning"));
        }

        /// <summary>
        /// Detaches the model, state, browser and button handlers attached in Initialize, so the
        /// models do not keep this view reachable after it closes.
        /// </summary>
        public override void Shutdown()
        {
            _exportStateManager.PropertyChanged -= OnExportStateManagerPropertyChanged;
            _exportTypeSelectorModel.PropertyChanged -= OnExportTypeSelectorModelPropertyChanged;
            
            ExportModel.ProgressModel.TransformationFinished -= ProgressModel_TransformationFinished;
            ExportModel.ShowMessage -= OnExportModelShowMessage;
            ExportModel.ProgressModel.QueryLogin -= ProgressModelQueryLogin;

            _userControl.webBrowser.Navigating -= OnWebBrowserNavigating;
            _userControl.webBrowser.LoadCompleted -= OnWebBrowserLoadCompleted;
            _userControl.webBrowser.Navigated -= OnWebBrowserNavigated;

            _userControl.CloseBtn.Click -= new RoutedEventHandler(OnExportControlCloseBtnClick);
            _userControl.PART_ButtonMaximize.Click -= new RoutedEventHandler(OnExportControlMaximizeBtnClick);
            _userControl.HelpBtn.Click -= new RoutedEventHandler(OnHelpBtnClick);
            _userControl.Loaded -= new RoutedEventHandler(OnUserControlLoaded);

            // Passes the view and its control to MemDebug.ShouldCollect before the base shutdown
            // runs.
            MemDebug.ShouldCollect(this, "Export", "View");
            MemDebug.ShouldCollect(_userControl, "Export", "Control");

            base.Shutdown();
        }

        /// <summary>
        /// Adds nothing to the base behaviour.
        /// </summary>
        public override void CreateChildViews()
        {
            base.CreateChildViews();
        }

        #endregion

        #region Private Classes

        /// <summary>
        /// Binding source for the completion dialog; ProgressModel_TransformationFinished fills it
        /// before the dialog is shown.
        /// </summary>
        private class ExportFinishContext : INotifyPropertyChanged
        {
            #region Fields

            private Visibility _showExplorerBtn;
            private Visibility _showMediaPlayerBtn;
            private Visibility _showQuickTimeBtn;
            private Visibility _showWebBrowserBtn;
            private String _openTextBlockText;
            private String _finishedMessage;
            private Visibility _openTextBlockVisibility;
            private Visibility _finishedTextBlockVisibility;

            #endregion

            #region Public Properties

            /// <summary>
            /// Determines visibility of "Explorer" button
            /// </summary>
            public Visibility ShowExplorerBtn
            {
                get { return _showExplorerBtn; }
                set
                {
                    _showExplorerBtn = value;
                    OnPropertyChanged("ShowExplorerBtn");
                }
            }

            /// <summary>
            /// Determines visibility of "Media Player" button.
            /// </summary>
            public Visibility ShowMediaPlayerBtn
            {
                get { return _showMediaPlayerBtn; }
                set
                {
                    _showMediaPlayerBtn = value;
                    OnPropertyChanged("ShowMediaPlayerBtn");
                }
            }

            /// <summary>
            /// Determines visibility of "QuickTime" button.
            /// </summary>
            public Visibility ShowQuickTimeBtn
            {
                get { return _showQuickTimeBtn; }
                set
                {
                    _showQuickTimeBtn = value;
                    OnPropertyChanged("ShowQuickTimeBtn");
                }
            }

            /// <summary>
            /// Determines visibility of "Web Browser" button.
            /// </summary>
            public Visibility ShowWebBrowserBtn
            {
                get { return _showWebBrowserBtn; }
                set
                {
                    _showWebBrowserBtn = value;
                    OnPropertyChanged("ShowWebBrowserBtn");
                }
            }

            /// <summary>
            /// Returns text of "Open In..." text block.
            /// </summary>
            public String OpenTextBlockText
            {
                get { return _openTextBlockText; }
                set
                {
                    _openTextBlockText = value;
                    OnPropertyChanged("OpenTextBlockText");
                }
            }

            /// <summary>
            /// Returns text of "Finish" text block.
            /// </summary>
            public String FinishedMessage
            {
                get { return _finishedMessage; }
                set
                {
                    _finishedMessage = value;
                    OnPropertyChanged("FinishedMessage");
                }
            }

            /// <summary>
            /// Returns visibility of "Open In..." text block.
            /// </summary>
            public Visibility OpenTextBlockVisibility
            {
                get { return _openTextBlockVisibility; }
                set
                {
                    _openTextBlockVisibility = value;
                    OnPropertyChanged("OpenTextBlockVisibility");
                }
            }

            /// <summary>
            /// Returns visibility of "Finished" text block.
            /// </summary>
            public Visibility FinishedTextBlockVisibility
            {
                get { return _finishedTextBlockVisibility; }
                set
                {
                    _finishedTextBlockVisibility = value;
                    OnPropertyChanged("FinishedTextBlockVisibility");
                }
            }

            #endregion

            #region INotifyPropertyChanged Members

            /// <summary>
            /// Setters above raise this event on every assignment, even when the value is
            /// unchanged.
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Copies the delegate to a local first, so a handler removed on another thread between
            /// the check and the call cannot leave a null reference.
            /// </summary>
            protected virtual void OnPropertyChanged(String propertyName)
            {
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs(propertyName));
                }
            }

            #endregion
        }

        /// <summary>
        /// Which command started the current run; UpdateTaskButtonsState uses it to choose the
        /// cancel button.
        /// </summary>
        private enum ExportProcessType
        {
            /// <summary>
            /// Value after the state returns to Stopped; it takes the default branch like
            /// FileExport.
            /// </summary>
            Unknown = 0,
            FileExport = 1,
            CreateImage = 2,
            BurnDisc = 3,
        }

        #endregion

        #region IViewEnableState Members

        #region Fields

        /// <summary>
        /// Starts enabled; OnExportStateManagerPropertyChanged changes it whenever the export state
        /// changes.
        /// </summary>
        private Boolean _isViewEnabled = true;

        #endregion

        #region Public Properties

        /// <summary>
        /// Part of IViewEnableState, set along with the sibling views so that this view is disabled
        /// while an export is not Stopped.
        /// </summary>
        public Boolean IsViewEnabled
        {
            get { return _isViewEnabled; }
            set
            {
                // Change notification is raised only for a real change, so repeated sets with the
                // same value stay silent.
                if (value != _isViewEnabled)
                {
                    _isViewEnabled = value;
                    OnPropertyChanged("IsViewEnabled");
                }
            }
        }

        #endregion

        #endregion
    }
}
