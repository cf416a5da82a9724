using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Threading;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.LocalizationTools;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.Api.Export;
using Braveren.NGStudio.EditorComponents.Export.ExportControlPanel;
using Braveren.NGStudio.EditorComponents.Export.ExportDVD;
using Braveren.NGStudio.EditorComponents.Export.ExportProgress;
using Braveren.NGStudio.EditorComponents.Export.ExportTypeSelector;
using Braveren.NGStudio.EditorComponents.Export.Settings.ExportFormat;
using Braveren.NGStudio.EditorComponents.Export.Settings.TargetDrive;
using Braveren.NGStudio.EditorComponents.Export.Tools;
using Braveren.NGStudio.EditorComponents.Export.VideoPreview;
using Braveren.TaltaNia;
using Braveren.TaltaNia.Commands.Export;

namespace Braveren.NGStudio.EditorComponents.Export
{
    /// <summary>
    /// The export window's root model as its nested models and views use it: the document that is
    /// exported, its nested models and the export commands.
    /// </summary>
    public interface IExportModel : Braveren.NGStudio.Api.IExportModel
    {
        IModel FindModel(Type toSearchFor);

        IExportStateManager ExportStateManager { get; }
        IExportTypeSelectorModel ExportTypeSelectorModel { get; }
        IExportFormatModel ExportFormatModel { get; }
        ITargetDriveModel TargetDriveModel { get; }
        IExportControlPanelModel ControlPanelModel { get; }
        IExportProgressModel ProgressModel { get; }
        IVideoPreviewModel VideoPreviewModel { get; }
        IExportDVDModel ExportDVDModel { get; }

        /// <summary>
        /// The pending notification of the last change of the export document, if any.
        /// </summary>
        DispatcherOperation DocumentUpdateOperation { get; }

        string ProjectName { get; }
        string DefaultProjectName { get; }
        string SourceName { get; }
        bool IsDVDProject { get; }
        string ExportDirectory { get; }
        ExportFileStream ExportFileStream { get; }
        VideoFormat ExportVideoFormat { get; }

        event Action<string> ShowMessage;

        void ExecuteSelectTransformerCommand(OperatorId transformer);
        void ExecuteApplyPresetCommand(IOperatorPreset preset);

        void BurnImage();
        void OpenExplorer();
        void OpenMediaPlayer();
        void OpenQuickTimePlayer();
        void OpenWebBrowser();
    }

    /// <summary>
    /// A view whose controls the export view turns off while an export runs.
    /// </summary>
    public interface IViewEnableState
    {
        bool IsViewEnabled { get; set; }
    }

    /// <summary>
    /// The export window's root model. Setting Document makes the engine's export collection
    /// document for it (the transformer, preset and settings of the export); the export commands
    /// edit that document, and each of its changes is passed on as ExportDocumentChanged, on the
    /// thread that made the model.
    /// </summary>
    public class ExportModel : Model, IExportModel
    {
        /// <summary>
        /// Set once the smart info of the source has been looked for (ExportFormatModel).
        /// </summary>
        public static bool judgeSmartFlag;

        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
        private readonly ExportStateManager _exportStateManager;
        private ITransformerService _exporter;
        private IExportSettingsManager _exportSettingsManager;
        private IDocumentManager _documentManager;
        private ICommandRegistry _commandRegistry;
        private ICommandSequence _commandSequence;
        private IDocument _document;
        private IDocument _exportDocument;
        private DispatcherOperation _documentUpdateOperation;

        public event EventHandler ExportDocumentChanged;
        public event Action<string> ShowMessage;

        public ExportModel()
        {
            _exportStateManager = new ExportStateManager(this);
        }

        public string Description
        {
            get { return "Export model"; }
        }

        /// <summary>
        /// The engine's services are taken before the nested models initialize, since they use
        /// them through this model.
        /// </summary>
        public override void Initialize(MVCInfo info)
        {
            _exporter = PublicInterface.Get<ITransformerService>();
            _exportSettingsManager = PublicInterface.Get<IExportSettingsManager>();
            _documentManager = PublicInterface.Get<IDocumentManager>();
            _commandRegistry = PublicInterface.Get<ICommandRegistry>();
            if (_exporter == null || _exportSettingsManager == null || _documentManager == null || _commandRegistry == null)
            {
                throw new InvalidOperationException("Can not get the export services of the engine");
            }
            _exporter.TargetEngine = ExporterDefines.EngineGuid;
            base.Initialize(info);
        }

        public override bool Shutdown()
        {
            if (!base.Shutdown())
            {
                return false;
            }
            CloseExportDocument();
            return true;
        }

        #region Document

        public IDocument Document
        {
            get { return _document; }
            set
            {
                if (_document == value)
                {
                    return;
                }
                CloseExportDocument();
                _document = value;
                if (_document != null)
                {
                    uint exportDocumentId = _documentManager.NewExportCollectionDocument(_document.DocumentId, _document.Name);
                    _exportDocument = _documentManager.GetDocument(exportDocumentId);
                    _exportDocument.Changed += OnExportDocumentChanged;
                    _commandSequence = PublicInterface.Get<ICommandSequenceManager>().CreateCommandSequence(_exportDocument.Context, "Export Sequence");
                    _exporter.SetDocument(exportDocumentId);
                }
                OnPropertyChanged("Document");
                RaiseExportDocumentChanged();
            }
        }

        private void CloseExportDocument()
        {
            if (_exportDocument != null)
            {
                _exportDocument.Changed -= OnExportDocumentChanged;
                _documentManager.CloseDocument(_exportDocument.DocumentId);
                _exportDocument = null;
                _commandSequence = null;
            }
        }

        /// <summary>
        /// Changes made on another thread are passed on through the dispatcher.
        /// </summary>
        private void OnExportDocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            if (_dispatcher.CheckAccess())
            {
                RaiseExportDocumentChanged();
            }
            else
            {
                _documentUpdateOperation = _dispatcher.BeginInvoke((Action)RaiseExportDocumentChanged);
            }
        }

        private void RaiseExportDocumentChanged()
        {
            EventHandler handler = ExportDocumentChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public DispatcherOperation DocumentUpdateOperation
        {
            get { return _documentUpdateOperation; }
        }

        public ITransformerService Exporter
        {
            get { return _exporter; }
        }

        public IExportCollection ExportCollection
        {
            get { return _exportDocument == null ? null : _exportDocument.GetObject(_exportDocument.RootObjectId) as IExportCollection; }
        }

        public IExportSettingsManager ExportSettingsManager
        {
            get { return _exportSettingsManager; }
        }

        /// <summary>
        /// The video format of the source where it keeps one (a smart collection).
        /// </summary>
        public VideoFormat ExportVideoFormat
        {
            get
            {
                ISmartCollection smartCollection = _document == null ? null : _document.GetObject(_document.RootObjectId) as ISmartCollection;
                return smartCollection == null ? default(VideoFormat) : smartCollection.VideoSettings;
            }
        }

        public bool IsDVDProject
        {
            get { return _document != null && _document.GetObject(_document.RootObjectId) is IDVDProject; }
        }

        public string SourceName
        {
            get { return _document == null ? null : _document.Name; }
        }

        /// <summary>
        /// The name of the project file, or of the source without one; the default name when there
        /// is neither.
        /// </summary>
        public string ProjectName
        {
            get
            {
                if (_document != null && !String.IsNullOrEmpty(_document.FileName))
                {
                    return Path.GetFileNameWithoutExtension(_document.FileName);
                }
                return _document != null && !String.IsNullOrEmpty(_document.Name) ? RemoveExtension(_document.Name) : DefaultProjectName;
            }
        }

        public string DefaultProjectName
        {
            get { return LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export/DefaultProjectName"); }
        }

        /// <summary>
        /// The folder a folder export (a disc's files) is written into.
        /// </summary>
        public string ExportDirectory
        {
            get { return ProjectName; }
        }

        /// <summary>
        /// Audio when the current format writes sound only.
        /// </summary>
        public ExportFileStream ExportFileStream
        {
            get
            {
                IOperatorTypeDescription transformer = _exporter == null ? null : _exporter.CurrentTransformerTypeDescription;
                return transformer != null && transformer.SupportedSourceCategories == SourceCategories.Audio ? ExportFileStream.Audio : ExportFileStream.Video;
            }
        }

        private static string RemoveExtension(string name)
        {
            return Path.HasExtension(name) ? Path.GetFileNameWithoutExtension(name) : name;
        }

        #endregion

        #region Nested models

        public IExportStateManager ExportStateManager
        {
            get { return _exportStateManager; }
        }

        public IExportTypeSelectorModel ExportTypeSelectorModel
        {
            get { return FindModel(typeof(ExportTypeSelectorModel), false) as IExportTypeSelectorModel; }
        }

        public IExportFormatModel ExportFormatModel
        {
            get { return FindModel(typeof(ExportFormatModel), false) as IExportFormatModel; }
        }

        public ITargetDriveModel TargetDriveModel
        {
            get { return FindModel(typeof(TargetDriveModel), false) as ITargetDriveModel; }
        }

        public IExportControlPanelModel ControlPanelModel
        {
            get { return FindModel(typeof(ExportControlPanelModel), false) as IExportControlPanelModel; }
        }

        public IExportProgressModel ProgressModel
        {
            get { return FindModel(typeof(ExportProgressModel), false) as IExportProgressModel; }
        }

        public IVideoPreviewModel VideoPreviewModel
        {
            get { return FindModel(typeof(VideoPreviewModel), false) as IVideoPreviewModel; }
        }

        public IExportDVDModel ExportDVDModel
        {
            get { return FindModel(typeof(ExportDVDModel), false) as IExportDVDModel; }
        }

        #endregion

        #region Commands

        public void ExecuteSelectTransformerCommand(OperatorId transformer)
        {
            IExportSelectTransformerCommand command = _commandRegistry.CreateCommand<IExportSelectTransformerCommand>();
            command.SetExportCollection(_exportDocument.RootObjectId);
            command.ApplyGlobalParameters = true;
            command.Theme = transformer;
            Execute(command);
        }

        public void ExecuteApplyPresetCommand(IOperatorPreset preset)
        {
            IExportApplyPresetCommand command = _commandRegistry.CreateCommand<IExportApplyPresetCommand>();
            command.SetExportCollection(_exportDocument.RootObjectId);
            command.Preset = preset;
            Execute(command);
        }

        /// <summary>
        /// The export's settings are not part of an editing history: commit or not, the actions
        /// are applied.
        /// </summary>
        public void ExecuteInterpolationCommand(OperatorInterpolationAction[] actions, bool commit, ref bool success)
        {
            IExportInterpolationCommand command = _commandRegistry.CreateCommand<IExportInterpolationCommand>();
            command.SetExportCollection(_exportDocument.RootObjectId);
            command.SetActions(actions);
            success = Execute(command);
        }

        /// <summary>
        /// The part of the document that is exported.
        /// </summary>
        internal void ExecuteSelectMarkInOutCommand(MTime markIn, MTime markOut)
        {
            IExportSelectMarkInOutCommand command = _commandRegistry.CreateCommand<IExportSelectMarkInOutCommand>();
            command.SetExportCollection(_exportDocument.RootObjectId);
            command.MarkIn = markIn;
            command.MarkOut = markOut;
            Execute(command);
        }

        private bool Execute(ICommand command)
        {
            if (command == null || !command.CanDo())
            {
                ExportDebug.Write(ExportDebugLevel.Error, "ExportModel", "Export command can not be done");
                return false;
            }
            // The sequence only takes the command; whether it did its edit, the command tells.
            return _commandSequence.Execute(command) && ((ICommandControl)command).QuerySuccess();
        }

        #endregion

        #region Results

        /// <summary>
        /// The export's result goes to the disc burner: an ISO file as an image, a folder as a
        /// disc's files, other files as data.
        /// </summary>
        public void BurnImage()
        {
            string path = ControlPanelModel.TargetFilePath;
            IExportTool exportTool = PublicInterface.Get<IExportTool>();
            if (exportTool == null || String.IsNullOrEmpty(path))
            {
                return;
            }
            BurnImageType type = Directory.Exists(path) ? BurnImageType.VideoTs
                : String.Equals(Path.GetExtension(path), ".iso", StringComparison.OrdinalIgnoreCase) ? BurnImageType.Iso : BurnImageType.DataDisk;
            exportTool.BurnDVD(new[] { path }, type);
        }

        public void OpenExplorer()
        {
            Process.Start("explorer.exe", String.Format("/select,\"{0}\"", ControlPanelModel.TargetFilePath));
        }

        public void OpenMediaPlayer()
        {
            Process.Start(PlayerHelper.GetPlayerPath(PlayerHelper.WMPKey), String.Format("\"{0}\"", ControlPanelModel.TargetFilePath));
        }

        public void OpenQuickTimePlayer()
        {
            Process.Start(PlayerHelper.GetPlayerPath(PlayerHelper.QuickTimeKey), String.Format("\"{0}\"", ControlPanelModel.TargetFilePath));
        }

        public void OpenWebBrowser()
        {
            string link = ProgressModel.LinkToUploadedFile;
            if (!String.IsNullOrEmpty(link))
            {
                Process.Start(link);
            }
        }

        /// <summary>
        /// Tells the user that an export that was not cancelled failed.
        /// </summary>
        internal void ReportExportFailed()
        {
            Action<string> handler = ShowMessage;
            if (handler != null)
            {
                _dispatcher.BeginInvoke((Action)(() => handler(LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export/ExportFailedMessage"))));
            }
        }

        #endregion
    }
}
