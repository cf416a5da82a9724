/*
 * Defines the export format model as get/set method pairs for transformer, preset, pre-processing
 * and 3D type, most with a method that lists the choices on offer. Two small wrapper classes give
 * presets and 3D types a display name for lists. Their ToString returns that name, so list
 * controls without an item template show it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Braveren.NGStudio.EditorComponents.Export.Settings.Stereoscopic;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.Export.Settings.ExportFormat
{
    /// <summary>
    /// The export's format: its transformer, preset, pre-processing and 3D type.
    /// </summary>
    public interface IExportFormatModel : INotifyPropertyChanged
    {
        event EventHandler<QuerySettingsEventArgs> QuerySettings;
        event EventHandler DeviceAccessChanged;

        VideoFormat ExportVideoFormat { get; }
        bool IsCloudExport { get; set; }
        IConditionEnvironment ConditionEnvironment { get; }

        OperatorId GetTransformer();
        void SetTransformer(OperatorId transformer);
        IList<IOperatorTypeDescription> GetTransformers();

        IOperatorPreset GetPreset();
        void SetPreset(IOperatorPreset preset);
        /// <summary>
        /// Overload that selects a preset by its numeric id instead of by the preset object.
        /// </summary>
        void SetPreset(int presetID);
        IEnumerable<IOperatorPreset> GetPresets();

        PreProcessingType GetPreProcessingType();
        void SetPreProcessingType(PreProcessingType type);

        S3DType GetS3DType();
        IEnumerable<S3DType> GetS3DTypes();
        void SetS3DType(S3DType type);

        IList<IOperatorEditorDescription> GetEditorDescriptions();
    }

    /// <summary>
    /// Preset entry for the UI.
    /// </summary>
    public class PresetUIEntity
    {
        /// <summary>
        /// Keeps the preset itself; Name reads PresetName on each access rather than copying it
        /// here.
        /// </summary>
        public PresetUIEntity(IOperatorPreset preset)
        {
            OperatorPreset = preset;
        }

        public IOperatorPreset OperatorPreset { get; private set; }

        public string Name
        {
            get { return OperatorPreset.PresetName; }
        }

        /// <summary>
        /// Lets list controls without a display template show the preset's name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// 3D type entry for the UI.
    /// </summary>
    public class S3DTypeUIEntity
    {
        public S3DTypeUIEntity(S3DType type)
        {
            Type = type;
        }

        public S3DType Type { get; private set; }

        public string Name
        {
            get { return Type.Name; }
        }

        /// <summary>
        /// Same as for presets: a plain list shows the 3D type's name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
