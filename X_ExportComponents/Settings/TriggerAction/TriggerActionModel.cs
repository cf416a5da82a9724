/*
 * The four action switches read and write the export's control panel model directly, so the
 * choices live there rather than in this model. Initialize finds the export model as the root and
 * then listens to the progress model's end of transformation and to target changes. On a
 * successful end, the enabled actions run in order: sound, library import, open folder, then a
 * shutdown after asking through ShowShutDownDialog. A failed transformation runs none of them.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Media;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Export.ExportControlPanel;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;
using Braveren.TaltaNia.AssetWatcherService;

namespace Braveren.NGStudio.EditorComponents.Export.Settings.TriggerAction
{
    /// <summary>
    /// Asks whether the PC may be shut down now.
    /// </summary>
    public class ShutDownEventArgs : EventArgs
    {
        /// <summary>
        /// Set by the handler of ShowShutDownDialog; the shutdown runs only if it is true after the
        /// event returns.
        /// </summary>
        public bool NeedShutDown { get; set; }
    }

    /// <summary>
    /// The actions run after a successful export.
    /// </summary>
    public interface ITriggerActionModel : INotifyPropertyChanged
    {
        event EventHandler<ShutDownEventArgs> ShowShutDownDialog;

        bool EnableAcousticNotification { get; set; }
        bool EnableOpenFolder { get; set; }
        bool EnableShutdownPC { get; set; }
        bool EnableAddObjectIntoDatabase { get; set; }
    }

    /// <summary>
    /// Keeps the choices in the export's control panel settings and, when an export has written
    /// its result, runs them: a sound, the result's folder, the result into the library, and a
    /// shutdown once the user has confirmed it. Adding to the library is offered for file exports.
    /// </summary>
    public class TriggerActionModel : Model, ITriggerActionModel
    {
        /// <summary>
        /// The root model found in Initialize; every switch and handler goes through it, so none of
        /// them work before Initialize.
        /// </summary>
        private IExportModel _exportModel;
        /// <summary>
        /// Starts true and is updated only on later TargetType changes, not from the target already
        /// chosen at Initialize.
        /// </summary>
        private bool _enabledStateAddObjectIntoDatabase = true;

        public event EventHandler<ShutDownEventArgs> ShowShutDownDialog;

        public string Description
        {
            get { return "Trigger action model"; }
        }

        /// <summary>
        /// Read on each access, so the switches below always show the control panel model's current
        /// values.
        /// </summary>
        private IExportControlPanelModel ControlPanel
        {
            get { return _exportModel.ControlPanelModel; }
        }

        public override void Initialize(MVCInfo info)
        {
            // Throws if the root is not an IExportModel, since every action depends on it.
            _exportModel = FindRootModel() as IExportModel;
            if (_exportModel == null)
            {
                throw new InvalidOperationException("Can't get ExportModel");
            }
            base.Initialize(info);
            // Subscribed after base.Initialize; Shutdown removes both handlers before its own base
            // call.
            _exportModel.ProgressModel.TransformationFinished += OnTransformationFinished;
            _exportModel.ExportTypeSelectorModel.PropertyChanged += OnExportTypeSelectorModelPropertyChanged;
        }

        public override bool Shutdown()
        {
            _exportModel.ProgressModel.TransformationFinished -= OnTransformationFinished;
            _exportModel.ExportTypeSelectorModel.PropertyChanged -= OnExportTypeSelectorModelPropertyChanged;
            return base.Shutdown();
        }

        public bool EnableAcousticNotification
        {
            get { return ControlPanel.TriggerAcousticNotification; }
            // Raises a change even when the value is unchanged, unlike
            // EnabledStateAddObjectIntoDatabase.
            set { ControlPanel.TriggerAcousticNotification = value; OnPropertyChanged("EnableAcousticNotification"); }
        }

        public bool EnableOpenFolder
        {
            get { return ControlPanel.TriggerOpenResultFolder; }
            set { ControlPanel.TriggerOpenResultFolder = value; OnPropertyChanged("EnableOpenFolder"); }
        }

        public bool EnableShutdownPC
        {
            get { return ControlPanel.TriggerPCShutdown; }
            set { ControlPanel.TriggerPCShutdown = value; OnPropertyChanged("EnableShutdownPC"); }
        }

        public bool EnableAddObjectIntoDatabase
        {
            get { return ControlPanel.TriggerAddToDatabase; }
            set { ControlPanel.TriggerAddToDatabase = value; OnPropertyChanged("EnableAddObjectIntoDatabase"); }
        }

        /// <summary>
        /// Whether the library import applies to the current target, kept apart from the user's
        /// switch; both must be true for the import to run.
        /// </summary>
        public bool EnabledStateAddObjectIntoDatabase
        {
            get { return _enabledStateAddObjectIntoDatabase; }
            set
            {
                if (_enabledStateAddObjectIntoDatabase != value)
                {
                    _enabledStateAddObjectIntoDatabase = value;
                    OnPropertyChanged("EnabledStateAddObjectIntoDatabase");
                }
            }
        }

        private void OnExportTypeSelectorModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "TargetType")
            {
                // True only for the file target; e.g. choosing the web target makes it false, and
                // the import is skipped even if switched on.
                EnabledStateAddObjectIntoDatabase = _exportModel.ExportTypeSelectorModel.TargetType == ExporterDefines.FileTargetGuid;
            }
        }

        private void OnTransformationFinished(object sender, TransformationFinishedEventArgs e)
        {
            if (!e.IsSucceed)
            {
                return;
            }
            // The written file as the control panel records it; used for the import and, unless
            // the result is a folder, for the folder to open.
            string result = ControlPanel.TargetFilePath;
            if (EnableAcousticNotification)
            {
                SystemSounds.Asterisk.Play();
            }
            // The file must exist on disk; if no importer service is registered, the import is
            // skipped without error.
            if (EnableAddObjectIntoDatabase && EnabledStateAddObjectIntoDatabase && File.Exists(result))
            {
                IAssetDbImport importer = PublicInterface.Get<IAssetDbImport>();
                DbFileRecord record = null;
                if (importer != null)
                {
                    // The record passed back by ref is not used further here.
                    importer.ImportFile(result, false, ref record);
                }
            }
            if (EnableOpenFolder)
            {
                // For a folder result the target directory is opened, otherwise the file's parent;
                // e.g. a result "D:\Out\clip.mp4" opens "D:\Out".
                string folder = ControlPanel.LastExportResult == ExportResult.Folder ? _exportModel.TargetDriveModel.CurrentDirectory : Path.GetDirectoryName(result);
                if (Directory.Exists(folder))
                {
                    // Quoted so a folder path with spaces reaches explorer as one argument.
                    Process.Start("explorer.exe", String.Format("\"{0}\"", folder));
                }
            }
            // With no subscriber nothing is asked and no shutdown happens, even when the switch is
            // on.
            if (EnableShutdownPC && ShowShutDownDialog != null)
            {
                ShutDownEventArgs args = new ShutDownEventArgs();
                ShowShutDownDialog(this, args);
                if (args.NeedShutDown)
                {
                    // "/s" shuts the PC down and "/t 0" sets a zero-second delay.
                    Process.Start("shutdown.exe", "/s /t 0");
                }
            }
        }
    }

    public class TriggerActionViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            return new TriggerActionView();
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            // Matches TriggerActionModel and its subclasses by runtime type; any other model gets
            // MisMatch.
            return typeof(TriggerActionModel).IsAssignableFrom(model.GetType()) ? MvRanking.GoodMatch : MvRanking.MisMatch;
        }
    }
}
