/*
 * A view lets the user pick an export transformer, a preset, a pre-processing mode and a
 * stereoscopic type, and binds these lists and captions to an ExportFormatControl. Initialize
 * fills the lists from the export format model and subscribes to its PropertyChanged; the handler
 * turns model changes into view notifications or list rebuilds. Selection setters push choices
 * back to the model through queued dispatcher operations, and a new push is skipped while the last
 * one is still pending. The main instance answers the model's QuerySettings by showing a modal
 * advanced-settings dialog, and it restores a snapshot of the settings when the user cancels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.LocalizationTools;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.Export.AdvancedSettings;
using Braveren.NGStudio.EditorComponents.Export.Controls;
using Braveren.NGStudio.EditorComponents.Export.ExportTypeSelector;
using Braveren.NGStudio.EditorComponents.Export.Settings.Stereoscopic;
using Braveren.NGStudio.EditorComponents.Export.Settings.TriggerAction;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia;
using ICommand = System.Windows.Input.ICommand;

namespace Braveren.NGStudio.EditorComponents.Export.Settings.ExportFormat
{
    /// <summary>
    /// The view id decides the role: ViewId marks the main panel, and AdvancedViewId marks the copy
    /// hosted inside the advanced-settings dialog.
    /// </summary>
    public class ExportFormatView : View, IViewEnableState
    {
        public const string ViewId = "ExportFormatView";

        public const string AdvancedViewId = "AdvancedExportFormatView";

        /// <summary>
        /// These static flags are shared by every instance; UpdateTransformers reads isSmartFlag to
        /// decide whether one particular transformer is listed.
        /// </summary>
        public static bool isSmartFlag;
        public static bool isGetSmartInfoFlag;

        /// <summary>
        /// Holds a snapshot of the trigger flags, the format model's transformer, preset and
        /// pre-processing type, and the export metadata, taken before the advanced dialog opens so
        /// that Reset can write them back on cancel.
        /// </summary>
        class AdvancedSettingsManager
        {
            bool _shutdownPC;

            bool _openFolder;

            bool _acousticNotification;

            bool _addObjectIntoDatabase;

            OperatorId _transformer;

            IOperatorPreset _preset;

            IExportFormatModel _formatModel;

            ITriggerActionModel _triggerModel;

            PreProcessingType _preProcessingType;

            IExportModel _exportModel;

            String _metadata;

            public AdvancedSettingsManager(IExportFormatModel formatModel, ITriggerActionModel triggerModel, IExportModel exportModel)
            {
                _formatModel = formatModel;

                _triggerModel = triggerModel;

                _exportModel = exportModel;

                _shutdownPC = triggerModel.EnableShutdownPC;

                _openFolder = triggerModel.EnableOpenFolder;

                _acousticNotification = triggerModel.EnableAcousticNotification;

                _addObjectIntoDatabase = triggerModel.EnableAddObjectIntoDatabase;

                _transformer = formatModel.GetTransformer();

                _preset = formatModel.GetPreset();

                _preProcessingType = formatModel.GetPreProcessingType();

                // The export model comes from an "as" cast and may be null; metadata is captured
                // only when a settings manager exists, otherwise _metadata stays null and Reset
                // skips it too.
                if (_exportModel != null && _exportModel.ExportSettingsManager != null)
                {
                    _metadata = _exportModel.ExportSettingsManager.GetMetadata();
                }
            }

            /// <summary>
            /// Restores the values in this order: trigger flags, then metadata, then transformer,
            /// preset and pre-processing type.
            /// </summary>
            public void Reset()
            {
                _triggerModel.EnableShutdownPC = _shutdownPC;

                _triggerModel.EnableOpenFolder = _openFolder;

                _triggerModel.EnableAcousticNotification = _acousticNotification;

                _triggerModel.EnableAddObjectIntoDatabase = _addObjectIntoDatabase;

                if (_exportModel != null && _exportModel.ExportSettingsManager != null)
                {
                    _exportModel.ExportSettingsManager.ReInitialize(_metadata);
                }

                _formatModel.SetTransformer(_transformer);

                _formatModel.SetPreset(_preset);

                _formatModel.SetPreProcessingType(_preProcessingType);
            }
        }

        private string _viewId;

        /// <summary>
        /// A null or empty id throws. The control's DataContext is not set here; Initialize sets
        /// it.
        /// </summary>
        public ExportFormatView(string viewId)
        {
            if (string.IsNullOrEmpty(viewId))
            {
                throw new InvalidOperationException("View id is null");
            }
            _viewId = viewId;
            _userControl = new ExportFormatControl();
            _advancedSettingsCommand = new ModelCommand(new ModelCommandExecute(ExecuteAdvancedSettingsCommand), null);
        }

        /// <summary>
        /// Null when the model is not an IExportFormatModel; the members below use it without a
        /// check, so the view needs such a model.
        /// </summary>
        private IExportFormatModel ExportFormatModel
        {
            get { return Model as IExportFormatModel; }
        }

        private IPixieHandler _pixieHandler;

        private ObservableCollection<TransformerUIEntity> _transformers = new ObservableCollection<TransformerUIEntity>();

        private ExportFormatControl _userControl;

        private IPixieHelper _isFeatureEnabled;
        public IPixieHelper IsFeatureEnabled
        {
            // Fetched on first read and cached; a null result is looked up again on the next read.
            get { return _isFeatureEnabled ?? (_isFeatureEnabled = PublicInterface.Get<IPixieHelper>()); }
        }

        private ObservableCollection<PresetUIEntity> _presets = new ObservableCollection<PresetUIEntity>();

        private ObservableCollection<PreProcessingUIEntity> _preProcessingTypes = new ObservableCollection<PreProcessingUIEntity>();

        private ObservableCollection<S3DTypeUIEntity> _S3DTypes = new ObservableCollection<S3DTypeUIEntity>();

        /// <summary>
        /// The pending push of an S3D choice to the model, kept so that a second push is not queued
        /// while this one runs.
        /// </summary>
        private DispatcherOperation _selectedS3DTypeDispatcherOperation;

        private S3DTypeUIEntity _selectedS3DType;

        public ObservableCollection<PreProcessingUIEntity> PreProcessingTypes
        {
            get
            {
                return _preProcessingTypes;
            }
        }

        public ObservableCollection<S3DTypeUIEntity> S3DTypes
        {
            get
            {
                return _S3DTypes;
            }
        }

        /// <summary>
        /// Rebuilds the stereoscopic list from the model, and a null result leaves it empty. It
        /// raises IsS3DVisible because that property depends on the list's count.
        /// </summary>
        private void UpdateS3DTypes()
        {
            S3DTypes.Clear();

            IEnumerable<S3DType> s3dTypes = ExportFormatModel.GetS3DTypes();
            if (s3dTypes != null)
            {
                foreach (S3DType s3dType in s3dTypes)
                {
                    S3DTypes.Add(new S3DTypeUIEntity(s3dType));
                }
            }

            OnPropertyChanged("IsS3DVisible");
        }

        /// <summary>
        /// Always exactly three entries, in this order: Automatic, RenderBeforeExport, Off, each
        /// with a localized label.
        /// </summary>
        private void UpdatePreProcessingTypes()
        {
            PreProcessingTypes.Clear();
            PreProcessingTypes.Add(
                new PreProcessingUIEntity(
                    PreProcessingType.Automatic,
                    LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export.Settings.ExportFormat.PreProcessingType.Automatic")));
            PreProcessingTypes.Add(
                new PreProcessingUIEntity(
                    PreProcessingType.RenderBeforeExport,
                    LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export.Settings.ExportFormat.PreProcessingType.RenderBeforeExport")));
            PreProcessingTypes.Add(
                new PreProcessingUIEntity(
                    PreProcessingType.Off,
                    LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export.Settings.ExportFormat.PreProcessingType.Off")));
        }

        public PreProcessingUIEntity SelectedPreProcessingType
        {
            get
            {
                // Maps the model's current value to its list entry; FirstOrDefault gives null when
                // no entry matches.
                PreProcessingType selectedType = ExportFormatModel.GetPreProcessingType();

                return _preProcessingTypes.FirstOrDefault(uiEntry => uiEntry.PreProcessingType == selectedType);
            }
            set
            {
                // No notification here; the model's "SelectedPreProcessingType" change is relayed
                // by OnPropertyChanged.
                ExportFormatModel.SetPreProcessingType(value.PreProcessingType);
            }
        }

        public S3DTypeUIEntity SelectedS3DType
        {
            get
            {
                return _selectedS3DType;
            }
            set
            {
                // The field is updated at once, even when the model push below is skipped.
                if (this._selectedS3DType != value)
                {
                    _selectedS3DType = value;
                    S3DType oldS3dType = ExportFormatModel.GetS3DType();

                    S3DType newS3DType = (value != null) ? value.Type : null;
                    // A null choice, or one equal to the model's current type, changes only the
                    // local field.
                    if (newS3DType != null && oldS3dType != newS3DType)
                    {
                        // While an earlier push is still queued or running, a new choice reaches
                        // only the field and not the model.
                        if (_selectedS3DTypeDispatcherOperation == null ||
                            _selectedS3DTypeDispatcherOperation.Status == DispatcherOperationStatus.Completed)
                        {
                            _selectedS3DTypeDispatcherOperation = _userControl.Dispatcher.BeginInvoke((Action)(() =>
                                {
                                    ExportFormatModel.SetS3DType(newS3DType);
                                }));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps only presets whose conditions return ConditionAction.None against the model's
        /// condition environment, checked with a null first argument at time zero.
        /// </summary>
        private void UpdatePresets()
        {
            Presets.Clear();
            foreach (IOperatorPreset preset in ExportFormatModel.GetPresets())
            {
                if (preset.CheckConditions(null, Braveren.TaltaNia.MTime.Zero, ExportFormatModel.ConditionEnvironment) == ConditionAction.None)
                {
                    Presets.Add(new PresetUIEntity(preset));
                }
            }
        }

        public ObservableCollection<PresetUIEntity> Presets
        {
            get
            {
                return _presets;
            }
        }

        public string PresetCaption
        {
            get
            {
                // For cloud export the same combo shows the "Action" caption instead of the
                // "Preset" one; the tooltip and transformer texts below switch the same way to
                // "Action" and "Destination" keys.
                if (!ExportFormatModel.IsCloudExport)
                    return LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export.Settings.ExportFormat.PresetCaption");
                else
                    return LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export.Settings.ExportFormat.ActionCaption");
            }
        }

        public string PresetToolTip
        {
            get
            {
                if (!ExportFormatModel.IsCloudExport)
                    return LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export.Settings.ExportFormat.PresetToolTip");
                else
                    return LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export.Settings.ExportFormat.ActionToolTip");
            }
        }

        public string TransformerCaption
        {
            get
            {
                if (!ExportFormatModel.IsCloudExport)
                    return LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export.Settings.ExportFormat.TransformerCaption");
                else
                    return LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export.Settings.ExportFormat.DestinationCaption");
            }
        }

        public string TransformerToolTip
        {
            get
            {
                if (!ExportFormatModel.IsCloudExport)
                    return LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export.Settings.ExportFormat.TransformerToolTip");
                else
                    return LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export.Settings.ExportFormat.DestinationToolTip");
            }
        }

        private DispatcherOperation _selectedPresetDispatcherOperation;
        /// <summary>
        /// Has no backing field: the getter always reads the model through GetCurrentPreset.
        /// </summary>
        public PresetUIEntity SelectedPreset
        {
            get
            {
                return GetCurrentPreset();
            }
            set
            {
                // A value set while an earlier push is pending is dropped. A queued push sends the
                // preset, or null, to the model and then raises SelectedPreset so the combo
                // reflects what the model accepted.
                if (_selectedPresetDispatcherOperation == null ||
                    _selectedPresetDispatcherOperation.Status == DispatcherOperationStatus.Completed)
                {
                    _selectedPresetDispatcherOperation = _userControl.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        IOperatorPreset preset = (value != null) ? value.OperatorPreset : null;
                        ExportFormatModel.SetPreset(preset);
                        OnPropertyChanged("SelectedPreset");
                    }));
                }
            }
        }


		/// <summary>
		/// Matches on PresetID and returns the first entry found. It returns null when the list is
		/// empty, when the model has no preset, or when the model's preset was filtered out by
		/// UpdatePresets.
		/// </summary>
		private PresetUIEntity GetCurrentPreset()
        {
            PresetUIEntity retVal = null;
            IOperatorPreset currentPreset = ExportFormatModel.GetPreset();
            if (_presets != null && _presets.Count > 0 && currentPreset != null) // add judge for S3D setting
            {
                foreach (PresetUIEntity item in _presets)
                {
                    if (item.OperatorPreset.PresetID == currentPreset.PresetID)
                    {
                        retVal = item;
                        break;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// A transformer is hidden when it is "Image" or "BD" and its feature is off in the
        /// handler, or when it has an editor description whose preset list exists but contains no
        /// preset that passes its conditions. For example, three presets that all fail give count 0
        /// and false. A missing description, or a null preset list, leaves it enabled.
        /// </summary>
        private Boolean IsTransformerEnabled(IOperatorTypeDescription transformer, IOperatorEditorDescription editorDescription)
        {
            if (transformer.name == "Image" && 
                !_pixieHandler.IsFeatureEnabled(PixieFeatureenum.Clp_2019291_Render_to_Image_sequence))
            {
                return false;
            }

            if (transformer.name == "BD" && 
                !_pixieHandler.IsFeatureEnabled(PixieFeatureenum.Clp_2019288_Render_to_BD))
            {
                return false;
            }

            // For export
            if (editorDescription != null)
            {
                IList<IOperatorPreset> presets = editorDescription.Presets;
                if (presets != null)
                {
                    int count = 0;
                    foreach (IOperatorPreset preset in presets)
                    {
                        if (preset.CheckConditions(null, Braveren.TaltaNia.MTime.Zero, this.ExportFormatModel.ConditionEnvironment) == ConditionAction.None)
                        {
                            count++;
                        }
                    }
                    if (count == 0)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Pairs each transformer with the first editor description of the same ID and filters with
        /// IsTransformerEnabled. The label is the editor's name when one exists, otherwise the
        /// transformer's name. Entries are sorted in a side list before they are added, so the
        /// bound collection receives them in their final order.
        /// </summary>
        private void UpdateTransformers()
        {
            Transformers.Clear();
            IList<IOperatorEditorDescription> editorDescriptions = ExportFormatModel.GetEditorDescriptions();
            IList<IOperatorTypeDescription> operatorTypes = ExportFormatModel.GetTransformers();

            List<TransformerUIEntity> uiEntryList = new  List<TransformerUIEntity>();

            foreach (IOperatorTypeDescription transformer in operatorTypes)
            {
                IOperatorEditorDescription editorDescription = null;
                foreach (IOperatorEditorDescription editor in editorDescriptions)
                {
                    if (editor != null && transformer != null && editor.ID == transformer.ID)
                    {
                        editorDescription = editor;
                        break;
                    }
                }

                if (IsTransformerEnabled(transformer, editorDescription))
                {
                    
                    String name = (editorDescription != null) ? editorDescription.name : transformer.name;
                    
                    // When isSmartFlag is false, the transformer whose operator Guid string equals
                    // this constant is left out; when it is true, that transformer is listed like
                    // the others.
                    string smartOpStatus = "a2aec445-36c2-46d2-b1e3-d993f77bb6c3";

                    if (!isSmartFlag)
                    {
                        if (0 != transformer.ID.Operator.ToString().CompareTo(smartOpStatus))
                        {
                            TransformerUIEntity uiEntry = new TransformerUIEntity(name, transformer.ID, transformer.Presets);
                            uiEntryList.Add(uiEntry);
                        } 
                    }
                    else if (isSmartFlag)
                    {
                        TransformerUIEntity uiEntry = new TransformerUIEntity(name, transformer.ID, transformer.Presets);
                        uiEntryList.Add(uiEntry);
                    }
                }
            }

            // DefaultInvariant compares with the invariant culture, so the order does not change
            // with the user's locale.
            uiEntryList.Sort(delegate (TransformerUIEntity entry1, TransformerUIEntity entry2) { return Comparer.DefaultInvariant.Compare(entry1.Name, entry2.Name); });
            foreach (TransformerUIEntity uiEntry in uiEntryList)
            {
                Transformers.Add(uiEntry);
            }
        }

        public ObservableCollection<TransformerUIEntity> Transformers
        {
            get
            {
                return _transformers;
            }
        }

        private TransformerUIEntity _selectedTransformer;
        private DispatcherOperation _selectedTransformerDispatcherOperation;

        public TransformerUIEntity SelectedTransformer
        {
            get
            {
                return _selectedTransformer;
            }
            set
            {
                // Unlike SelectedS3DType, the field changes only when no push is pending, so a
                // choice made during a pending push is dropped completely.
                if (_selectedTransformer != value)
                {
                    if (_selectedTransformerDispatcherOperation == null ||
                        _selectedTransformerDispatcherOperation.Status == DispatcherOperationStatus.Completed)
                    {
                        _selectedTransformer = value;
                        _selectedTransformerDispatcherOperation = _userControl.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            // A null choice sends a default OperatorId to the model.
                            OperatorId transformer = (value != null) ? value.OperatorId : default(OperatorId);
                            ExportFormatModel.SetTransformer(transformer);
                            OnPropertyChanged("SelectedTransformer");
                        }));
                    }
                }
            }
        }

        /// <summary>
        /// Matches on the operator Guid alone and returns null for an empty list or no match;
        /// OnPropertyChanged uses it to re-sync the field with the model.
        /// </summary>
        private TransformerUIEntity GetTransformer()
        {
            TransformerUIEntity retVal = null;

            if (_transformers != null && _transformers.Count > 0)
            {
                Guid currentTransformer = ExportFormatModel.GetTransformer().Operator;
                foreach (TransformerUIEntity item in _transformers)
                {
                    if (currentTransformer == item.OperatorId.Operator)
                    {
                        retVal = item;
                        break;
                    }
                }
            }
            return retVal;
        }

        public override string ViewName
        {
            get
            {
                return _viewId;
            }
        }

        public override FrameworkElement UIElement
        {
            get
            {
                return _userControl;
            }
        }

        public string HeaderToolTip
        {
            get
            {
                // Always returns an empty string.
                string tooltip = string.Empty;

                return tooltip;
            }
        }

        public bool IsAdvancedView
        {
            get { return _viewId == AdvancedViewId; }
        }

        public bool IsSecondType
        {
            // True whenever the static chooseSmartFlag on the model class is false.
            get { return !Settings.ExportFormat.ExportFormatModel.chooseSmartFlag; }
        }

        /// <summary>
        /// True only when the selector's, the model's and ExportModel's static flags are all set,
        /// the export is not to the cloud and this is not the advanced view, and the stereoscopic
        /// combo is hidden. For example, a stereoscopic format with two S3D types and no cloud
        /// export gives s3dVisibility true, so the result is false.
        /// </summary>
        public bool IsSmartVisible
        {
            get
            {
                bool visibilityFlag = true;
                bool s3dVisibility = true;
                bool videoFormatConfiged = false;

                VideoFormat videoFormat = this.ExportFormatModel.ExportVideoFormat;
                if (videoFormat.StereoscopicType.HasValue && videoFormat.StereoscopicType.Value != StereoscopicType.None && 
                    !this.ExportFormatModel.IsCloudExport)
                {
                    videoFormatConfiged = true;
                }

                s3dVisibility = (S3DTypes.Count > 0 && videoFormatConfiged);
                visibilityFlag = (ExportTypeSelectorView.smartFlag && !this.ExportFormatModel.IsCloudExport 
                                && !IsAdvancedView && Settings.ExportFormat.ExportFormatModel.chooseSmartFlag && ExportModel.judgeSmartFlag);

                return visibilityFlag && !s3dVisibility;
            }
        }

        public bool IsSmartLoading
        {
            get
            {
                // True while chooseSmartFlag is set and ExportModel.judgeSmartFlag is not yet set.
                return (Settings.ExportFormat.ExportFormatModel.chooseSmartFlag && !ExportModel.judgeSmartFlag);
            }
        }

        public bool ShowAdvancedButton
        {
            get
            {
                // The button shows only in the main, non-cloud view with chooseSmartFlag off,
                // because the advanced view is the dialog's own content.
                return (!this.ExportFormatModel.IsCloudExport && !IsAdvancedView && !Settings.ExportFormat.ExportFormatModel.chooseSmartFlag);
            }
        }

        public bool IsS3DVisible
        {
            get
            {
                bool videoFormatConfiged = false;

                VideoFormat videoFormat = this.ExportFormatModel.ExportVideoFormat;
                if (videoFormat.StereoscopicType.HasValue && videoFormat.StereoscopicType.Value != StereoscopicType.None && 
                    !this.ExportFormatModel.IsCloudExport)
                {
                    videoFormatConfiged = true;
                }

                // Visible only when the model offers at least one S3D type and the video format
                // has a stereoscopic type other than None, outside cloud export.
                bool visibilityFlag = (S3DTypes.Count > 0 && videoFormatConfiged);

                // CRD_2019281 output status will be snyc 
                if (visibilityFlag)
                    BufferQueDll.SetCheckStatus(false);

                return visibilityFlag;
            }
        }

        private bool _isViewEnabled = true;

        /// <summary>
        /// _pixieHandler must be found before UpdateTransformers, which calls IsTransformerEnabled,
        /// and a missing handler throws. The lists are filled before subscribing so early model
        /// events find them ready. Only the main view handles QuerySettings; the advanced view only
        /// changes its margin, header and style.
        /// </summary>
        public override void Initialize(MVCInfo info)
        {
            _userControl.DataContext = this;
            _pixieHandler = PublicInterface.Get<IPixieHandler>();
            if (_pixieHandler == null)
            {
                throw new InvalidOperationException("Cannot get pixie handler");
            }
            UpdateTransformers();
            UpdatePresets();
            UpdatePreProcessingTypes();
            UpdateS3DTypes();
            ExportFormatModel.PropertyChanged += OnPropertyChanged;

            if (_viewId == ViewId)
            {
                ExportFormatModel.QuerySettings += OnExportFormatModelQuerySettings;
            }
            else if (IsAdvancedView)
            {
                _userControl.Margin = new Thickness(0, 5, 0, 5);
                _userControl.Caption.Header = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export.AdvancedSettings.ExportFormatControl.Header");
                _userControl.Caption.SetResourceReference(FrameworkElement.StyleProperty, "AdvancedPanelGroupBoxStyle");
            }

            base.Initialize(info);
        }

        /// <summary>
        /// Removes the same handlers that Initialize added. Until this runs, the model's events
        /// keep a reference to this view.
        /// </summary>
        public override void Shutdown()
        {
            if (_viewId == ViewId)
            {
                ExportFormatModel.QuerySettings -= OnExportFormatModelQuerySettings;
            }
            ExportFormatModel.PropertyChanged -= OnPropertyChanged;
            base.Shutdown();
        }


        /// <summary>
        /// Turns the model's property names into view notifications. "UpdateTransformers" and
        /// "UpdatePresets" rebuild lists instead of naming properties.
        /// </summary>
        public void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsCloudExport":
                    {
                        OnPropertyChanged("PresetCaption");
                        OnPropertyChanged("PresetToolTip");
                        OnPropertyChanged("TransformerCaption");
                        OnPropertyChanged("TransformerToolTip");
                        OnPropertyChanged("ShowAdvancedButton");
                        OnPropertyChanged("IsSmartVisible");
                        OnPropertyChanged("IsSecondType");
                        OnPropertyChanged("IsSmartLoading");
                        break;
                    }
                case "UpdateTransformers":
                    {
                        UpdateTransformers();
                        break;
                    }
                case "UpdatePresets":
                    {
                        UpdatePresets();
                        break;
                    }
                case "SelectedTransformer":
                    {
                        // The S3D list is rebuilt first, then the field is set directly from the
                        // model, bypassing the setter so no push goes back to the model.
                        UpdateS3DTypes();
                        _selectedTransformer = GetTransformer();
                        OnPropertyChanged("SelectedTransformer");
                        break;
                    }
                case "SelectedS3DType":
                    {
                        S3DTypeUIEntity selectedItem = null;

                        if (S3DTypes != null && S3DTypes.Count > 0)
                        {
                            S3DType selectedType = ExportFormatModel.GetS3DType();
                            if (selectedType != null)
                            {
                                // Matches by Name; the field is written directly so the setter
                                // does not queue a SetS3DType back to the model.
                                selectedItem = S3DTypes.FirstOrDefault(uiEntry => uiEntry.Name == selectedType.Name);
                            }
                        }

                        this._selectedS3DType = selectedItem;

                        OnPropertyChanged("SelectedS3DType");

                        break;
                    }
                case "SelectedPreset":
                    {
                        OnPropertyChanged("SelectedPreset");
                        OnPropertyChanged("IsSmartVisible");
                        OnPropertyChanged("ShowAdvancedButton");
                        OnPropertyChanged("IsSecondType");
                        OnPropertyChanged("IsSmartLoading");
                        break;
                    }
                case "SelectedPreProcessingType":
                    {
                        OnPropertyChanged("SelectedPreProcessingType");
                        OnPropertyChanged("IsSmartVisible");
                        OnPropertyChanged("ShowAdvancedButton");
                        OnPropertyChanged("IsSecondType");
                        OnPropertyChanged("IsSmartLoading");
                        break;
                    }
            }

        }

        public override void CreateChildViews()
        {
            base.CreateChildViews();
        }

        /// <summary>
        /// Dispatcher.Invoke runs the dialog synchronously on the UI thread, so UserCancelled is
        /// set before the model's event call returns.
        /// </summary>
        private void OnExportFormatModelQuerySettings(object sender, QuerySettingsEventArgs e)
        {
            _userControl.Dispatcher.Invoke(new Action(delegate
            {
                bool showOk = OpenAdvancedSettingsWindow(e.ShowAfterExportSettings);
                if (!showOk)
                {
                    e.UserCancelled = true;
                }
            }));
        }

        private ICommand _advancedSettingsCommand;
        public ICommand AdvancedSettingsCommand { get { return _advancedSettingsCommand; } }

        /// <summary>
        /// Finds the preset, trigger-action and advanced format views under the root view and
        /// snapshots their settings. It then hosts their UI elements in a fixed 500x600 modal
        /// window owned by this view's window. Only a false dialog result counts as cancel: it
        /// restores the snapshot and returns false.
        /// </summary>
        private bool OpenAdvancedSettingsWindow(bool showTriggerActions)
        {
            bool retVal = true;

            IView presetView = FindRootView().FindView("PresetFormatView", false);
            IView triggerView = FindRootView().FindView("TriggerActionView", false);
            IView formatView = FindRootView().FindView(AdvancedViewId, false);

            // Expects all three views to exist; triggerView.Model is cast directly to
            // ITriggerActionModel.
            AdvancedSettingsManager manager = new AdvancedSettingsManager(ExportFormatModel, (ITriggerActionModel)triggerView.Model, Model.ParentModel as ExportModel);

            // Create the window and add the contents to the window.
            ExportWindow window = new ExportWindow();
            window.Owner = Window.GetWindow(UIElement);
            window.Width = 500;
            window.Height = 600;
            window.ResizeMode = ResizeMode.NoResize;
            window.ShowInTaskbar = false;
            window.Title = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export.AdvancedSettingsDialog/Header");
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // Create the actual window content.
            AdvancedSettingsControl advancedSettingsControl = new AdvancedSettingsControl();

            try
            {
                advancedSettingsControl.ExportFormatPresenter.Content = formatView.UIElement;
                advancedSettingsControl.PresetFormatPresenter.Content = presetView.UIElement;
                // The trigger-action panel is added only when asked; the QuerySettings path passes
                // e.ShowAfterExportSettings here.
                if (showTriggerActions)
                {
                    advancedSettingsControl.TriggerActionPresenter.Content = triggerView.UIElement;
                }

                window.MainPresenter.Content = advancedSettingsControl;

                bool? showDialog = window.ShowDialog();
                if (showDialog.HasValue == true && showDialog.Value == false)
                {
                    manager.Reset();

                    retVal = false;
                }
            }
            finally
            {
                // The hosted elements are detached from the presenters so they can be placed in
                // another parent later, since a WPF element can have only one logical parent.
                advancedSettingsControl.ExportFormatPresenter.Content = null;
                advancedSettingsControl.PresetFormatPresenter.Content = null;
                advancedSettingsControl.TriggerActionPresenter.Content = null;
                window.Content = null;
                window = null;
            }

            return retVal;
        }

        private void ExecuteAdvancedSettingsCommand(object parameter)
        {
            // The button always shows the trigger actions, and the dialog result is ignored here.
            OpenAdvancedSettingsWindow(true);
        }

        public bool IsViewEnabled
        {
            get
            {
                return _isViewEnabled;
            }
            set
            {
                // Raises IsViewEnabled only when the value changes.
                if (value != _isViewEnabled)
                {
                    _isViewEnabled = value;
                    OnPropertyChanged("IsViewEnabled");
                }
            }
        }
    }
}
