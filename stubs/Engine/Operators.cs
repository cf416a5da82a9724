// Stand-in for the native media engine, which is outside this code: the operators it knows. The
// engine's effect, montage, music and title plug-ins are not in this code, so the stand-in holds a
// small fixed set, one of each kind that the program's jobs use: a montage, a filter effect, a
// transition, a title look, a title motion, a disc menu, a disc menu button, and the two music
// operators whose providers the soundstage service installs (MusicProviders.cs); these are
// announced to the effect library.
// Beside them are the engine's own operators that the editors name by their ids and the library
// does not list: the media editor's corrections and adjustments of pictures, video and sound (the
// photo's 2D geometry with the settings CombinedGeometry reads, the photo's and video's enhance
// with its amount and a white balance, the others with one setting, their amount) and a timeline
// clip's pan and zoom (CustomFormatter.cs), with its presets. Each answers its description, its
// editor description (a number control for each setting, a white balance control for the
// enhance's two chroma values and rotation and, for a montage, a drop zone for each input), its
// default settings (an EffectProperty, SourceEffects.cs), its presets and its inputs.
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

        public static readonly EngineOperator Montage = new EngineOperator(Own("c1a5e7d2-4b08-4f3a-a6e9-2d7f0b83c514"), "Split screen",
            OperatorCategory.Montage, OperatorUsage.Source, SourceCategories.AV, "Split screens", 10,
            new[] { EffectParameter.Setting(0, "Divider", 0, 100, 50) }, "Left", "Right");
        public static readonly EngineOperator Filter = new EngineOperator(Own("5e9d3b71-0a26-4c8f-b4d1-6f2e8a7c9035"), "Soft focus",
            OperatorCategory.Filter, OperatorUsage.Filter, SourceCategories.Video, "Blur", 0,
            new[] { EffectParameter.Setting(0, "Amount", 0, 100, 30) });
        /// <summary>
        /// The standard dissolve, with the effect id of the neutral one.
        /// </summary>
        public static readonly EngineOperator Transition = new EngineOperator(Own("a9872a92-c2bb-40b9-a130-c8ff9c82ec46"), "Dissolve",
            OperatorCategory.Transition, OperatorUsage.Transition, SourceCategories.AV, "Dissolves", 2,
            new[] { EffectParameter.Setting(0, "Softness", 0, 100, 50) });
        public static readonly EngineOperator TitleLook = new EngineOperator(Own("2d7e4a18-95c3-4b60-9f2e-81b0c6d4e7a9"), "Outline",
            OperatorCategory.TitleLook, OperatorUsage.Source, SourceCategories.Video, "Outlines", 0,
            new[] { EffectParameter.Setting(0, "Width", 0, 20, 4) });
        public static readonly EngineOperator TitleMotion = new EngineOperator(Own("7f0a9c35-2e64-4d1b-b8c7-5a3d9e2f1064"), "Fly in",
            OperatorCategory.TitleMotion, OperatorUsage.Source, SourceCategories.Video, "Enter", 1,
            new[] { EffectParameter.Setting(0, "Speed", 1, 10, 5) });
        public static readonly EngineOperator DiscMenu = new EngineOperator(Own("4a8e1c63-d2b7-4f05-8c91-0e6b3a5f7d24"), "Plain menu",
            OperatorCategory.DVDMenu, OperatorUsage.Source, SourceCategories.Video, "Menus", 30, new EffectParameter[0]);
        public static readonly EngineOperator MenuButton = new EngineOperator(Own("b6d20f58-3e9a-4c17-a4f3-91c7e5d8b062"), "Frame",
            OperatorCategory.MenuButton, OperatorUsage.Source, SourceCategories.Video, "Buttons", 0, new EffectParameter[0]);
        public static readonly EngineOperator Music = new EngineOperator(Own(MusicProvider.ProviderId.ToString()), "Scored music",
            OperatorCategory.SoundStage, OperatorUsage.Source, SourceCategories.Audio, "Music", 60, new EffectParameter[0]);

        /// <summary>
        /// The operator of the outside music application; it has no name, so the library keeps it
        /// hidden as an internal operator that its editor looks up.
        /// </summary>
        public static readonly EngineOperator OutsideMusic = new EngineOperator(Own(OutsideMusicProvider.ProviderId.ToString()), "",
            OperatorCategory.SoundStageExtUi, OperatorUsage.Source, SourceCategories.Audio, "", 60, new EffectParameter[0]);

        /// <summary>
        /// The operators the effect library lists.
        /// </summary>
        public static readonly IList<EngineOperator> All = new[] { Montage, Filter, Transition, TitleLook, TitleMotion, DiscMenu, MenuButton, Music, OutsideMusic };

        /// <summary>
        /// The photo's 2D geometry (039 ImageOperator.Image2dID): quarter turns, straightening and
        /// the crop's edges and aspect, as CombinedGeometry numbers them.
        /// </summary>
        public static readonly EngineOperator Geometry = Correction("6c1d2f4e-8a3b-4d57-9e21-3f0b5a7c9d11", "3d5f7a9c-2e4b-4c6d-8f1a-5b7d9e1f3a52", null, "2D geometry",
            SourceCategories.Video, EffectParameter.Setting(0, "Rotation", 0, 270, 0), EffectParameter.Setting(1, "Straighten", -45, 45, 0),
            EffectParameter.Setting(2, "Crop left", 0, 1, 0), EffectParameter.Setting(3, "Crop top", 0, 1, 0), EffectParameter.Setting(4, "Crop right", 0, 1, 1),
            EffectParameter.Setting(5, "Crop bottom", 0, 1, 1), EffectParameter.Setting(6, "Crop aspect", 0, 5, 0));

        /// <summary>
        /// A timeline clip's pan and zoom (its formatter's setting, CustomFormatter.cs): zoom, x and
        /// y over the clip's time; its presets are the whole picture and a close-up.
        /// </summary>
        public static readonly EngineOperator Formatter = new EngineOperator(new OperatorId(new Guid("3c6f0e52-8b1d-4f0a-9d27-5e4a1b7c9f01"), new Guid("3c6f0e52-8b1d-4f0a-9d27-5e4a1b7c9f02"), Guid.Empty),
            "Pan and zoom", OperatorCategory.Unknown, OperatorUsage.Formatter, SourceCategories.Video, "", 0,
            new[] { EffectParameter.Setting(0, "Zoom", 0.1, 10, 1, true), EffectParameter.Setting(1, "X", -2, 2, 0, true), EffectParameter.Setting(2, "Y", -2, 2, 0, true) })
        {
            _presets = new[] { new OperatorPreset(0, "Whole picture", 1, 0, 0), new OperatorPreset(1, "Close-up", 2, 0, 0) },
        };

        /// <summary>
        /// The engine's own operators that the editors name by their ids: the formatter, and the
        /// media editor's corrections and adjustments (039 ImageOperators.cs, 003 ClipEditorImgModel
        /// and ClipEditorAVModel).
        /// </summary>
        private static readonly IList<EngineOperator> Internal = new[]
        {
            Formatter, Geometry,
            Enhance("6c1d2f4e-8a3b-4d57-9e21-3f0b5a7c9d11", "7a9c1e3f-5b2d-4f6a-9c8e-1d3f5a7b9c63", null),
            Correction("92983A6D-9BFE-4753-96A4-1C7A633EC8EB", "7893BF2A-3B70-8AA4-A13D-75FED93B1530", "43A2920E-95C6-4DFB-B170-096C96664D9E", "Adjustments", SourceCategories.Video),
            Correction("92983A6D-9BFE-4753-96A4-1C7A633EC8EB", "7893BF2A-3B70-8AA4-A13D-75FED93B1530", "7893BF2A-3B70-8AA4-A13D-75FED93B1530", "Adjustments", SourceCategories.Video),
            Enhance("92983A6D-9BFE-4753-96A4-1C7A633EC8EB", "CFE6A5A6-1761-47ca-A78D-D3ACF95B73F9", "181C1E99-DFFD-4138-8322-8E4D77E062A4"),
            Correction("92983A6D-9BFE-4753-96A4-1C7A633EC8EB", "776A7F08-937B-465e-8C98-2802047FDCD5", "776A7F08-937B-465e-8C98-2802047FDCD5", "Stabilize", SourceCategories.Video),
            Correction("1E033E48-0FCA-433e-A45E-2FFF730C6269", "863C4711-4C4A-4679-AC26-1444ED4807D3", "00000000-0000-0000-0000-000000000001", "Channel mixer", SourceCategories.Audio),
            Correction("1E033E48-0FCA-433e-A45E-2FFF730C6269", "AE9D4C1F-7826-405e-A839-B0A0215C9BD8", "00000000-0000-0000-0000-000000000001", "Equalizer", SourceCategories.Audio),
            Correction("1E033E48-0FCA-433e-A45E-2FFF730C6269", "AB2475E7-0E82-479e-ACE1-429B45D0DB0A", "00000000-0000-0000-0000-000000000001", "Compressor", SourceCategories.Audio),
            Correction("1E033E48-0FCA-433e-A45E-2FFF730C6269", "36E0FECC-3BB6-4bb7-B853-057B75756C8B", "00000000-0000-0000-0000-000000000001", "Expander", SourceCategories.Audio),
            Correction("1E033E48-0FCA-433e-A45E-2FFF730C6269", "7300E325-0E97-4cd2-A609-67B49933E520", "00000000-0000-0000-0000-000000000001", "De-esser", SourceCategories.Audio),
            Correction("1E033E48-0FCA-433e-A45E-2FFF730C6269", "628662FD-AAF5-429c-8419-CF1070958FBA", "00000000-0000-0000-0000-000000000001", "Noise reduction", SourceCategories.Audio),
            Correction("1E033E48-0FCA-433e-A45E-2FFF730C6269", "7893BF2A-3B70-8AA4-A13D-75FED93B1530", "7893BF2A-3B70-8AA4-A13D-75FED93B1530", "Adjustments", SourceCategories.Audio),
        };

        private readonly EffectParameter[] _parameters;
        private readonly string[] _inputs;
        private OperatorPreset[] _presets = new OperatorPreset[0];
        private int[] _whiteBalance = new int[0];

        private EngineOperator(OperatorId id, string name, OperatorCategory category, OperatorUsage usage, SourceCategories categories,
            string groupName, double seconds, EffectParameter[] parameters, params string[] inputs)
        {
            ID = id;
            this.name = name;
            Category = category;
            Usage = usage;
            SupportedSourceCategories = categories;
            group = groupName;
            Seconds = seconds;
            _parameters = parameters;
            _inputs = inputs;
        }

        private static OperatorId Own(string guid)
        {
            return new OperatorId(EngineGuid, new Guid(guid), Guid.Empty);
        }

        /// <summary>
        /// A correction of the engine's, with the settings given or one setting, its amount (none
        /// at first); its preset 1, which the media editor's corrections start with, is its
        /// defaults.
        /// </summary>
        private static EngineOperator Correction(string engine, string effect, string ui, string name, SourceCategories categories, params EffectParameter[] parameters)
        {
            OperatorId id = new OperatorId(new Guid(engine), new Guid(effect), ui == null ? Guid.Empty : new Guid(ui));
            parameters = parameters.Length > 0 ? parameters : new[] { EffectParameter.Setting(0, "Amount", 0, 100, 0) };
            return new EngineOperator(id, name, OperatorCategory.Filter, OperatorUsage.Filter, categories, "", 0, parameters)
            {
                _presets = new[] { new OperatorPreset(1, "Standard", parameters.Select(p => EffectParameter.Number(p.Default)).ToArray()) },
            };
        }

        /// <summary>
        /// The enhance correction of the photo (039 ImageOperator.ImageCorrectionID) or video (003
        /// ClipEditorAVModel's m_EnhanceID): its amount and a white balance, the colour cast taken
        /// out as two chroma values (Cb, Cr, within the range its control shows) and a rotation.
        /// </summary>
        private static EngineOperator Enhance(string engine, string effect, string ui)
        {
            EngineOperator enhance = Correction(engine, effect, ui, "Enhance", SourceCategories.Video, EffectParameter.Setting(0, "Amount", 0, 100, 0),
                EffectParameter.Setting(1, "Cb", -0.25, 0.25, 0), EffectParameter.Setting(2, "Cr", -0.25, 0.25, 0), EffectParameter.Setting(3, "Rotation", -180, 180, 0));
            enhance._whiteBalance = new[] { 1, 2, 3 };
            return enhance;
        }

        /// <summary>
        /// The operator of the id; null for one the engine does not know.
        /// </summary>
        public static EngineOperator Find(OperatorId id)
        {
            return All.Concat(Internal).FirstOrDefault(o => o.ID == id);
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
        /// The presets' names; an operator without presets shows once in the library.
        /// </summary>
        public IList<string> Presets { get { return _presets.Select(p => p.PresetName).ToList(); } }
        IList<IOperatorPreset> IOperatorEditorDescription.Presets { get { return _presets.Cast<IOperatorPreset>().ToList(); } }

        /// <summary>
        /// A group of drop zones, one for each input (its first parameter is the input's number),
        /// which editors that show inputs apart leave out by its use, "Input"; then a group of the
        /// settings: a number for each, and one white balance control for the settings it covers.
        /// </summary>
        public IList<IOperatorEditorElement> Elements
        {
            get
            {
                List<IOperatorEditorElement> elements = new List<IOperatorEditorElement>();
                if (_inputs.Length > 0)
                    elements.Add(new OperatorGroup("Inputs", "Input", _inputs.Select((n, i) => (IOperatorEditorElement)new OperatorControl(n, ControlType.Input, i, "video;photo;audio"))));
                IEnumerable<IOperatorEditorElement> settings = _parameters.Where(p => !_whiteBalance.Contains(p.ID))
                    .Select(p => (IOperatorEditorElement)new OperatorControl(p.name, ControlType.Numeric, p.ID, null));
                if (_whiteBalance.Length > 0)
                    settings = settings.Concat(new[] { new OperatorControl("White balance", "WhiteBalanceControl", "Drag the point, or pick a grey, to take out a colour cast", _whiteBalance) });
                if (_parameters.Length > 0)
                    elements.Add(new OperatorGroup("Settings", "Settings", settings));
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
        public EffectProperty NewProperty()
        {
            return new EffectProperty(ID) { Items = _parameters.Select(p => p.Copy()).ToList() };
        }

        /// <summary>
        /// The settings of a preset (0: the defaults); null for a preset the operator lacks.
        /// </summary>
        public EffectProperty PresetProperty(int presetId)
        {
            OperatorPreset preset = _presets.FirstOrDefault(p => p.PresetID == presetId);
            EffectProperty property = NewProperty();
            return preset != null && property.ApplyPreset(preset) || presetId == 0 ? property : null;
        }

        /// <summary>
        /// The preset whose values the settings have (the parameters given aside): 0 for the
        /// defaults; -1 for none.
        /// </summary>
        public int PresetOf(IOperatorProperty property, int[] ignoreIds)
        {
            return new[] { 0 }.Concat(_presets.Select(p => p.PresetID)).Where(id => PresetProperty(id).Equals(property, ignoreIds ?? new int[0])).DefaultIfEmpty(-1).First();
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
    /// A control of an operator's editor: a number for a setting, a drop zone for an input (and
    /// the kinds of media it takes), or a control of a type that ControlType does not list, which
    /// the editors know by its type name (a white balance: "WhiteBalanceControl") and build
    /// themselves, over the settings it covers.
    /// </summary>
    public class OperatorControl : IOperatorEditorControlDescription
    {
        private readonly string _media;
        private readonly string _typeName;
        private readonly string _hint;

        public OperatorControl(string name, ControlType type, int parameterId, string media)
        {
            this.name = name;
            Type = type;
            ParameterIDs = new List<int> { parameterId };
            _media = media;
            _typeName = type.ToString();
            _hint = string.Empty;
        }

        public OperatorControl(string name, string typeName, string hint, IEnumerable<int> parameterIds)
        {
            this.name = name;
            Type = ControlType.Unknown;
            ParameterIDs = parameterIds.ToList();
            _typeName = typeName;
            _hint = hint;
        }

        public string name { get; private set; }
        public string description { get { return name; } }
        public ControlType Type { get; private set; }
        public IList<int> ParameterIDs { get; private set; }
        public int LockID { get { return 0; } }

        /// <summary>
        /// The control's type name, its description (the hint) and a drop zone's media; every
        /// other attribute is empty.
        /// </summary>
        public string GetAttribute(string key)
        {
            if (key == OperatorXMLTags.UIDesc_Editor_Control_Type)
                return _typeName;
            if (key == OperatorXMLTags.UIDesc_Editor_Control_Description)
                return _hint;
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
    /// A preset of an operator: a value for each of its settings (numbered from 0), the same all
    /// through.
    /// </summary>
    public class OperatorPreset : IOperatorPreset
    {
        private readonly double[] _values;

        public OperatorPreset(int id, string name, params double[] values)
        {
            PresetID = id;
            PresetName = name;
            _values = values;
        }

        public int PresetID { get; private set; }
        public string PresetName { get; private set; }
        public string Group { get { return string.Empty; } }

        /// <summary>
        /// The setting's value as text; null for a setting the preset does not give.
        /// </summary>
        public string GetParameterValue(int parameterId)
        {
            return parameterId >= 0 && parameterId < _values.Length ? _values[parameterId].ToString("R", CultureInfo.InvariantCulture) : null;
        }

        public ConditionAction CheckConditions(IOperatorProperty iOP, MTime pos, IConditionEnvironment env) { return ConditionAction.None; }

        public string PresetDescription { get { throw new NotSupportedException(); } }
        public string PresetAspectMask { get { throw new NotSupportedException(); } }
        public string PresetHostMask { get { throw new NotSupportedException(); } }
        public string PresetTimecodeMask { get { throw new NotSupportedException(); } }
        public int PresetEditable { get { throw new NotSupportedException(); } }
        public bool ResetToDefault { get { throw new NotSupportedException(); } }
        public XmlDocument XML { get { throw new NotSupportedException(); } }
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
