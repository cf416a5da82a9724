using System;
using System.ComponentModel;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.Export
{
    public enum ExportState
    {
        Stopped,
        Running,
        Cancelling,
    }

    /// <summary>
    /// Starts and stops the export of the export model's document and tells its state.
    /// </summary>
    public interface IExportStateManager : INotifyPropertyChanged
    {
        ExportState State { get; }

        /// <summary>
        /// Whether the last export ended with its result written.
        /// </summary>
        bool IsExportSucceed { get; }

        void Start();
        void Stop();
    }

    /// <summary>
    /// Runs the export through the engine's transformer service for the selected target. The
    /// engine reports the end of the export (on its own thread); a stop asks it to cancel at its
    /// next progress report, or ends a run the engine has not started.
    /// </summary>
    public class ExportStateManager : IExportStateManager
    {
        private readonly ExportModel _exportModel;
        private ExportState _state = ExportState.Stopped;
        private bool _isExportSucceed;

        public event PropertyChangedEventHandler PropertyChanged;

        public ExportStateManager(ExportModel exportModel)
        {
            _exportModel = exportModel;
        }

        public ExportState State
        {
            get { return _state; }
            private set
            {
                if (_state != value)
                {
                    _state = value;
                    OnPropertyChanged("State");
                }
            }
        }

        public bool IsExportSucceed
        {
            get { return _isExportSucceed; }
        }

        public void Start()
        {
            if (State != ExportState.Stopped)
            {
                return;
            }
            ITransformerService exporter = _exportModel.Exporter;
            _isExportSucceed = false;
            State = ExportState.Running;
            exporter.Update += OnExporterUpdate;
            exporter.TransformationFinished += OnExporterTransformationFinished;
            exporter.TargetType = _exportModel.ExportTypeSelectorModel.TargetType;
            exporter.Do(false);
        }

        public void Stop()
        {
            if (State == ExportState.Running)
            {
                State = ExportState.Cancelling;
            }
        }

        private void OnExporterUpdate(object sender, UpdateEventArgs e)
        {
            if (State == ExportState.Cancelling)
            {
                e.CancelTransform = true;
            }
        }

        private void OnExporterTransformationFinished(object sender, TransformationFinishedEventArgs e)
        {
            ITransformerService exporter = _exportModel.Exporter;
            exporter.Update -= OnExporterUpdate;
            exporter.TransformationFinished -= OnExporterTransformationFinished;
            bool cancelled = State == ExportState.Cancelling;
            _isExportSucceed = e.IsSucceed;
            State = ExportState.Stopped;
            if (!e.IsSucceed && !cancelled)
            {
                _exportModel.ReportExportFailed();
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
