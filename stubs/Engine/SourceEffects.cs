// Stand-in for the native media engine, which is outside this code: what a source carries beside
// its media (SourceExtras): its lists of effects (corrections, property overrides, source effects,
// and a timeline clip's effects), its markers, and a timeline clip's pan and zoom (its formatter's
// setting). The lists, markers and setting are kept in the state of the document that holds the
// source (a timeline clip's SequenceClipState, the sequence's SequenceMarks, a library item's
// MediaState), so that the commands' undo puts them back with it. An effect is an operator with
// its setting (EffectProperty, the settings of every operator of Operators.cs, of a montage and of
// a library preset): the parameters and keyframes the code gives it, or those the operator manager
// has for the operator's preset; the engine's renderer is not stood in for, so an effect changes
// no picture or sound.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;
using Braveren.AppFramework;
using Braveren.TaltaNia;

namespace EngineStandIn
{
    /// <summary>
    /// The parts of a source that have ids of their own: the source's number with the part in
    /// the top byte.
    /// </summary>
    internal static class Parts
    {
        internal const uint Formatter = 0x80, Corrections = 0x81, Overrides = 0x82, SourceEffects = 0x83, Effects = 0x84, FadeIn = 0x85, FadeOut = 0x86,
            Panner = 0x87, Volume = 0x88;

        /// <summary>
        /// An effect's number: a number of its document's, marked as an effect's.
        /// </summary>
        internal const uint Effect = 0x40;
        internal static uint EffectNumber(uint number) { return (number & 0xFFFFFF) | (Effect << 24); }

        internal static ObjectIdentifier Of(ID source, uint part)
        {
            ObjectIdentifier id = (ObjectIdentifier)source;
            return new ObjectIdentifier(id.DocumentId, (id.Number & 0xFFFFFF) | (part << 24));
        }

        internal static uint PartOf(ObjectIdentifier id) { return id.Number >> 24; }
        internal static ObjectIdentifier Owner(ObjectIdentifier id) { return new ObjectIdentifier(id.DocumentId, id.Number & 0xFFFFFF); }

        internal static uint ListOf(EffectUsage usage)
        {
            return usage == EffectUsage.Correction ? Corrections : usage == EffectUsage.PropertyOverride ? Overrides
                : usage == EffectUsage.SourceEffect ? SourceEffects : Effects;
        }

        /// <summary>
        /// Whether the two states hold the same.
        /// </summary>
        internal static bool Same(object a, object b)
        {
            return a == null ? b == null : b != null && Bytes(a).SequenceEqual(Bytes(b));
        }

        private static byte[] Bytes(object state)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, state);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// A copy of a state of its own (the commands keep states serialized too).
        /// </summary>
        internal static T Copy<T>(T state) where T : class
        {
            if (state == null)
                return null;
            using (MemoryStream stream = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, state);
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }
    }

    [Serializable]
    public class EffectState
    {
        public uint Number;
        public int PresetId;
        public bool Active = true;
        public SourceCategories Categories;
        public EffectProperty Property;
    }

    [Serializable]
    public class EffectList
    {
        public bool Active = true;
        public List<EffectState> Items = new List<EffectState>();
    }

    [Serializable]
    public class MarkerState
    {
        public MTime Position;
        public MTime Duration;
        public string Property;
    }

    /// <summary>
    /// What a source carries beside its media.
    /// </summary>
    [Serializable]
    public class SourceExtras
    {
        public EffectList Corrections = new EffectList();
        public EffectList Overrides = new EffectList();
        public EffectList SourceEffects = new EffectList();
        public EffectList Effects = new EffectList();
        public List<MarkerState> Markers = new List<MarkerState>();
        public EffectProperty Formatter;

        public EffectList List(uint part)
        {
            return part == Parts.Corrections ? Corrections : part == Parts.Overrides ? Overrides : part == Parts.SourceEffects ? SourceEffects : part == Parts.Effects ? Effects : null;
        }

        internal IEnumerable<EffectState> AllEffects
        {
            get { return new[] { Corrections, Overrides, SourceEffects, Effects }.SelectMany(l => l.Items); }
        }

        /// <summary>
        /// The source's effect lists and effects that differ from before (all: there was none).
        /// </summary>
        internal IEnumerable<ID> ChangedSince(ID source, SourceExtras before)
        {
            uint document = ((ObjectIdentifier)source).DocumentId;
            foreach (uint part in new[] { Parts.Corrections, Parts.Overrides, Parts.SourceEffects, Parts.Effects })
            {
                EffectList list = List(part), old = before == null ? null : before.List(part);
                if (!Parts.Same(list, old))
                    yield return Parts.Of(source, part);
                foreach (EffectState effect in list.Items.Where(e => old == null || !Parts.Same(e, old.Items.FirstOrDefault(o => o.Number == e.Number))))
                    yield return new ObjectIdentifier(document, effect.Number);
            }
        }

        /// <summary>
        /// A copy whose effects have new numbers (for a new source).
        /// </summary>
        internal SourceExtras Renumbered(Func<uint> newNumber)
        {
            SourceExtras copy = Parts.Copy(this);
            foreach (EffectState effect in copy.AllEffects)
                effect.Number = Parts.EffectNumber(newNumber());
            return copy;
        }

        /// <summary>
        /// The marker's property of the tag: the text between the tag's start and end in it.
        /// </summary>
        internal string MarkerProperty(uint index, string tagName)
        {
            string property = Marker(index).Property ?? string.Empty;
            string start = "<" + tagName + ">", end = "</" + tagName + ">";
            int from = property.IndexOf(start, StringComparison.Ordinal);
            int to = from < 0 ? -1 : property.IndexOf(end, from, StringComparison.Ordinal);
            return to < 0 ? null : System.Net.WebUtility.HtmlDecode(property.Substring(from + start.Length, to - from - start.Length));
        }

        internal MarkerState Marker(uint index)
        {
            if (index >= Markers.Count)
                throw new ArgumentOutOfRangeException("index");
            return Markers[(int)index];
        }
    }

    /// <summary>
    /// A parameter of an effect's setting: its value over time, as keyframes (none: its default
    /// all through).
    /// </summary>
    [Serializable]
    public class EffectParameter : IParameter
    {
        public int ID { get; set; }
        public string name { get; set; }
        public ParameterType ValueType { get; set; }
        public InterpolationTypes SupportedInterpolationTypes { get; set; }
        public List<Keyframe> Keys = new List<Keyframe>();
        public ParameterValue Default;
        public double Min, Max, Granularity;
        public bool Numeric;
        public bool KeyframesEnabled { get; set; }
        public bool EaseInOutEnabled { get; set; }
        public bool IsActivated { get; set; }

        public IList<Keyframe> Keyframes { get { return Keys.ToList(); } }
        public bool CanDeactivate { get { return true; } }
        public bool Writable { get { return true; } }

        /// <summary>
        /// A number setting within its range, at its value all through until it is changed (with
        /// keyframes, when they are on from the start).
        /// </summary>
        internal static EffectParameter Setting(int id, string name, double min, double max, double value, bool keyframes = false)
        {
            return new EffectParameter
            {
                ID = id, name = name, ValueType = ParameterType.Double, SupportedInterpolationTypes = InterpolationTypes.linear,
                Default = new TypedParameterValue<double>(ParameterType.Double, value), Min = min, Max = max, Granularity = 0.001,
                Numeric = true, KeyframesEnabled = keyframes, IsActivated = true,
            };
        }

        internal EffectParameter Copy()
        {
            EffectParameter copy = (EffectParameter)MemberwiseClone();
            copy.Keys = new List<Keyframe>(Keys);
            return copy;
        }

        /// <summary>
        /// A copy of another's parameter: its keyframes, or its value at the start.
        /// </summary>
        internal static EffectParameter Of(IParameter parameter, IOperatorProperty property)
        {
            EffectParameter copy = new EffectParameter
            {
                ID = parameter.ID, name = parameter.name, ValueType = parameter.ValueType, SupportedInterpolationTypes = parameter.SupportedInterpolationTypes,
                KeyframesEnabled = parameter.KeyframesEnabled, EaseInOutEnabled = parameter.EaseInOutEnabled, IsActivated = parameter.IsActivated,
                Keys = parameter.Keyframes == null ? new List<Keyframe>() : parameter.Keyframes.ToList(),
            };
            ParameterValue start = parameter.InterpolatedValue(MTime.Zero);
            copy.Default = copy.Keys.Count > 0 ? copy.Keys[0].key.Value : start;
            double ignored;
            copy.Numeric = property != null && property.GetNumericParameterInfo(parameter.ID, out copy.Min, out copy.Max, out ignored, out copy.Granularity);
            if (copy.Keys.Count == 0 && start != null)
                copy.Keys.Add(Key(start, MTime.Zero));
            return copy;
        }

        internal static Keyframe Key(ParameterValue value, MTime time)
        {
            return new Keyframe(new ParameterPoint(value, time), null, InterpolationTypes.none, TimeInterpolation.linear);
        }

        /// <summary>
        /// The value at the time: that of the keyframes around it (numbers in a straight line
        /// between them, other values holding until the next).
        /// </summary>
        public ParameterValue InterpolatedValue(MTime position)
        {
            if (Keys.Count == 0)
                return Default;
            int next = Keys.FindIndex(k => k.key.Time > position);
            if (next == 0)
                return Keys[0].key.Value;
            if (next < 0)
                return Keys[Keys.Count - 1].key.Value;
            Keyframe before = Keys[next - 1], after = Keys[next];
            TypedParameterValue<double> a = before.key.Value as TypedParameterValue<double>, b = after.key.Value as TypedParameterValue<double>;
            if (a == null || b == null)
                return before.key.Value;
            double part = (position - before.key.Time) / (after.key.Time - before.key.Time);
            return new TypedParameterValue<double>(ParameterType.Double, a.Value + (b.Value - a.Value) * part);
        }

        public double[] InterpolatedValues(MTime start, MTime step, int samples)
        {
            return Enumerable.Range(0, samples).Select(i => Number(InterpolatedValue(start + step * i))).ToArray();
        }

        internal static double Number(ParameterValue value)
        {
            if (value is TypedParameterValue<double>) return ((TypedParameterValue<double>)value).Value;
            if (value is TypedParameterValue<int>) return ((TypedParameterValue<int>)value).Value;
            if (value is TypedParameterValue<bool>) return ((TypedParameterValue<bool>)value).Value ? 1 : 0;
            return double.NaN;
        }

        public bool SetConstantValue(ParameterValue pv)
        {
            Keys = new List<Keyframe> { Key(pv, MTime.Zero) };
            return true;
        }

        /// <summary>
        /// Puts the keyframe in at its time, over one that was there.
        /// </summary>
        internal void SetKey(Keyframe key)
        {
            Keys.RemoveAll(k => k.key.Time == key.key.Time);
            Keys.Add(key);
            Keys = Keys.OrderBy(k => (double)k.key.Time).ToList();
        }

        /// <summary>
        /// Does an interpolation action of the editors: adds, takes out or changes a keyframe, or
        /// sets the value all through (or at a keyframe's time, where keyframes are on).
        /// </summary>
        internal bool Apply(OperatorInterpolationAction action)
        {
            switch (action.type)
            {
                case OperatorInterpolationActionType.AddKeyframe:
                case OperatorInterpolationActionType.InsertKeyFrame:
                    SetKey(action.key);
                    return true;
                case OperatorInterpolationActionType.RemoveKeyframe:
                    return Keys.RemoveAll(k => k.key.Time == action.key.key.Time) > 0;
                case OperatorInterpolationActionType.MofifyKeyframe:
                    if (Keys.RemoveAll(k => k.key.Time == action.key.key.Time) == 0)
                        return false;
                    SetKey(action.ModifiedKey);
                    return true;
                case OperatorInterpolationActionType.SetConstantValue:
                    return SetConstantValue(action.key.key.Value);
                case OperatorInterpolationActionType.SetValue:
                    if (Keys.Count > 1)
                        SetKey(action.key);
                    else
                        SetConstantValue(action.key.key.Value);
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Does a parameter action of the editors on the parameter.
        /// </summary>
        internal bool Apply(OperatorParameterAction action)
        {
            switch (action)
            {
                case OperatorParameterAction.ResetToDefault: return Default != null && SetConstantValue(Default);
                case OperatorParameterAction.Smooth: Keys = Keys.Select(k => new Keyframe(k.key, k.AnchorPoints, k.Interpolation, TimeInterpolation.EaseInOutAtKey)).ToList(); return true;
                case OperatorParameterAction.Activate: IsActivated = true; return true;
                case OperatorParameterAction.Deactivate: IsActivated = false; return true;
                case OperatorParameterAction.EnableKeyframes: KeyframesEnabled = true; return true;
                case OperatorParameterAction.DisableKeyframes: KeyframesEnabled = false; return Keys.Count == 0 || SetConstantValue(Keys[0].key.Value);
                case OperatorParameterAction.EnableEaseInOut: EaseInOutEnabled = true; return true;
                case OperatorParameterAction.DisableEaseInOut: EaseInOutEnabled = false; return true;
                default: return false;
            }
        }
    }

    /// <summary>
    /// The setting of an operator: its parameters, its length and whether it is on.
    /// </summary>
    [Serializable]
    public class EffectProperty : IOperatorProperty
    {
        public List<EffectParameter> Items = new List<EffectParameter>();
        public bool Active = true;

        public EffectProperty(OperatorId id)
        {
            ID = id;
            Duration = MTime.Unassigned;
        }

        public OperatorId ID { get; private set; }
        public MTime Duration { get; set; }
        public IList<IParameter> Parameters { get { return Items.Cast<IParameter>().ToList(); } }
        public bool IsActive { get { return Active; } }
        public bool Writable { get { return true; } }

        /// <summary>
        /// The stand-in makes no picture, so no setting gives it transparency.
        /// </summary>
        public bool GeneratesAlpha { get { return false; } }

        /// <summary>
        /// No parameter changes over time.
        /// </summary>
        public bool IsStatic { get { return Items.All(p => p.Keys.Count <= 1); } }

        /// <summary>
        /// A copy of the setting the code gives (null: none).
        /// </summary>
        public static EffectProperty Of(IOperatorProperty property)
        {
            if (property == null)
                return null;
            EffectProperty own = property as EffectProperty;
            if (own != null)
                return Parts.Copy(own);
            return new EffectProperty(property.ID)
            {
                Duration = property.Duration,
                Active = property.IsActive,
                Items = property.Parameters.Select(p => EffectParameter.Of(p, property)).ToList(),
            };
        }

        /// <summary>
        /// The setting the operator manager has for the operator's preset, or one of no parameters
        /// when it has none.
        /// </summary>
        public static EffectProperty Of(OperatorId id, int presetId)
        {
            IOperatorManager operators = PublicInterface.Get<IOperatorManager>();
            return Of(operators == null ? null : operators.GetOperatorProperties(id, presetId)) ?? new EffectProperty(id);
        }

        public IParameter GetParameter(int ParamID) { return Find(ParamID); }
        internal EffectParameter Find(int id) { return Items.FirstOrDefault(p => p.ID == id); }

        public bool GetNumericParameterInfo(int ParamID, out double dmin, out double dmax, out double ddefault, out double dgranularity)
        {
            EffectParameter parameter = Find(ParamID);
            bool numeric = parameter != null && parameter.Numeric;
            dmin = numeric ? parameter.Min : 0;
            dmax = numeric ? parameter.Max : 0;
            ddefault = numeric ? EffectParameter.Number(parameter.Default) : 0;
            dgranularity = numeric ? parameter.Granularity : 0;
            return numeric;
        }

        /// <summary>
        /// The times from the keyframe on at which the parameter has the value.
        /// </summary>
        public double[] GetNumericValuePositions(int ParamID, Keyframe Start, double value)
        {
            EffectParameter parameter = Find(ParamID);
            return parameter == null ? new double[0]
                : parameter.Keys.Where(k => k.key.Time >= Start.key.Time && EffectParameter.Number(k.key.Value) == value).Select(k => (double)k.key.Time).ToArray();
        }

        public bool InterpolatePositions(int ParamIDX, int ParamIDY, MTime start, MTime step, int samples, double[] PosX, double[] PosY)
        {
            EffectParameter x = Find(ParamIDX), y = Find(ParamIDY);
            if (x == null || y == null || PosX == null || PosY == null || PosX.Length < samples || PosY.Length < samples)
                return false;
            x.InterpolatedValues(start, step, samples).CopyTo(PosX, 0);
            y.InterpolatedValues(start, step, samples).CopyTo(PosY, 0);
            return true;
        }

        public bool Equals(IOperatorProperty other) { return Equals(other, new int[0]); }

        /// <summary>
        /// The same operator with the same parameter values at the start and at either's
        /// keyframes (but those ignored).
        /// </summary>
        public bool Equals(IOperatorProperty other, int[] IgnoreIDs)
        {
            return other != null && other.ID == ID && Items.Where(p => IgnoreIDs == null || !IgnoreIDs.Contains(p.ID)).All(p =>
            {
                IParameter theirs = other.GetParameter(p.ID);
                return theirs != null && p.Keys.Concat(theirs.Keyframes ?? new List<Keyframe>()).Select(k => k.key.Time).Concat(new[] { MTime.Zero }).All(t =>
                {
                    ParameterValue mine = p.InterpolatedValue(t), their = theirs.InterpolatedValue(t);
                    return mine == null ? their == null : their != null && mine.EqualValues(their);
                });
            });
        }

        /// <summary>
        /// Gives the parameters the preset's values (all through); false when it names one the
        /// setting lacks.
        /// </summary>
        public bool ApplyPreset(IOperatorPreset iEP)
        {
            bool applied = iEP != null;
            foreach (EffectParameter parameter in iEP == null ? new List<EffectParameter>() : Items)
            {
                string text = iEP.GetParameterValue(parameter.ID);
                if (text == null)
                    continue;
                ParameterValue value = Parse(parameter.ValueType, text);
                applied &= value != null && parameter.SetConstantValue(value);
            }
            return applied;
        }

        private static ParameterValue Parse(ParameterType type, string text)
        {
            double number;
            bool isNumber = double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
            switch (type)
            {
                case ParameterType.Double: return isNumber ? new TypedParameterValue<double>(type, number) : null;
                case ParameterType.Boolean: return new TypedParameterValue<bool>(type, text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase));
                case ParameterType.String: return new TypedParameterValue<string>(type, text);
                default: return isNumber ? new TypedParameterValue<int>(type, (int)number) : null;
            }
        }

        public EffectProperty Copy()
        {
            return Parts.Copy(this);
        }

        /// <summary>
        /// The setting as a document: the operator, and each parameter with its value at the start.
        /// </summary>
        public XmlDocument XML
        {
            get
            {
                XmlDocument xml = new XmlDocument();
                XmlElement root = xml.CreateElement("Operator");
                xml.AppendChild(root);
                root.AppendChild(xml.ImportNode(ID.XML.DocumentElement, true));
                foreach (EffectParameter parameter in Items)
                {
                    XmlElement element = xml.CreateElement("Parameter");
                    element.SetAttribute("id", parameter.ID.ToString(CultureInfo.InvariantCulture));
                    ParameterValue value = parameter.InterpolatedValue(MTime.Zero);
                    double number = EffectParameter.Number(value);
                    element.SetAttribute("value", !double.IsNaN(number) ? number.ToString("R", CultureInfo.InvariantCulture) : value is TypedParameterValue<string> ? ((TypedParameterValue<string>)value).Value : string.Empty);
                    root.AppendChild(element);
                }
                return xml;
            }
        }

        /// <summary>
        /// The setting that a property document gives (the operator's defaults for the parameters
        /// it leaves out); null when it names no operator that the engine knows.
        /// </summary>
        public static EffectProperty FromXml(XmlDocument xml)
        {
            EngineOperator op = EngineOperator.Find(xml);
            if (op == null)
                return null;
            EffectProperty property = op.NewProperty();
            foreach (XmlElement element in xml.GetElementsByTagName("Parameter"))
            {
                EffectParameter parameter = property.Find(int.Parse(element.GetAttribute("id"), CultureInfo.InvariantCulture));
                ParameterValue value = parameter == null ? null : Parse(parameter.ValueType, element.GetAttribute("value"));
                if (value != null)
                    parameter.SetConstantValue(value);
            }
            return property;
        }
    }

    /// <summary>
    /// An effect of a source's list, as the code reads it.
    /// </summary>
    public class StandInEffect : IEffect
    {
        private readonly EffectState _state;

        public StandInEffect(uint documentId, EffectState state)
        {
            _state = state;
            ObjectId = new ObjectIdentifier(documentId, state.Number);
        }

        public ID ObjectId { get; private set; }
        public SourceCategories Categories { get { return _state.Categories; } }
        /// <summary>
        /// The operator's name (its id, for an operator the engine does not know).
        /// </summary>
        public string Name
        {
            get
            {
                EngineOperator op = EngineOperator.Find(_state.Property.ID);
                return op != null ? op.name : _state.Property.ID.Operator.ToString();
            }
        }
        public ObjectType ObjectType { get { return ObjectType.Filter; } }
        public uint DocumentInstanceId { get { return ((ObjectIdentifier)ObjectId).DocumentId; } }
        public bool Valid { get { return true; } }

        /// <summary>
        /// The effect's setting, for the kinds of media it works on.
        /// </summary>
        public IOperatorProperty GetProperty(SourceCategories type) { return (Categories & type) != 0 ? _state.Property : null; }

        /// <summary>
        /// The operator's editor, as the operator manager describes it.
        /// </summary>
        public IOperatorEditorDescription GetEditorDescription(SourceCategories type)
        {
            IOperatorManager operators = PublicInterface.Get<IOperatorManager>();
            return (Categories & type) == 0 || operators == null ? null : operators.GetEditorDescription(_state.Property.ID);
        }

        public XmlDocument GetFullPropertyXML(SourceCategories type) { return (Categories & type) != 0 ? _state.Property.XML : null; }

        /// <summary>
        /// The stand-in's effects take no media of their own and need no start-up data.
        /// </summary>
        public IOperatorInputs GetInputs(SourceCategories type) { return null; }
        public IOperatorInitializationData GetInitializationData(SourceCategories type) { return null; }

        public string GetMetadata(string tagName) { return null; }
        public uint GetNumberOfMarkers() { return 0; }
        public MTime GetMarkerPosition(uint index) { throw new ArgumentOutOfRangeException("index"); }
        public MTime GetMarkerDuration(uint index) { throw new ArgumentOutOfRangeException("index"); }
        public string GetMarkerProperty(uint index, string tagName) { throw new ArgumentOutOfRangeException("index"); }
        public T As<T>() { return this is T ? (T)(object)this : default(T); }
        public bool Is<T>() { return this is T; }
        public bool IsVersioned { get { throw new NotSupportedException(); } }
        public ChangeCount ObjectVersion { get { throw new NotSupportedException(); } }
        public int OwningThreadId { get { throw new NotSupportedException(); } }
    }

    /// <summary>
    /// A list of a source's effects (a copy: the list is the reader's), with its own id.
    /// </summary>
    public class StandInEffects : List<IEffect>, IEffectCollection
    {
        private readonly EffectList _list;

        public StandInEffects(ID id, EffectList list)
            : base(list.Items.Select(e => (IEffect)new StandInEffect(((ObjectIdentifier)id).DocumentId, e)))
        {
            ObjectId = id;
            _list = list;
        }

        public ID ObjectId { get; private set; }
        public bool IsActive() { return _list.Active; }
        public bool IsActive(int index) { return _list.Items[index].Active; }

        /// <summary>
        /// A copy of the list's effects.
        /// </summary>
        public IClipboardObject Clipboard { get { return EffectsClipboard.Copy(_list); } }

        public string Name { get { return "Effects"; } }
        public ObjectType ObjectType { get { return ObjectType.NGObject; } }
        public uint DocumentInstanceId { get { return ((ObjectIdentifier)ObjectId).DocumentId; } }
        public bool Valid { get { return true; } }
        public bool IsVersioned { get { throw new NotSupportedException(); } }
        public ChangeCount ObjectVersion { get { throw new NotSupportedException(); } }
        public int OwningThreadId { get { throw new NotSupportedException(); } }
        public string GetMetadata(string tagName) { return null; }
        public uint GetNumberOfMarkers() { return 0; }
        public MTime GetMarkerPosition(uint index) { throw new ArgumentOutOfRangeException("index"); }
        public MTime GetMarkerDuration(uint index) { throw new ArgumentOutOfRangeException("index"); }
        public string GetMarkerProperty(uint index, string tagName) { throw new ArgumentOutOfRangeException("index"); }
        public T As<T>() { return this is T ? (T)(object)this : default(T); }
        public bool Is<T>() { return this is T; }
    }

    /// <summary>
    /// A copy of a list of effects (null: the list has none).
    /// </summary>
    [Serializable]
    public class EffectsClipboard : IClipboardObject
    {
        public List<EffectState> Effects;

        internal static EffectsClipboard Copy(EffectList list)
        {
            return list.Items.Count == 0 ? null : new EffectsClipboard { Effects = Parts.Copy(list.Items) };
        }
    }
}
