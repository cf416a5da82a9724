// Stand-in for the native media engine, which is outside this code: the operators it knows. The
// engine's effect, montage, music and title plug-ins are not in this code, so the stand-in holds a
// small fixed set, one of each kind that the program's jobs use: a montage, a filter effect, a
// transition, a title look, a title motion, and the two music operators whose providers the
// soundstage service installs (MusicProviders.cs). Each answers its description, its editor
// description (a number control for each setting and, for a montage, a drop zone for each
// input), its default settings and its inputs. A setting is a number that holds all through
// (no keyframes); the property XML names the operator and its settings' values.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Braveren.TaltaNia;

namespace EngineStandIn
{
    public class EngineOperator : OperatorDescription, IOperatorTypeDescription, IOperatorEditorDescription
    {
        public static readonly Guid EngineGuid = new Guid("3f6b2a90-1c47-4d85-9e20-7a5c8d1b4e63");

        public static readonly EngineOperator Montage = new EngineOperator("c1a5e7d2-4b08-4f3a-a6e9-2d7f0b83c514", "Split screen",
            OperatorCategory.Montage, OperatorUsage.Source, SourceCategories.AV, "Split screens", 10,
            new[] { new OperatorParameter(0, "Divider", 0, 100, 50) }, "Left", "Right");
        public static readonly EngineOperator Filter = new EngineOperator("5e9d3b71-0a26-4c8f-b4d1-6f2e8a7c9035", "Soft focus",
            OperatorCategory.Filter, OperatorUsage.Filter, SourceCategories.Video, "Blur", 0,
            new[] { new OperatorParameter(0, "Amount", 0, 100, 30) });
        public static readonly EngineOperator Transition = new EngineOperator("9b2c6f40-7d13-4e58-8a0b-c3e1d5f67a28", "Dissolve",
            OperatorCategory.Transition, OperatorUsage.Transition, SourceCategories.AV, "Dissolves", 2,
            new[] { new OperatorParameter(0, "Softness", 0, 100, 50) });
        public static readonly EngineOperator TitleLook = new EngineOperator("2d7e4a18-95c3-4b60-9f2e-81b0c6d4e7a9", "Outline",
            OperatorCategory.TitleLook, OperatorUsage.Source, SourceCategories.Video, "Outlines", 0,
            new[] { new OperatorParameter(0, "Width", 0, 20, 4) });
        public static readonly EngineOperator TitleMotion = new EngineOperator("7f0a9c35-2e64-4d1b-b8c7-5a3d9e2f1064", "Fly in",
            OperatorCategory.TitleMotion, OperatorUsage.Source, SourceCategories.Video, "Enter", 1,
            new[] { new OperatorParameter(0, "Speed", 1, 10, 5) });
        public static readonly EngineOperator Music = new EngineOperator(MusicProvider.ProviderId.ToString(), "Scored music",
            OperatorCategory.SoundStage, OperatorUsage.Source, SourceCategories.Audio, "Music", 60, new OperatorParameter[0]);

        /// <summary>
        /// The operator of the outside music application; it has no name, so the library keeps it
        /// hidden as an internal operator that its editor looks up.
        /// </summary>
        public static readonly EngineOperator OutsideMusic = new EngineOperator(OutsideMusicProvider.ProviderId.ToString(), "",
            OperatorCategory.SoundStageExtUi, OperatorUsage.Source, SourceCategories.Audio, "", 60, new OperatorParameter[0]);

        public static readonly IList<EngineOperator> All = new[] { Montage, Filter, Transition, TitleLook, TitleMotion, Music, OutsideMusic };

        private readonly OperatorParameter[] _parameters;
        private readonly string[] _inputs;

        private EngineOperator(string guid, string name, OperatorCategory category, OperatorUsage usage, SourceCategories categories,
            string groupName, double seconds, OperatorParameter[] parameters, params string[] inputs)
        {
            ID = new OperatorId(EngineGuid, new Guid(guid), Guid.Empty);
            this.name = name;
            Category = category;
            Usage = usage;
            SupportedSourceCategories = categories;
            group = groupName;
            Seconds = seconds;
            _parameters = parameters;
            _inputs = inputs;
        }

        /// <summary>
        /// The operator of the id; null for one the engine does not know.
        /// </summary>
        public static EngineOperator Find(OperatorId id)
        {
            return All.FirstOrDefault(o => o.ID == id);
        }

        /// <summary>
        /// The operator that a property XML names (its ID element); null when it names none.
        /// </summary>
        public static EngineOperator Find(XmlDocument xml)
        {
            XmlElement id = xml == null ? null : xml.GetElementsByTagName(OperatorIdXMLTags.ID_NodeName).OfType<XmlElement>().FirstOrDefault();
            return id == null ? null : Find(new OperatorId(id));
        }

        public OperatorId ID { get; private set; }
        public string name { get; private set; }
        public string description { get { return name; } }
        public SourceCategories SupportedSourceCategories { get; private set; }
        public MTime Length { get { return End - Start; } }
        public int EditorID { get { return 0; } }
        public bool IsValid { get { return true; } }
        public bool IsEmpty { get { return Elements.Count == 0; } }
        public IList<string> InputNames { get { return _inputs; } }

        /// <summary>
        /// The stand-in's operators have no presets: the library shows each once.
        /// </summary>
        public IList<string> Presets { get { return new List<string>(); } }
        IList<IOperatorPreset> IOperatorEditorDescription.Presets { get { return new List<IOperatorPreset>(); } }

        /// <summary>
        /// A group of drop zones, one for each input (its first parameter is the input's number),
        /// which editors that show inputs apart leave out by its use, "Input"; then a group of the
        /// settings.
        /// </summary>
        public IList<IOperatorEditorElement> Elements
        {
            get
            {
                List<IOperatorEditorElement> elements = new List<IOperatorEditorElement>();
                if (_inputs.Length > 0)
                    elements.Add(new OperatorGroup("Inputs", "Input", _inputs.Select((n, i) => (IOperatorEditorElement)new OperatorControl(n, ControlType.Input, i, "video;photo;audio"))));
                if (_parameters.Length > 0)
                    elements.Add(new OperatorGroup("Settings", "Settings", _parameters.Select(p => (IOperatorEditorElement)new OperatorControl(p.name, ControlType.Numeric, p.ID, null))));
                return elements;
            }
        }

        public CustomEditorType CustomEditor { get { return CustomEditorType.None; } }
        public bool IsAutomaticActive { get { return false; } }
        public bool IsStabilizeActive { get { return false; } }
        public string Theme { get { return null; } }
        public string DemoMovie { get { return null; } }

        /// <summary>
        /// The operator's settings at their defaults.
        /// </summary>
        public OperatorProperty NewProperty()
        {
            return new OperatorProperty(ID, _parameters.Select(p => p.Copy()));
        }
    }

    /// <summary>
    /// A group of an operator's editor.
    /// </summary>
    public class OperatorGroup : IOperatorEditorGroupDescription
    {
        public OperatorGroup(string name, string usage, IEnumerable<IOperatorEditorElement> elements)
        {
            this.name = name;
            this.usage = usage;
            Elements = elements.ToList();
        }

        public string name { get; private set; }
        public string description { get { return name; } }
        public string usage { get; private set; }
        public IList<IOperatorEditorElement> Elements { get; private set; }
        public GroupInitialState InitialState { get { return GroupInitialState.Expanded; } }
        public ConditionAction CheckConditions(IOperatorProperty iOP, MTime pos, IConditionEnvironment env) { return ConditionAction.None; }
    }

    /// <summary>
    /// A control of an operator's editor: a number for a setting, or a drop zone for an input (and
    /// the kinds of media it takes).
    /// </summary>
    public class OperatorControl : IOperatorEditorControlDescription
    {
        private readonly string _media;

        public OperatorControl(string name, ControlType type, int parameterId, string media)
        {
            this.name = name;
            Type = type;
            ParameterIDs = new List<int> { parameterId };
            _media = media;
        }

        public string name { get; private set; }
        public string description { get { return name; } }
        public ControlType Type { get; private set; }
        public IList<int> ParameterIDs { get; private set; }
        public int LockID { get { return 0; } }

        /// <summary>
        /// Only a drop zone's media are given; every other attribute is empty.
        /// </summary>
        public string GetAttribute(string key)
        {
            return key == OperatorXMLTags.UIDesc_Editor_InputControl_Media && _media != null ? _media : string.Empty;
        }

        public string TranslateValue(ParameterValue value)
        {
            TypedParameterValue<double> number = value as TypedParameterValue<double>;
            return number == null ? string.Empty : number.Value.ToString(CultureInfo.CurrentCulture);
        }

        public ConditionAction CheckConditions(IOperatorProperty iOP, MTime pos, IConditionEnvironment env) { return ConditionAction.None; }
    }

    /// <summary>
    /// A setting of an operator: a number within its range, the same all through.
    /// </summary>
    [Serializable]
    public class OperatorParameter : IParameter
    {
        public OperatorParameter(int id, string name, double min, double max, double value)
        {
            ID = id;
            this.name = name;
            Min = min;
            Max = max;
            Default = value;
            Value = value;
        }

        public int ID { get; private set; }
        public string name { get; private set; }
        public double Min { get; private set; }
        public double Max { get; private set; }
        public double Default { get; private set; }
        public double Value { get; private set; }
        public ParameterType ValueType { get { return ParameterType.Double; } }
        public InterpolationTypes SupportedInterpolationTypes { get { return InterpolationTypes.none; } }
        public IList<Keyframe> Keyframes { get { return new List<Keyframe>(); } }
        public bool KeyframesEnabled { get { return false; } }
        public bool EaseInOutEnabled { get { return false; } }
        public bool CanDeactivate { get { return false; } }
        public bool IsActivated { get { return true; } }
        public bool Writable { get { return true; } }

        public ParameterValue InterpolatedValue(MTime position)
        {
            return new TypedParameterValue<double>(ParameterType.Double, Value);
        }

        public double[] InterpolatedValues(MTime start, MTime step, int samples)
        {
            return Enumerable.Repeat(Value, samples).ToArray();
        }

        /// <summary>
        /// A number within the range; false for anything else.
        /// </summary>
        public bool SetConstantValue(ParameterValue pv)
        {
            double value;
            if (!TryRead(pv, out value) || value < Min || value > Max)
                return false;
            Value = value;
            return true;
        }

        internal static bool TryRead(ParameterValue pv, out double value)
        {
            TypedParameterValue<double> number = pv as TypedParameterValue<double>;
            TypedParameterValue<int> whole = pv as TypedParameterValue<int>;
            value = number != null ? number.Value : whole != null ? whole.Value : double.NaN;
            return !double.IsNaN(value);
        }

        public OperatorParameter Copy()
        {
            return (OperatorParameter)MemberwiseClone();
        }
    }

    /// <summary>
    /// The settings of an operator (an effect's, a montage's, a title look's), as an object of a
    /// document or a library preset holds them.
    /// </summary>
    [Serializable]
    public class OperatorProperty : IOperatorProperty
    {
        private readonly List<OperatorParameter> _parameters;

        public OperatorProperty(OperatorId id, IEnumerable<OperatorParameter> parameters)
        {
            ID = id;
            _parameters = parameters.ToList();
            Duration = MTime.Unassigned;
        }

        public OperatorId ID { get; private set; }
        public IList<IParameter> Parameters { get { return _parameters.Cast<IParameter>().ToList(); } }
        public bool IsActive { get { return true; } }
        public bool IsStatic { get { return true; } }
        public bool GeneratesAlpha { get { return false; } }
        public MTime Duration { get; set; }
        public bool Writable { get { return true; } }

        public IParameter GetParameter(int ParamID)
        {
            return _parameters.FirstOrDefault(p => p.ID == ParamID);
        }

        public bool GetNumericParameterInfo(int ParamID, out double dmin, out double dmax, out double ddefault, out double dgranularity)
        {
            OperatorParameter parameter = _parameters.FirstOrDefault(p => p.ID == ParamID);
            dmin = parameter == null ? 0 : parameter.Min;
            dmax = parameter == null ? 0 : parameter.Max;
            ddefault = parameter == null ? 0 : parameter.Default;
            dgranularity = parameter == null ? 0 : 1;
            return parameter != null;
        }

        /// <summary>
        /// The operator and its settings' values.
        /// </summary>
        public XmlDocument XML
        {
            get
            {
                XmlDocument xml = new XmlDocument();
                XmlElement root = xml.CreateElement("Operator");
                xml.AppendChild(root);
                root.AppendChild(xml.ImportNode(ID.XML.DocumentElement, true));
                foreach (OperatorParameter parameter in _parameters)
                {
                    XmlElement element = xml.CreateElement("Parameter");
                    element.SetAttribute("id", parameter.ID.ToString(CultureInfo.InvariantCulture));
                    element.SetAttribute("value", parameter.Value.ToString("R", CultureInfo.InvariantCulture));
                    root.AppendChild(element);
                }
                return xml;
            }
        }

        /// <summary>
        /// The settings that a property XML gives (the operator's defaults for those it leaves
        /// out); null when it names no operator that the engine knows.
        /// </summary>
        public static OperatorProperty FromXml(XmlDocument xml)
        {
            EngineOperator op = EngineOperator.Find(xml);
            if (op == null)
                return null;
            OperatorProperty property = op.NewProperty();
            foreach (XmlElement element in xml.GetElementsByTagName("Parameter"))
            {
                IParameter parameter = property.GetParameter(int.Parse(element.GetAttribute("id"), CultureInfo.InvariantCulture));
                if (parameter != null)
                    parameter.SetConstantValue(new TypedParameterValue<double>(ParameterType.Double, double.Parse(element.GetAttribute("value"), CultureInfo.InvariantCulture)));
            }
            return property;
        }

        public OperatorProperty Copy()
        {
            return new OperatorProperty(ID, _parameters.Select(p => p.Copy())) { Duration = Duration };
        }

        public bool Equals(IOperatorProperty other)
        {
            return Equals(other, new int[0]);
        }

        public bool Equals(IOperatorProperty other, int[] IgnoreIDs)
        {
            return other != null && other.ID == ID && _parameters.Where(p => !IgnoreIDs.Contains(p.ID))
                .All(p => other.GetParameter(p.ID) != null && p.InterpolatedValue(MTime.Zero).EqualValues(other.GetParameter(p.ID).InterpolatedValue(MTime.Zero)));
        }

        /// <summary>
        /// The stand-in's operators have no presets to apply.
        /// </summary>
        public bool ApplyPreset(IOperatorPreset iEP) { return false; }

        public double[] GetNumericValuePositions(int ParamID, Keyframe Start, double value) { throw new NotSupportedException(); }
        public bool InterpolatePositions(int ParamIDX, int ParamIDY, MTime start, MTime step, int samples, double[] PosX, double[] PosY) { throw new NotSupportedException(); }
    }

    /// <summary>
    /// The inputs of an operator: each input's name and number, and for a montage of a clip what
    /// its inputs hold (MontageClip.cs): the sections of its length and which inputs sound.
    /// </summary>
    public class OperatorInputs : IOperatorInputs
    {
        private readonly EngineOperator _operator;
        private readonly MontageState _montage;

        public OperatorInputs(EngineOperator op, MontageState montage)
        {
            _operator = op;
            _montage = montage;
        }

        public bool HasRandomAccess { get { return true; } }
        public XmlDocument XML { get { return _operator.NewProperty().XML; } }
        public uint InputCount { get { return (uint)_operator.InputNames.Count; } }
        public bool IsRequired(uint index) { return false; }
        public string DefaultPath(uint index) { return string.Empty; }
        public string Name(uint index) { return _operator.InputNames[(int)index]; }
        public int Id(uint index) { return (int)index; }

        /// <summary>
        /// The inner section bounds, from the mark in: those set on the montage, else the length
        /// in an intro, a middle and an outro of a quarter, a half and a quarter.
        /// </summary>
        public MTime[] SectionTimes(MTime MarkIn, MTime MarkOut)
        {
            if (_montage != null && _montage.Sections != null)
                return _montage.Sections.Select(s => new MTime(s)).ToArray();
            double length = MarkOut - MarkIn;
            return _operator.InputNames.Count == 0 ? new MTime[0] : new[] { new MTime(length / 4), new MTime(length * 3 / 4) };
        }

        /// <summary>
        /// An input gives picture; it gives sound when its media has some and it isn't muted.
        /// </summary>
        public bool GetChannels(int InputID, ref bool bVideo, ref bool bAudio)
        {
            if (InputID < 0 || InputID >= _operator.InputNames.Count)
                return false;
            MontageInput input = _montage == null ? null : _montage.Inputs[InputID];
            bVideo = true;
            bAudio = input != null && !input.Mute && (input.Categories & SourceCategories.Audio) != 0;
            return true;
        }

        public bool GetSectionAdjustable(int sectionID) { return true; }
    }
}
