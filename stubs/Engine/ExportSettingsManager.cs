// Stand-in for the native media engine, which is outside this code: its export settings manager,
// which remembers the export's last choices (target, format, preset and metadata). The stand-in
// keeps them in memory for the session.
using System;
using Braveren.TaltaNia;

namespace EngineStandIn
{
    public class ExportSettingsManager : IExportSettingsManager
    {
        private Guid? _exportType;
        private Guid? _transformer;
        private int? _preset;
        private string _metadata = string.Empty;

        public string Description
        {
            get { return "ExportSettingsManager"; }
        }

        public bool IsExportTypeSelected { get { return _exportType.HasValue; } }
        public bool IsTransformerSelected { get { return _transformer.HasValue; } }
        public bool IsPresetSelected { get { return _preset.HasValue; } }

        /// <summary>
        /// A transformer and preset belong to their export type: a new type forgets them.
        /// </summary>
        public bool SelectExportType(Guid exportTypeId)
        {
            if (_exportType != exportTypeId)
            {
                _transformer = null;
                _preset = null;
            }
            _exportType = exportTypeId;
            return true;
        }

        public Guid? GetExportType() { return _exportType; }

        /// <summary>
        /// A preset belongs to its transformer: a new transformer forgets it.
        /// </summary>
        public bool SelectTransformer(Guid transformer)
        {
            if (_transformer != transformer)
            {
                _preset = null;
            }
            _transformer = transformer;
            return true;
        }

        public Guid? GetTransformer() { return _transformer; }

        public bool SelectPreset(int presetId)
        {
            _preset = presetId;
            return true;
        }

        public int? GetPreset() { return _preset; }

        /// <summary>
        /// Puts back the metadata of an export made before.
        /// </summary>
        public void ReInitialize(string metadata)
        {
            _metadata = metadata ?? string.Empty;
        }

        public string GetMetadata() { return _metadata; }

        public void Dispose()
        {
        }

        public bool SelectOperatorPropertyXml(string operatorPropertyXml) { throw new NotSupportedException(); }
        public string GetOperatorPropertyXml() { throw new NotSupportedException(); }
    }
}
