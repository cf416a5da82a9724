/*
 * Manages the export format choice: it picks a transformer through the transformer service,
 * applies presets and a stereoscopic type to the export model's collection, and raises
 * property-change notifications for the views. Initialize must run first, because it resolves the
 * services and the root models and subscribes to their events; Shutdown removes those
 * subscriptions. The setters (SetTransformer, SetPreset and SetS3DType) set a pending flag and
 * then run a command on the export model. The ExportDocumentChanged handler later reads those
 * flags, raises the matching notifications and, after a transformer change, picks a preset. A
 * TargetType change on the type selector resolves a transformer again, and while export is loading
 * it starts a background probe whose result is applied back on the UI thread.
 */
using Braveren.NGStudio.EditorComponents.Export.Settings.Stereoscopic;

namespace Braveren.NGStudio.EditorComponents.Export.Settings.ExportFormat
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Windows.Threading;
    using Braveren.AppFramework;
    using Braveren.AppFramework.WPF;
    using Braveren.NGStudio.EditorComponents.Export.ExportTypeSelector;
    using Braveren.NGStudio.EditorComponents.Export.Tools;
    using Braveren.NGStudio.EditorComponents.Util;
    using Braveren.NGStudio.ElromexTools;
    using Braveren.TaltaNia;
    using IExportModel = Export.IExportModel;
    using Braveren.LocalizationTools;

    /// <summary>
    /// Export format model.
    /// </summary>
    public class ExportFormatModel : Model, IExportFormatModel
    {
        #region private members

        /// <summary>
        /// Default transformer "AVI".
        /// </summary>
        public const string DefaultFileTransformerName = "AVI";

        /// <summary>
        /// Default transformer "DVD".
        /// </summary>
        public const string DefaultDiskTransformerName = "DVD";

        /// <summary>
        /// Default transformer "Nintendo Wii".
        /// </summary>
        public const string DefaultDeviceTransformerName = "Nintendo WII";

        /// <summary>
        /// Stereoscopic parameter mask id for XDCAM Codec.
        /// </summary>
        public const int StereoscopicMaskParameterId = 13;

        /// <summary>
        /// Stereoscopic parameter id for XDCAM Codec.
        /// </summary>
        public const int StereoscopicParameterId = 12;
        /// <summary>
        /// Static, so every instance shares it. SetPreset sets it to true only when the applied
        /// preset's ID is 1000 or 1100, and to false for any other non-null preset; a null preset
        /// leaves it unchanged.
        /// </summary>
        public static bool chooseSmartFlag;

        /// <summary>
        /// Width parameter id.
        /// </summary>
        private int WidthParameterId = 0;

        /// <summary>
        /// Height parameter id.
        /// </summary>
        private int HeightParameterId = 1;

        /// <summary>
        /// Dispatcher for for this model.
        /// </summary>
        private Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

        /// <summary>
        /// Transformer service.
        /// </summary>
        private ITransformerService _transformerService;

        /// <summary>
        /// Export type selector model.
        /// </summary>
        private IExportTypeSelectorModel _exportTypeSelectorModel;

        /// <summary>
        /// Export model.
        /// </summary>
        private IExportModel _exportModel;

        /// <summary>
        /// Export settings manager.
        /// </summary>
        private IExportSettingsManager _exportSettingsManager;

        /// <summary>
        /// Error handler
        /// </summary>
        private IErrorHandler _errorHandler;

        /// <summary>
        /// Defines whether transformer have been changed.
        /// </summary>
        private bool _transformerUpdate = false;

        /// <summary>
        /// Defines whether preset have been changed.
        /// </summary>
        private bool _presetUpdate = false;

        /// <summary>
        /// Defines whether S3D type have been changed.
        /// </summary>
        private bool _s3dTypeUpdate = true;

        /// <summary>
        /// S3dType default list.
        /// </summary>
        private List<S3DType> _S3DDefaultList = new List<S3DType>();

        /// <summary>
        /// Defines whether we're in cloud export mode 
        /// </summary>
        private bool _isCloudExport;

        /// <summary>
        /// Preset type environment.
        /// </summary>
        private ConditionEnvironment _env = new ConditionEnvironment();

        #endregion

        #region public members

        /// <summary>
        /// Event fires when query settings.
        /// </summary>
        public event EventHandler<QuerySettingsEventArgs> QuerySettings;

        /// <summary>
        /// Event fires when DeviceAccess changed.
        /// </summary>
        public event EventHandler DeviceAccessChanged;
        
        #endregion

        #region IModel implementation

        /// <summary>
        /// Gets Description property.
        /// </summary>
        public string Description
        {
            get { return "Export format model"; }
        }

        #endregion

        #region IExportFormatModel implementation

        /// <summary>
        /// Gets exported file Video format.
        /// </summary>
        public VideoFormat ExportVideoFormat
        {
            // Reads through to the root export model that Initialize resolves, so Initialize must
            // have run before this is used.
            get { return _exportModel.ExportVideoFormat; }
        }

        /// <summary>
        /// Initialize model.
        /// </summary>
        /// <param name="info">MVC information.</param>
        public override void Initialize(MVCInfo info)
        {
            // Each required dependency is checked right after it is looked up, and a missing one
            // stops Initialize with InvalidOperationException before base.Initialize is reached.
            _transformerService = PublicInterface.Get<ITransformerService>();
            if (_transformerService == null)
            {
                throw new InvalidOperationException("Can't get TransformerService");
            }

            // These subscriptions pair with the removals in Shutdown; one handler forwards
            // settings queries and the other reacts to transformer service notifications.
            _transformerService.QuerySettings += OnTransformerServiceQuerySettings;
            _transformerService.Notification += OnTransformerServiceNotification;

            // The root model must itself implement IExportModel; the same root is then searched
            // for the type selector model.
            _exportModel = FindRootModel() as IExportModel;
            if (_exportModel == null)
            {
                throw new InvalidOperationException("Can't get ExportModel");
            }

            _exportModel.ExportDocumentChanged += OnExportModelExportDocumentChanged;

            // The selector is used through its interface, both to watch TargetType changes and to
            // switch TargetType when activation fails.
            _exportTypeSelectorModel = FindRootModel().FindModel(typeof(ExportTypeSelectorModel), false) as IExportTypeSelectorModel;
            if (_exportTypeSelectorModel == null)
            {
                throw new InvalidOperationException("Can't get ExportTypeSelectorModel");
            }

            _exportTypeSelectorModel.PropertyChanged += OnExportTypeSelectorModelPropertyChanged;

            _exportSettingsManager = PublicInterface.Get<IExportSettingsManager>();
            if (_exportSettingsManager == null)
            {
                throw new InvalidOperationException("Can't get IExport settings manager");
            }

            _errorHandler = PublicInterface.Get<IErrorHandler>();
            if (_errorHandler == null)
            {
                throw new InvalidOperationException("IErrorHandler implementation is not found");
            }

            // Unlike the services above, a null result here is not an error; it only decides
            // whether the multi-stream entry is offered.
            var pixieHandler = PublicInterface.Get<IPixieHandler>();

            // Fills the lookup list that GetS3DType uses to match an entry's Value and that
            // GetS3DTypes uses to test an entry's Mask. Default goes first. The list is only
            // appended to, so a second call to Initialize would add duplicate entries.
            _S3DDefaultList.Add(S3DType.Default);
            
            _S3DDefaultList.Add(new S3DType(LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export.Settings.ExportFormat.S3DType.Anaglyph"), 1, 1));
            _S3DDefaultList.Add(new S3DType(LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export.Settings.ExportFormat.S3DType.AnaglyphCrossedEyed"), 2, 2));
            _S3DDefaultList.Add(new S3DType(LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export.Settings.ExportFormat.S3DType.SideBySide50"), 4, 3));
            _S3DDefaultList.Add(new S3DType(LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export.Settings.ExportFormat.S3DType.SideBySide50CrossedEyed"), 8, 4));
            _S3DDefaultList.Add(new S3DType(LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export.Settings.ExportFormat.S3DType.TopAndBottom50"), 16, 5));
            _S3DDefaultList.Add(new S3DType(LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export.Settings.ExportFormat.S3DType.TopAndBottom50CrossedEyed"), 32, 6));
            // A missing handler counts as the feature being enabled, so the multi-stream entry is
            // added in that case too.
            if (pixieHandler == null || pixieHandler.IsFeatureEnabled(PixieFeatureenum.StereoscopicMultiStream))
            {
                _S3DDefaultList.Add(new S3DType(LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export.Settings.ExportFormat.S3DType.MultiStream"), 1024, 11));
            }

            // The base initialization runs last, only after every lookup and subscription has
            // succeeded.
            base.Initialize(info);
        }

        /// <summary>
        /// Shutdown model.
        /// </summary>
        /// <returns>If shutdown succesful true, otherwis false.</returns>
        public override bool Shutdown()
        {
            // Undoes the four subscriptions made in Initialize; the fields are used without null
            // checks, so this needs Initialize to have completed.
            _exportModel.ExportDocumentChanged -= OnExportModelExportDocumentChanged;
            _exportTypeSelectorModel.PropertyChanged -= OnExportTypeSelectorModelPropertyChanged;

            _transformerService.QuerySettings -= OnTransformerServiceQuerySettings;
            _transformerService.Notification -= OnTransformerServiceNotification;

            return base.Shutdown();
        }

        /// <summary>
        /// Transformer service notification handler.
        /// </summary>
        /// <param name="sender">Sender object (should be transformer service).</param>
        /// <param name="e">Notification event args.</param>
        private void OnTransformerServiceNotification(object sender, NotificationEventArgs e)
        {
            // The notification can arrive on another thread. BeginInvoke queues the handling on
            // the dispatcher captured when the model was constructed and returns without waiting
            // for it.
            _dispatcher.BeginInvoke((Action)(() =>
                                            {
                // The Param string selects one of three responses; any other value is ignored.
                if (e.Param == "ActivationFeatureFailed")
                {
                    // If Cloud Encoding export target is selected and encoder send this event, 
                    // it's unlicensed trial. Switch to one asset per file export.
                    if (_exportTypeSelectorModel.TargetType == ExporterDefines.WebTargetGuid)
                    {
                        // Setting TargetType raises PropertyChanged on the selector, which
                        // re-enters OnExportTypeSelectorModelPropertyChanged and resolves a
                        // transformer for the new target.
                        _exportTypeSelectorModel.TargetType = ExporterDefines.FileTargetGuid;
                    }
                    else
                    {
                        // If one of features disabled - select default transformer
                        var transformer = GetDefaultTransformer();
                        // GetDefaultTransformer returns null when no listed transformer has one of
                        // the three default names; in that case the current selection stays as it
                        // is.
                        if (transformer != null)
                        {
                            SetTransformer(transformer.Value);
                        }
                    }
                }
                else if (e.Param == "SetAsActiveParameterSetFailed")
                {
                    // Shows a modal warning first, then falls back to a default transformer in the
                    // same way as an activation failure does.
                    _errorHandler.ReportModalError(null, "Export",
                             LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export.ExportFormat.ExportFormatModel/SetAsActiveParameterSetFailed"),
                             LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export/Warning"));

                    var transformer = GetDefaultTransformer();
                    if (transformer != null)
                    {
                        SetTransformer(transformer.Value);
                    }
                }
                else if (e.Param == "InvalidParameterSet")
                {
                    _errorHandler.ReportModalError(null, "Export",
                             LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export.ExportFormat.ExportFormatModel/InvalidParameter"),
                             LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export/Warning"));

                    // Re-applies the transformer and preset stored in the collection.
                    // SetTransformer returns early when that transformer equals the service's
                    // current one, so this step only has an effect when the two differ.
                    SetTransformer(GetTransformer());
                    var preset = GetPreset();
                    if (preset != null)
                    {
                        SetPreset(preset);
                    }
                }
            }));
        }

        /// <summary>
        /// ExportDocument changed event handler.
        /// </summary>
        /// <param name="sender">Object that initiate this event.</param>
        /// <param name="e">EventArgs for this event.</param>
        private void OnExportModelExportDocumentChanged(object sender, EventArgs e)
        {
            // Notify that preset details have been changed to update UI in PresetDetailsView
            // should be called each time document have been changed.
            OnPropertyChanged("PresetDetailsSettings");

            // SetPreset, SetS3DType and SetTransformer set these flags before running their
            // commands; this handler consumes each flag once and resets it, so later document
            // changes do not repeat the notifications. _s3dTypeUpdate starts as true, so the first
            // document change also announces SelectedS3DType.
            if (_presetUpdate)
            {
                OnPropertyChanged("SelectedPreset");
                OnPropertyChanged("SelectedS3DType");

                _presetUpdate = false;
            }

            if (_s3dTypeUpdate)
            {
                OnPropertyChanged("SelectedS3DType");

                _s3dTypeUpdate = false;
            }

            // After a transformer change it notifies device-access listeners, refreshes the
            // transformer and preset bindings, and then picks a preset for the new transformer.
            // The flag is cleared before SetPreset, which sets _presetUpdate so that the next
            // document change handles the preset.
            if (_transformerUpdate)
            {
                if (DeviceAccessChanged != null)
                {
                    DeviceAccessChanged(this, EventArgs.Empty);
                }

                OnPropertyChanged("SelectedTransformer");
                _transformerUpdate = false;

                OnPropertyChanged("UpdatePresets");

                // The saved preset is preferred only if it exists, is not -1, appears in the
                // filtered GetPresets list and passes CheckConditions in _env with no action.
                var savedPreset = _exportSettingsManager.GetPreset();
                IOperatorPreset targetPreset = null;

                // load saved preset only if its not a "None" (-1) preset AND it meets the context.
                foreach (IOperatorPreset preset in GetPresets())
                {
                    // For example, if the saved ID is 5 but preset 5's conditions return an action
                    // other than None, it is skipped and the fallback loop below takes the first
                    // preset that passes.
                    if (savedPreset.HasValue &&
                        savedPreset.Value != -1 &&
                        preset.PresetID == savedPreset.Value &&
                        preset.CheckConditions(null, MTime.Zero, _env) == Braveren.TaltaNia.ConditionAction.None)
                    {
                        targetPreset = preset;
                        break;
                    }
                }

                // select preset if available.
                if (targetPreset == null)
                {
                    // choose first one which meets the context.
                    foreach (IOperatorPreset preset in GetPresets())
                    {
                        if (preset.CheckConditions(null, MTime.Zero, _env) == Braveren.TaltaNia.ConditionAction.None)
                        {
                            targetPreset = preset;
                            break;
                        }
                    }
                }
                  
                // If no preset qualifies, targetPreset stays null and SetPreset returns without
                // changing anything.
                SetPreset(targetPreset);

                OnPropertyChanged("SelectedS3DType");
            }
        }

        /// <summary>
        /// Transformer service parameters querry handler.
        /// </summary>
        /// <param name="sender">Transformer service that initialize this event.</param>
        /// <param name="e">Querry settings args.</param>
        private void OnTransformerServiceQuerySettings(object sender, QuerySettingsEventArgs e)
        {
            // Re-raises the event with this model as sender, so subscribers see the model rather
            // than the service.
            if (QuerySettings != null)
            {
                QuerySettings(this, e);
            }
        }

        /// <summary>
        /// Gets default transformer.
        /// </summary>
        /// <returns>Default transmormer.</returns>
        private OperatorId? GetDefaultTransformer()
        {
            // Returns the first transformer, in list order, whose name matches any of the three
            // defaults, so the list position decides which one wins rather than the order of the
            // constants.
            OperatorId? id = null;

            var transformerList = GetTransformers();
            if ((transformerList != null) && (transformerList.Count > 0))
            {
                foreach (var trans in transformerList)
                {
                    if (
                        trans.name == DefaultDiskTransformerName ||
                        trans.name == DefaultFileTransformerName ||
                        trans.name == DefaultDeviceTransformerName
                        )
                    {
                        id = trans.ID;
                        break;
                    }
                }
            }

            return id;
        }

        /// <summary>
        /// Resolves the transformer the same way as the TargetType handler, then deliberately
        /// applies a different one. If the resolved ID equals the first entry, the second entry is
        /// used; otherwise the first. With a single entry, that entry is used. Called after the
        /// smart-info probe finishes.
        /// </summary>
        private void newSetTypeSelectorModelProperty()
        {
            // Resolution falls back from the saved transformer to a default name and then to the
            // first entry. When the list is null or empty, id stays null and the indexing further
            // down is never reached.
            var transformerList = GetTransformers();
            var savedTrans = _exportSettingsManager.GetTransformer();
            OperatorId? id = null;
            if ((transformerList != null) && (transformerList.Count > 0))
            {
                if (!id.HasValue)
                {
                    if (savedTrans.HasValue)
                    {
                        foreach (var trans in transformerList)
                        {
                            if (trans.ID.Operator == savedTrans.Value)
                            {
                                id = trans.ID;
                                break;
                            }
                        }
                    }
                }

                if (!id.HasValue)
                {
                    id = GetDefaultTransformer();
                }

                if (!id.HasValue)
                {
                    id = transformerList[0].ID;
                }
            }
            if (id.HasValue)
            {
                // For example, with the list [A, B, C]: if A resolves, B is applied; if C
                // resolves, A is applied; with only [A], A is applied.
                if (id == transformerList[0].ID && transformerList.Count > 1) { id = transformerList[1].ID; }
                else { id = transformerList[0].ID; }
                SetTransformer(id.Value);
                OnPropertyChanged("UpdateTransformers");
                OnPropertyChanged("UpdatePresets");
            }
        }
        #region ExportTypeSelectorModel event handlers

        /// <summary>
        /// Handles evens from ExportTypeSelectorModel.
        /// </summary>
        /// <param name="sender">ExportTypeSelectorModel.</param>
        /// <param name="e">EventArgs for this event.</param>
        private void OnExportTypeSelectorModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only TargetType changes are handled; other property names are ignored.
            if (e.PropertyName == "TargetType")
            {
                var transformerList = GetTransformers();
                // The order is the transformer whose Operator matches the saved one, then the
                // first with a default name, then the first in the list.
                var savedTrans = _exportSettingsManager.GetTransformer();
                OperatorId? id = null;
                if ((transformerList != null) && (transformerList.Count > 0))
                {
                    if (!id.HasValue)
                    {
                        if (savedTrans.HasValue)
                        {
                            foreach (var trans in transformerList)
                            {
                                if (trans.ID.Operator == savedTrans.Value)
                                {
                                    id = trans.ID;
                                    break;
                                }
                            }
                        }
                    }

                    if (!id.HasValue)
                    {
                        id = GetDefaultTransformer();
                    }

                    if (!id.HasValue)
                    {
                        id = transformerList[0].ID;
                    }
                }
                // SetTransformer ignores a transformer equal to the service's current one, but the
                // two notifications are raised anyway so the views refresh their lists for the new
                // target.
                if (id.HasValue)
                {
                    SetTransformer(id.Value);
                    OnPropertyChanged("UpdateTransformers");
                    OnPropertyChanged("UpdatePresets");
                }

                // The static loading flag starts a one-off probe on a background thread, which
                // waits 2 seconds and then calls GenSmartInfo away from the UI thread.
                if (ExportControl.isExportLoading)
                {
                    bool getSmartFlag = false;
                    // getSmartFlag is a captured local: the worker thread writes it and the Invoke
                    // lambda reads it.
                    Thread judgeSmartParseThread = new Thread(delegate ()
                    {
                        Thread.Sleep(2000);
                        getSmartFlag = SmartParseDll.GenSmartInfo();
                        // Invoke at Send priority blocks the worker until the UI work is done.
                        // That work copies the result into the static flags of ExportModel and
                        // ExportFormatView, applies the alternate transformer, and hides the
                        // loading text and grid.
                        showLoading.exportControl.Dispatcher.Invoke(DispatcherPriority.Send, new Action(() =>
                        {
                            ExportModel.judgeSmartFlag = ExportFormatView.isSmartFlag = getSmartFlag;
                            newSetTypeSelectorModelProperty();
                            showLoading.exportControl.myText.Visibility = System.Windows.Visibility.Collapsed;
                            showLoading.exportControl.myGrid.Visibility = System.Windows.Visibility.Collapsed;
                            // Both branches pass the probe result straight to SetSMT.
                            if (getSmartFlag)
                            {
                                BufferQueDll.SetSMT(true);
                            }
                            else
                            {
                                BufferQueDll.SetSMT(false);
                            }
                            // Clearing the flag stops later TargetType changes from starting
                            // another probe.
                            ExportControl.isExportLoading = false;
                        }));
                    });
                    judgeSmartParseThread.Start();
                }
                 

            }
        }
        #endregion

        #region Transformer

        /// <summary>
        /// Get selected transformer.
        /// </summary>
        /// <returns>Current transformer.</returns>
        public OperatorId GetTransformer()
        {
            // Reads the transformer stored in the export collection, which can differ from the
            // service's CurrentTransformer.
            return _exportModel.ExportCollection.Transformer;
        }

        /// <summary>
        /// Set current transformer.
        /// </summary>
        /// <param name="transformer">Transformer for seting.</param>
        public void SetTransformer(OperatorId transformer)
        {
            // There are two early exits: a transformer equal to the service's current one is a
            // no-op with no flag and no command, and default(OperatorId) is rejected so an unset
            // ID is never applied.
            if (transformer == _transformerService.CurrentTransformer)
            {
                return;
            }

            if (transformer == default(OperatorId))
            {
                return;
            }

            // The service is updated first, the choice is then saved by its Operator, and the flag
            // is set before the command runs, so a document change that follows is treated as a
            // transformer change.
            _transformerService.CurrentTransformer = transformer;

            _exportSettingsManager.SelectTransformer(transformer.Operator);
            _transformerUpdate = true;
            _exportModel.ExecuteSelectTransformerCommand(transformer);
        }

        /// <summary>
        /// Get transformers list.
        /// </summary>
        /// <returns>List of IOperatorTypeDescription.</returns>
        public IList<IOperatorTypeDescription> GetTransformers()
        {
            // This is the same list that GetDefaultTransformer and the TargetType resolution walk
            // through.
            return _transformerService.Transformers;
        }
        #endregion

        #region Preset

        /// <summary>
        /// Select preset.
        /// </summary>
        /// <param name="preset">Preset for selecting.</param>
        public void SetPreset(IOperatorPreset preset)
        {
            // A null preset changes nothing: no setting, no flag and no command.
            if (preset == null)
            {
                return;
            }

            _exportSettingsManager.SelectPreset(preset.PresetID);
            // The smart flag depends on the preset ID alone.
            if ((1000 == preset.PresetID || 1100 == preset.PresetID))
                chooseSmartFlag = true;
            else
                chooseSmartFlag = false;
            // Set before applying the preset so that the following document change notifies
            // SelectedPreset and SelectedS3DType.
            _presetUpdate = true;
            _exportModel.ExecuteApplyPresetCommand(preset);
        }

        /// <summary>
        /// Select preset.
        /// </summary>
        /// <param name="presetID">Preset name for selecting.</param>
        public void SetPreset(int presetID)
        {
            // Searches the filtered presets and applies the first one with a matching ID; if there
            // is no match, nothing happens, so a preset hidden by the HD check cannot be selected
            // by ID.
            foreach (IOperatorPreset preset in GetPresets())
            {
                if (preset.PresetID == presetID)
                {
                    SetPreset(preset);
                    break;
                }
            }
        }

        /// <summary>
        /// Get selected preset.
        /// </summary>
        /// <returns>Current preset.</returns>
        public IOperatorPreset GetPreset()
        {
            return _exportModel.ExportCollection.Preset;
        }

        /// <summary>
        /// Get Presets list.
        /// </summary>
        /// <returns>List of IPreset.</returns>
        public IEnumerable<IOperatorPreset> GetPresets()
        {
            // This is an iterator: the body runs only when the result is enumerated, and each
            // enumeration reads and filters the service presets again. All filtering is done
            // before the first item is yielded.
            if (_transformerService.CurrentTransformerPresets != null)
            {
                IList<IOperatorPreset> list = _transformerService.CurrentTransformerPresets;

                var pixieHandler = PublicInterface.Get<IPixieHandler>();
                for (int i = 0; i < list.Count; i++)
                {
                    int width = 0;
                    // Parameters 0 and 1 are parsed as width and height. A parse failure is logged
                    // and leaves the value at 0, which passes the size test, so that preset is
                    // kept.
                    if (!int.TryParse(list[i].GetParameterValue(WidthParameterId), out width))
                    {
                        ExportDebug.Write(ExportDebugLevel.Error, "Can't get preset width.");
                    }

                    int height = 0;
                    if (!int.TryParse(list[i].GetParameterValue(HeightParameterId), out height))
                    {
                        ExportDebug.Write(ExportDebugLevel.Error, "Can't get preset height.");
                    }

                    // Without the HD export feature, presets wider than 1920 or taller than 1088
                    // are dropped. For example, 1920x1088 is kept because the test is
                    // greater-than, while 3840x2160 is dropped.
                    if (!pixieHandler.IsFeatureEnabled(PixieFeatureenum.HDExport))
                    {
                        if (((width > 1920) || (height > 1088)))
                        {
                            // After RemoveAt, i is decremented so that the entry which shifts into
                            // slot i is checked next rather than skipped.
                            list.RemoveAt(i);
                            i--;
                        }
                    }
                }

                foreach (var iop in list)
                {
                    yield return iop;
                }
            }
        }

        #endregion

        #region S3DType

        /// <summary>
        /// Get S3DType item of current preset.
        /// </summary>
        /// <returns>S3DType item of current preset.</returns>
        public S3DType GetS3DType()
        {
            // Default is returned when there is no parameter set, no stereoscopic parameter, or no
            // list entry whose Value matches.
            S3DType s3dType = S3DType.Default;

            IOperatorProperty parameterSet = _exportModel.ExportCollection.ParameterSet;
            if (parameterSet != null)
            {
                IParameter param = parameterSet.GetParameter(StereoscopicParameterId);
                if (param != null)
                {
                    // Takes the value at time zero and casts it to an int-typed value; a parameter
                    // of any other type would throw InvalidCastException.
                    var value = (TypedParameterValue<int>)param.InterpolatedValue(MTime.Zero);


                    foreach (var s3d in _S3DDefaultList)
                    {
                        if (s3d.Value == value.Value)
                        {
                            s3dType = s3d;
                            break;
                        }
                    }
                }
            }

            return s3dType;
        }

        /// <summary>
        /// Get S3DType list.
        /// </summary>
        /// <returns>List of S3DType.</returns>
        public IEnumerable<S3DType> GetS3DTypes()
        {
            // Returns an empty list when the service has no parameter set or no mask parameter;
            // otherwise Default is always appended last, even for a mask of 0.
            List<S3DType> types = new List<S3DType>();

            // The available types come from the service's current parameter set, while GetS3DType
            // reads the selected one from the export collection.
            IOperatorProperty parameterSet = _transformerService.CurrentTransformerParameterSet;
            if (parameterSet != null)
            {
                IParameter param = parameterSet.GetParameter(StereoscopicMaskParameterId);
                if (param != null)
                {
                    var mask = (TypedParameterValue<int>)param.InterpolatedValue(MTime.Zero);

                    int maskValue = mask.Value;

                    if (maskValue != 0)
                    {
                        foreach (var s3d in _S3DDefaultList)
                        {
                            // For example, a mask value of 6 keeps every entry whose Mask has bit
                            // 2 or bit 4 set.
                            if ((maskValue & s3d.Mask) != 0)
                            {
                                types.Add(s3d);
                            }
                        }
                    }

                    types.Add(S3DType.Default);
                }
            }

            return types;
        }

        /// <summary>
        /// Set S3DType for current preset.
        /// </summary>
        /// <param name="type">S3DType settings.</param>
        public void SetS3DType(S3DType type)
        {
            if (type != null)
            {
                // Builds one interpolation action that sets the stereoscopic parameter to
                // type.Value and runs it through the export model. The update flag is then set
                // whatever the returned result is.
                OperatorInterpolationAction[] actions = new OperatorInterpolationAction[] { ExportUtils.GetInterpolationAction(StereoscopicParameterId, type.Value) };

                bool result = false;
                _exportModel.ExecuteInterpolationCommand(actions, false, ref result);
                _s3dTypeUpdate = true;
            }
        }

        #endregion

        #region PreProcessingType

        /// <summary>
        /// Get current PreProcessingType.
        /// </summary>
        /// <returns>PreProcessingType type.</returns>
        public PreProcessingType GetPreProcessingType()
        {
            // The export mode is held by the transformer service rather than by this model.
            return _transformerService.CurrentExportMode;
        }

        /// <summary>
        /// Set current PreProcessingType.
        /// </summary>
        /// <param name="type">PreProcessingType type to set.</param>
        public void SetPreProcessingType(PreProcessingType type)
        {
            // There is no equality check, so every call raises SelectedPreProcessingType.
            _transformerService.CurrentExportMode = type;

            OnPropertyChanged("SelectedPreProcessingType");
        }

        #endregion

        #region TransformerSettings

        /// <summary>
        /// Get transformer parameter set description.
        /// </summary>
        /// <returns>Transformer parameter set description.</returns>
        public IOperatorPropertyDescription GetParameterSetDetails()
        {
            // Describes the current transformer's parameter set as the service reports it.
            return _transformerService.GetCurrentTransformerParameterSetDescription();
        }

        #endregion

        #region Editor Descriotion

        /// <summary>
        /// Get current editor descriptions.
        /// </summary>
        /// <returns>List of operator editor descrition.</returns>
        public IList<IOperatorEditorDescription> GetEditorDescriptions()
        {
            // Returns the service's editor descriptions for the current transformer.
            return _transformerService.EditorDescriptions;
        }

        #endregion

        public bool IsCloudExport
        {
            get { return _isCloudExport; }
            set
            {
                if (_isCloudExport != value)
                {
                    _isCloudExport = value;
                    // Raised only when the value actually changes.
                    OnPropertyChanged("IsCloudExport");
                }
            }
        }
        #endregion

        #region IExportFormaitModel
        /// <summary>
        /// Exposes _env, the environment passed to CheckConditions when presets are chosen, so
        /// changes to it affect which presets qualify.
        /// </summary>
        public IConditionEnvironment ConditionEnvironment
        {
            get { return _env; }
        }
        #endregion
    }
}
