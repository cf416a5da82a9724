/*
 * Keeps the disc export's choices on top of the root IExportModel, the transformer service and the
 * engine's device access. Initialize fills two disc sizes and subscribes to device state, device
 * access and export document changes, then enumerates the writers. A new export document brings a
 * new space estimate and restores the disc name saved for the current preset and transformer.
 * Choosing a size sends it into the preset's settings, and the resulting document change brings
 * the new estimate. Shutdown removes the subscriptions and disposes the device access.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.LocalizationTools;
using Braveren.NGStudio.EditorComponents.Export.Settings.ExportFormat;
using Braveren.NGStudio.EditorComponents.Export.Settings.PresetFormat;
using Braveren.NGStudio.EditorComponents.Export.Tools;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.Export.ExportDVD
{
    /// <summary>
    /// The disc export: the writer, the disc's size and name, and how the export fills it.
    /// </summary>
    public interface IExportDVDModel : INotifyPropertyChanged
    {
        UInt64 FreeSpace { get; }
        UInt64 UsedSpace { get; }
        uint FreePlayTime { get; }
        uint UsedPlayTime { get; }
        uint MediaPlayTime { get; }
        UInt64 MediaSize { get; }
        uint VideoQuality { get; }
        bool IsEnoughSpace { get; }

        ObservableCollection<ExportParameterValue> TargetSizeTypes { get; }
        /// <summary>
        /// The setter only records the entry; SelectTargetSizeType also writes it into the preset's
        /// settings.
        /// </summary>
        ExportParameterValue SelectedTargetSizeType { get; set; }
        void SelectTargetSizeType(ExportParameterValue targetSizeType);

        string DiscName { get; }
        string DefaultDiscName { get; }
        void SelectDiscname(string discName);

        IList<IExportDeviceWriter> ExportDeviceWriters { get; }
        IExportDeviceWriter SelectedExportDeviceWriter { get; }
        string SelectedDeviceWriterDescription { get; }
        void SelectDeviceWriter(IExportDeviceWriter writer);

        IPresetFormatModel PresetFormatModel { get; }
    }

    /// <summary>
    /// Keeps the disc export's choices: the size of the disc (given to the export's settings),
    /// the disc name (remembered for each format and preset) and the writer (from the engine's
    /// device access). The space and play time come from the engine's estimate for the disc.
    /// </summary>
    public class ExportDVDModel : Model, IExportDVDModel
    {
        /// <summary>
        /// The disc export's setting of the disc's size.
        /// </summary>
        public const int TargetSizeParameterId = 302;

        /// <summary>
        /// Two entries, with the values 0 and 1 that are written to parameter 302.
        /// </summary>
        private readonly ObservableCollection<ExportParameterValue> _targetSizeTypes = new ObservableCollection<ExportParameterValue>();
        /// <summary>
        /// Keyed by preset id and transformer name; entries are added or updated here, and none are
        /// removed.
        /// </summary>
        private readonly List<SavedDiscName> _savedDiscNames = new List<SavedDiscName>();
        private readonly List<IExportDeviceWriter> _writers = new List<IExportDeviceWriter>();
        private IExportModel _exportModel;
        private ITransformerService _transformerService;
        private IExportDeviceAccess _deviceAccess;
        /// <summary>
        /// Null unless the current target is the DVD target; every space and play time value then
        /// reads 0.
        /// </summary>
        private IDiskSpaceEstimation _estimation;
        private ExportParameterValue _selectedTargetSizeType;
        private IExportDeviceWriter _selectedWriter;
        /// <summary>
        /// Null means no name chosen, so DiscName falls back to the project name.
        /// </summary>
        private string _discName;

        public string Description
        {
            get { return "Export DVD model"; }
        }

        public override void Initialize(MVCInfo info)
        {
            // The root model must be an IExportModel; Initialize throws otherwise.
            _exportModel = FindRootModel() as IExportModel;
            _transformerService = PublicInterface.Get<ITransformerService>();
            IExportModuleManager moduleManager = PublicInterface.Get<IExportModuleManager>();
            if (_exportModel == null || _transformerService == null || moduleManager == null)
            {
                throw new InvalidOperationException("Can't get ExportModel, TransformerService or export module manager");
            }
            _targetSizeTypes.Add(new ExportParameterValue(LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export.ExportDVD/DVD5"), 0));
            _targetSizeTypes.Add(new ExportParameterValue(LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export.ExportDVD/DVD9"), 1));
            // Selected without Interpolation, so no size is sent to the preset until the user
            // picks one.
            _selectedTargetSizeType = _targetSizeTypes[0];
            _deviceAccess = moduleManager.GetDeviceAccess();
            _deviceAccess.StateChanged += OnDeviceAccessStateChanged;
            _exportModel.ExportDocumentChanged += OnExportModelExportDocumentChanged;
            base.Initialize(info);
            _exportModel.ExportFormatModel.DeviceAccessChanged += OnDeviceAccessChanged;
            // Fills the writer list now and selects its first entry, or none.
            UpdateWriters();
        }

        public override bool Shutdown()
        {
            // Mirrors each subscription made in Initialize.
            _exportModel.ExportDocumentChanged -= OnExportModelExportDocumentChanged;
            _exportModel.ExportFormatModel.DeviceAccessChanged -= OnDeviceAccessChanged;
            _deviceAccess.StateChanged -= OnDeviceAccessStateChanged;
            _deviceAccess.Dispose();
            return base.Shutdown();
        }

        #region Space

        public UInt64 MediaSize
        {
            get { return _estimation == null ? 0 : _estimation.MediaSize; }
        }

        public UInt64 UsedSpace
        {
            get { return _estimation == null ? 0 : _estimation.SpaceNeeded; }
        }

        public UInt64 FreeSpace
        {
            // Clamped so that an oversized export gives 0: MediaSize 4700 and UsedSpace 5000 give
            // 0 rather than a wrapped unsigned value.
            get { return MediaSize > UsedSpace ? MediaSize - UsedSpace : 0; }
        }

        public uint MediaPlayTime
        {
            get { return _estimation == null ? 0 : _estimation.MediaSizePlayTime; }
        }

        public uint UsedPlayTime
        {
            get { return _estimation == null ? 0 : _estimation.UsedPlayTime; }
        }

        public uint FreePlayTime
        {
            // Same clamp for play time: 3600 available and 4000 used give 0.
            get { return MediaPlayTime > UsedPlayTime ? MediaPlayTime - UsedPlayTime : 0; }
        }

        public uint VideoQuality
        {
            get { return _estimation == null ? 0 : _estimation.Quality; }
        }

        /// <summary>
        /// Without an estimate nothing is known to be too big.
        /// </summary>
        public bool IsEnoughSpace
        {
            get { return _estimation == null || _estimation.IsEnoughSpace; }
        }

        #endregion

        #region Target size

        public ObservableCollection<ExportParameterValue> TargetSizeTypes
        {
            get { return _targetSizeTypes; }
        }

        public ExportParameterValue SelectedTargetSizeType
        {
            get { return _selectedTargetSizeType; }
            set
            {
                _selectedTargetSizeType = value;
                OnPropertyChanged("SelectedTargetSizeType");
            }
        }

        /// <summary>
        /// The size goes into the export's settings; their change brings the new estimate.
        /// </summary>
        public void SelectTargetSizeType(ExportParameterValue targetSizeType)
        {
            // Null entries and entries not in TargetSizeTypes are ignored.
            if (targetSizeType == null || !_targetSizeTypes.Contains(targetSizeType))
            {
                return;
            }
            SelectedTargetSizeType = targetSizeType;
            // Sets parameter 302 to the entry's Value, 0 or 1.
            PresetFormatModel.Interpolation(new[] { ExportUtils.GetInterpolationAction(TargetSizeParameterId, targetSizeType.Value) }, true);
        }

        #endregion

        #region Disc name

        public string DefaultDiscName
        {
            get { return _exportModel.ProjectName; }
        }

        public string DiscName
        {
            get { return _discName ?? DefaultDiscName; }
        }

        /// <summary>
        /// The name is kept for the current format and preset.
        /// </summary>
        public void SelectDiscname(string discName)
        {
            // Stored even when null, which makes DiscName fall back to the project name.
            _discName = discName;
            // An existing entry for this preset and transformer is overwritten; a new one is added
            // only for a non-null name while a transformer is current.
            SavedDiscName saved = FindSavedDiscName();
            if (saved != null)
            {
                saved.DiscName = discName;
            }
            else if (discName != null && CurrentTransformerName != null)
            {
                IOperatorPreset preset = _exportModel.ExportCollection.Preset;
                // -1 stands for no preset, the same key FindSavedDiscName uses.
                _savedDiscNames.Add(new SavedDiscName(preset == null ? -1 : preset.PresetID, CurrentTransformerName, discName));
            }
            OnPropertyChanged("DiscName");
        }

        private string CurrentTransformerName
        {
            get
            {
                IOperatorTypeDescription transformer = _transformerService.CurrentTransformerTypeDescription;
                return transformer == null ? null : transformer.name;
            }
        }

        private SavedDiscName FindSavedDiscName()
        {
            IExportCollection collection = _exportModel.ExportCollection;
            // A missing collection or preset gives -1, matching the id used when the name was
            // saved.
            int presetId = collection == null || collection.Preset == null ? -1 : collection.Preset.PresetID;
            // Both the preset id and the current transformer's name must match.
            return _savedDiscNames.FirstOrDefault(s => s.PresetID == presetId && s.TransformerName == CurrentTransformerName);
        }

        #endregion

        #region Writers

        public IList<IExportDeviceWriter> ExportDeviceWriters
        {
            get { return _writers; }
        }

        public IExportDeviceWriter SelectedExportDeviceWriter
        {
            get { return _selectedWriter; }
        }

        public string SelectedDeviceWriterDescription
        {
            get { return _selectedWriter == null ? LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export/NoDeviceConnected") : _selectedWriter.GetName(); }
        }

        public void SelectDeviceWriter(IExportDeviceWriter writer)
        {
            // Null is accepted and clears the selection; a writer not in the list is ignored.
            if (writer != null && !_writers.Contains(writer))
            {
                return;
            }
            _selectedWriter = writer;
            OnPropertyChanged("SelectedExportDeviceWriter");
            OnPropertyChanged("SelectedDeviceWriterDescription");
        }

        /// <summary>
        /// The selected writer stays selected while it is there; otherwise the first one is.
        /// </summary>
        private void UpdateWriters()
        {
            // Re-enumerates, then refills the same list object, so ExportDeviceWriters keeps its
            // identity.
            _deviceAccess.Enumerate();
            _writers.Clear();
            _writers.AddRange(_deviceAccess.DeviceWriters);
            OnPropertyChanged("ExportDeviceWriters");
            // With writers A and B and B selected, a refresh leaving only A selects A; an empty
            // list selects null and shows the no-device text.
            SelectDeviceWriter(_writers.Contains(_selectedWriter) ? _selectedWriter : _writers.FirstOrDefault());
        }

        private void OnDeviceAccessChanged(object sender, EventArgs e)
        {
            // Device access changes and state changes both rebuild the list the same way.
            UpdateWriters();
        }

        private void OnDeviceAccessStateChanged(object sender, EventArgs e)
        {
            UpdateWriters();
        }

        #endregion

        public IPresetFormatModel PresetFormatModel
        {
            // Looked up from the root on every read; null if no IPresetFormatModel is found.
            get { return FindRootModel().FindModel(typeof(PresetFormatModel), true) as IPresetFormatModel; }
        }

        /// <summary>
        /// A new format or preset brings its own estimate and its saved disc name.
        /// </summary>
        private void OnExportModelExportDocumentChanged(object sender, EventArgs e)
        {
            // Only the DVD target gets an estimate; any other target sets it to null, so the
            // values read 0 and IsEnoughSpace is true.
            _estimation = _transformerService.TargetType == ExporterDefines.DvdTargetGuid ? _transformerService.EstimateDiskSpace(DiscSpaceEstimationType.TargetMedia) : null;
            SavedDiscName saved = FindSavedDiscName();
            // Without a saved entry the name falls back to the project name.
            _discName = saved == null ? null : saved.DiscName;
            // Every listed property is derived from _estimation or _discName, so all of them are
            // raised.
            foreach (string property in new[] { "MediaSize", "UsedSpace", "FreeSpace", "MediaPlayTime", "UsedPlayTime", "FreePlayTime", "VideoQuality", "IsEnoughSpace", "DiscName" })
            {
                OnPropertyChanged(property);
            }
        }
    }
}
