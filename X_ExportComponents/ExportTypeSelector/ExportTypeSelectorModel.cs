/*
 * Keeps the export's target type, limited to the GUIDs listed in Targets. Initialize must run
 * before TargetType is set, since the setter passes each new value to the export settings manager
 * and the transformer service; Initialize fetches both and throws if either is missing. Setting
 * the current value, or a GUID not in Targets, changes nothing and raises no notification.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.Export.ExportTypeSelector
{
    /// <summary>
    /// The export's target: a file, a disc, a device or the web.
    /// </summary>
    public interface IExportTypeSelectorModel : INotifyPropertyChanged
    {
        Guid TargetType { get; set; }
    }

    /// <summary>
    /// Keeps the selected target; a new selection is stored as the export's type and given to the
    /// transformer service, whose formats follow it.
    /// </summary>
    public class ExportTypeSelectorModel : Model, IExportTypeSelectorModel
    {
        public static readonly Guid[] Targets =
        {
            ExporterDefines.FileTargetGuid, ExporterDefines.DvdTargetGuid, ExporterDefines.DeviceTargetGuid, ExporterDefines.WebTargetGuid,
        };

        private Guid _targetType;
        private ITransformerService _transformerService;
        private IExportSettingsManager _exportSettingsManager;

        public string Description
        {
            get { return "Export type selector model"; }
        }

        public override void Initialize(MVCInfo info)
        {
            _transformerService = PublicInterface.Get<ITransformerService>();
            _exportSettingsManager = PublicInterface.Get<IExportSettingsManager>();
            if (_transformerService == null || _exportSettingsManager == null)
            {
                throw new InvalidOperationException("Can't get TransformerService or export settings manager");
            }
            base.Initialize(info);
        }

        public Guid TargetType
        {
            get { return _targetType; }
            set
            {
                if (_targetType == value || Array.IndexOf(Targets, value) < 0)
                {
                    return;
                }
                _targetType = value;
                // For example, choosing the device target first stores it in the field, then tells
                // the settings manager, then the transformer service, and only after both calls
                // raises PropertyChanged for TargetType.
                _exportSettingsManager.SelectExportType(value);
                _transformerService.TargetType = value;
                OnPropertyChanged("TargetType");
            }
        }
    }
}
