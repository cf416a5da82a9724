// Stand-in for the native media engine, which is outside this code: the export formats of its
// export engine (its transformer plug-ins are not in this code). The formats and their presets
// are held in memory: for each export target a few file formats with the settings the export
// components read (frame size, frame rate, the stereoscopic type and mask, the disc's name and
// size, the burn switch and the upload title). A preset can ask for a licensed feature; without
// it the preset is hidden.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Braveren.TaltaNia;

namespace EngineStandIn
{
    /// <summary>
    /// The numbers of the export settings.
    /// </summary>
    public static class ExportParameterIds
    {
        public const int Width = 0;
        public const int Height = 1;
        public const int Stereoscopic = 12;
        public const int StereoscopicMask = 13;
        public const int Framerate = 30;
        public const int DiscName = 301;
        public const int DiscSize = 302;
        public const int BurnDisc = 303;
        public const int Title = 500;
    }

    /// <summary>
    /// A setting of an export: its number, type, range and value.
    /// </summary>
    [Serializable]
    public class ExportParameter : IParameter
    {
        private ParameterValue _value;

        public ExportParameter(int id, ParameterType type, double min, double max, ParameterValue value)
        {
            ID = id;
            ValueType = type;
            Min = min;
            Max = max;
            _value = value;
        }

        public int ID { get; private set; }
        public ParameterType ValueType { get; private set; }
        public double Min { get; private set; }
        public double Max { get; private set; }
        public ParameterValue Value { get { return _value; } }
        public string name { get { return ID.ToString(CultureInfo.InvariantCulture); } }
        public bool Writable { get { return true; } }
        public bool KeyframesEnabled { get { return false; } }

        public ParameterValue InterpolatedValue(MTime position)
        {
            return _value;
        }

        /// <summary>
        /// False for a value of another type.
        /// </summary>
        public bool SetConstantValue(ParameterValue pv)
        {
            if (pv == null || pv.ValueType != ValueType)
            {
                return false;
            }
            _value = pv;
            return true;
        }

        /// <summary>
        /// The value as a preset writes it.
        /// </summary>
        public string Text
        {
            get
            {
                object value = _value.GetType().GetProperty("Value").GetValue(_value, null);
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Takes the value a preset writes; false when it does not read as this setting's type.
        /// </summary>
        public bool SetText(string text)
        {
            double number;
            switch (ValueType)
            {
                case ParameterType.String:
                    _value = new TypedParameterValue<string>(ValueType, text);
                    return true;
                case ParameterType.Double:
                    if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                        return false;
                    _value = new TypedParameterValue<double>(ValueType, number);
                    return true;
                default:
                    if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                        return false;
                    _value = new TypedParameterValue<int>(ValueType, (int)number);
                    return true;
            }
        }

        public ExportParameter Copy()
        {
            return (ExportParameter)MemberwiseClone();
        }

        public InterpolationTypes SupportedInterpolationTypes { get { throw new NotSupportedException(); } }
        public IList<Keyframe> Keyframes { get { throw new NotSupportedException(); } }
        public bool EaseInOutEnabled { get { throw new NotSupportedException(); } }
        public bool CanDeactivate { get { throw new NotSupportedException(); } }
        public bool IsActivated { get { throw new NotSupportedException(); } }
        public double[] InterpolatedValues(MTime start, MTime step, int samples) { throw new NotSupportedException(); }
    }

    /// <summary>
    /// The settings of an export with a format.
    /// </summary>
    [Serializable]
    public class ExportParameterSet : IOperatorProperty
    {
        private readonly List<ExportParameter> _parameters;

        public ExportParameterSet(OperatorId id, IEnumerable<ExportParameter> parameters)
        {
            ID = id;
            _parameters = parameters.Select(p => p.Copy()).ToList();
        }

        public OperatorId ID { get; private set; }
        public IList<IParameter> Parameters { get { return _parameters.Cast<IParameter>().ToList(); } }
        public bool Writable { get { return true; } }

        public IParameter GetParameter(int ParamID)
        {
            return Find(ParamID);
        }

        internal ExportParameter Find(int id)
        {
            return _parameters.FirstOrDefault(p => p.ID == id);
        }

        public bool GetNumericParameterInfo(int ParamID, out double dmin, out double dmax, out double ddefault, out double dgranularity)
        {
            ExportParameter parameter = Find(ParamID);
            bool numeric = parameter != null && parameter.ValueType != ParameterType.String;
            dmin = numeric ? parameter.Min : 0;
            dmax = numeric ? parameter.Max : 0;
            ddefault = numeric ? double.Parse(parameter.Text, CultureInfo.InvariantCulture) : 0;
            dgranularity = numeric && parameter.ValueType == ParameterType.Double ? 0.001 : 1;
            return numeric;
        }

        /// <summary>
        /// The preset's values go into the settings it names; false when one does not fit.
        /// </summary>
        public bool ApplyPreset(IOperatorPreset iEP)
        {
            ExportPreset preset = iEP as ExportPreset;
            if (preset == null)
            {
                return false;
            }
            bool applied = true;
            foreach (KeyValuePair<int, string> value in preset.Values)
            {
                ExportParameter parameter = Find(value.Key);
                applied &= parameter != null && parameter.SetText(value.Value);
            }
            return applied;
        }

        public ExportParameterSet Copy()
        {
            return new ExportParameterSet(ID, _parameters);
        }

        public System.Xml.XmlDocument XML { get { throw new NotSupportedException(); } }
        public bool IsActive { get { throw new NotSupportedException(); } }
        public bool IsStatic { get { throw new NotSupportedException(); } }
        public bool GeneratesAlpha { get { throw new NotSupportedException(); } }
        public MTime Duration { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public double[] GetNumericValuePositions(int ParamID, Keyframe Start, double value) { throw new NotSupportedException(); }
        public bool InterpolatePositions(int ParamIDX, int ParamIDY, MTime start, MTime step, int samples, double[] PosX, double[] PosY) { throw new NotSupportedException(); }
        public bool Equals(IOperatorProperty other) { throw new NotSupportedException(); }
        public bool Equals(IOperatorProperty other, int[] IgnoreIDs) { throw new NotSupportedException(); }
    }

    /// <summary>
    /// A preset of a format: its settings' values, and the licensed feature it needs (if any).
    /// </summary>
    public class ExportPreset : IOperatorPreset
    {
        private readonly Dictionary<int, string> _values;

        public ExportPreset(int id, string name, string feature, int width, int height, double framerate)
        {
            PresetID = id;
            PresetName = name;
            Feature = feature;
            _values = new Dictionary<int, string>
            {
                { ExportParameterIds.Width, width.ToString(CultureInfo.InvariantCulture) },
                { ExportParameterIds.Height, height.ToString(CultureInfo.InvariantCulture) },
                { ExportParameterIds.Framerate, framerate.ToString(CultureInfo.InvariantCulture) },
            };
        }

        public int PresetID { get; private set; }
        public string PresetName { get; private set; }
        public string Feature { get; private set; }
        public int PresetEditable { get { return 1; } }
        public string PresetDescription { get { return string.Format(CultureInfo.InvariantCulture, "{0}: {1} x {2}, {3} fps", PresetName, _values[0], _values[1], _values[30]); } }

        public IEnumerable<KeyValuePair<int, string>> Values
        {
            get { return _values; }
        }

        /// <summary>
        /// The value as text; null for a setting the preset does not give.
        /// </summary>
        public string GetParameterValue(int parameterId)
        {
            string value;
            return _values.TryGetValue(parameterId, out value) ? value : null;
        }

        /// <summary>
        /// Hidden when it needs a feature the environment's feature matrix lacks.
        /// </summary>
        public ConditionAction CheckConditions(IOperatorProperty iOP, MTime pos, IConditionEnvironment env)
        {
            if (Feature == null)
            {
                return ConditionAction.None;
            }
            return env != null && env.FeatureMatrix != null && env.FeatureMatrix.Contains(Feature) ? ConditionAction.None : ConditionAction.Hide;
        }

        public string PresetAspectMask { get { throw new NotSupportedException(); } }
        public string PresetHostMask { get { throw new NotSupportedException(); } }
        public string PresetTimecodeMask { get { throw new NotSupportedException(); } }
        public string Group { get { throw new NotSupportedException(); } }
        public bool ResetToDefault { get { throw new NotSupportedException(); } }
        public System.Xml.XmlDocument XML { get { throw new NotSupportedException(); } }
    }

    /// <summary>
    /// A format of the export engine: its file's extension, what it holds, its default settings
    /// and its presets.
    /// </summary>
    public class ExportFormat : OperatorDescription, IOperatorTypeDescription, IOperatorEditorDescription
    {
        private readonly List<IOperatorPreset> _presets;

        public ExportFormat(string guid, string name, string extension, SourceCategories categories, int stereoscopicMask, params ExportPreset[] presets)
        {
            ID = new OperatorId(ExporterDefines.EngineGuid, new Guid(guid), Guid.Empty);
            this.name = name;
            Extension = extension;
            SupportedSourceCategories = categories;
            _presets = presets.Cast<IOperatorPreset>().ToList();
            DefaultParameters = new ExportParameterSet(ID, new[]
            {
                new ExportParameter(ExportParameterIds.Width, ParameterType.Int32, 16, 4096, new TypedParameterValue<int>(ParameterType.Int32, 720)),
                new ExportParameter(ExportParameterIds.Height, ParameterType.Int32, 16, 2160, new TypedParameterValue<int>(ParameterType.Int32, 576)),
                new ExportParameter(ExportParameterIds.Framerate, ParameterType.Double, 1, 60, new TypedParameterValue<double>(ParameterType.Double, 25)),
                new ExportParameter(ExportParameterIds.Stereoscopic, ParameterType.Int32, 0, 1024, new TypedParameterValue<int>(ParameterType.Int32, 0)),
                new ExportParameter(ExportParameterIds.StereoscopicMask, ParameterType.Int32, 0, 2047, new TypedParameterValue<int>(ParameterType.Int32, stereoscopicMask)),
                new ExportParameter(ExportParameterIds.DiscName, ParameterType.String, 0, 0, new TypedParameterValue<string>(ParameterType.String, string.Empty)),
                new ExportParameter(ExportParameterIds.DiscSize, ParameterType.Int32, 0, 1, new TypedParameterValue<int>(ParameterType.Int32, 0)),
                new ExportParameter(ExportParameterIds.BurnDisc, ParameterType.Int32, 0, 1, new TypedParameterValue<int>(ParameterType.Int32, 0)),
                new ExportParameter(ExportParameterIds.Title, ParameterType.String, 0, 0, new TypedParameterValue<string>(ParameterType.String, string.Empty)),
            });
        }

        public OperatorId ID { get; private set; }
        public string name { get; private set; }
        public string Extension { get; private set; }
        public SourceCategories SupportedSourceCategories { get; private set; }
        public ExportParameterSet DefaultParameters { get; private set; }
        public string description { get { return name; } }
        public int EditorID { get { return 0; } }
        public bool IsValid { get { return true; } }
        public bool IsEmpty { get { return false; } }

        /// <summary>
        /// The list itself: what its callers take out of it stays out.
        /// </summary>
        IList<IOperatorPreset> IOperatorEditorDescription.Presets { get { return _presets; } }
        public IList<string> Presets { get { return _presets.Select(p => p.PresetName).ToList(); } }

        /// <summary>
        /// The export settings have no editor of their own: no controls, no plug-in editor and
        /// no automatic or stabilizing action.
        /// </summary>
        public IList<IOperatorEditorElement> Elements { get { return new List<IOperatorEditorElement>(); } }
        public CustomEditorType CustomEditor { get { return CustomEditorType.None; } }
        public bool IsAutomaticActive { get { return false; } }
        public bool IsStabilizeActive { get { return false; } }

        public string Theme { get { throw new NotSupportedException(); } }
        public string DemoMovie { get { throw new NotSupportedException(); } }
    }

    /// <summary>
    /// The formats of each export target.
    /// </summary>
    public static class ExportFormats
    {
        /// <summary>
        /// The licensed feature the presets above HD need (the licence's name for it, as the
        /// condition environment lists it).
        /// </summary>
        public const string HDFeature = "hdexport";

        private static readonly Dictionary<Guid, List<ExportFormat>> Formats = new Dictionary<Guid, List<ExportFormat>>
        {
            { ExporterDefines.FileTargetGuid, new List<ExportFormat>
                {
                    new ExportFormat("0b6c3f52-9d1e-4c0a-8e51-6a7d2f0c1a01", "AVI", ".avi", SourceCategories.AV, 0,
                        new ExportPreset(1, "DV PAL", null, 720, 576, 25),
                        new ExportPreset(2, "HD 1080", null, 1920, 1080, 25),
                        new ExportPreset(3, "UHD 2160", HDFeature, 3840, 2160, 25)),
                    new ExportFormat("0b6c3f52-9d1e-4c0a-8e51-6a7d2f0c1a02", "MPEG-4", ".mp4", SourceCategories.AV, 5,
                        new ExportPreset(10, "Web 360", null, 640, 360, 30),
                        new ExportPreset(11, "HD 720", null, 1280, 720, 30),
                        new ExportPreset(12, "HD 1080", null, 1920, 1080, 30),
                        new ExportPreset(13, "UHD 2160", HDFeature, 3840, 2160, 30)),
                    new ExportFormat("0b6c3f52-9d1e-4c0a-8e51-6a7d2f0c1a03", "WAV", ".wav", SourceCategories.Audio, 0,
                        new ExportPreset(20, "CD quality", null, 0, 0, 0)),
                }
            },
            { ExporterDefines.DvdTargetGuid, new List<ExportFormat>
                {
                    new ExportFormat("0b6c3f52-9d1e-4c0a-8e51-6a7d2f0c1a04", "DVD", ".iso", SourceCategories.AV, 0,
                        new ExportPreset(30, "DVD PAL", null, 720, 576, 25),
                        new ExportPreset(31, "DVD NTSC", null, 720, 480, 29.97)),
                }
            },
            { ExporterDefines.DeviceTargetGuid, new List<ExportFormat>
                {
                    new ExportFormat("0b6c3f52-9d1e-4c0a-8e51-6a7d2f0c1a05", "Nintendo WII", ".avi", SourceCategories.AV, 0,
                        new ExportPreset(40, "Wii", null, 640, 480, 30)),
                }
            },
            { ExporterDefines.WebTargetGuid, new List<ExportFormat>
                {
                    new ExportFormat("0b6c3f52-9d1e-4c0a-8e51-6a7d2f0c1a06", "Web", ".mp4", SourceCategories.AV, 0,
                        new ExportPreset(50, "HD 720", null, 1280, 720, 30)),
                }
            },
        };

        public static IList<ExportFormat> For(Guid targetType)
        {
            List<ExportFormat> formats;
            return Formats.TryGetValue(targetType, out formats) ? formats : new List<ExportFormat>();
        }

        public static ExportFormat Find(OperatorId id)
        {
            return Formats.Values.SelectMany(f => f).FirstOrDefault(f => f.ID.Equals(id));
        }
    }
}
