// Stand-in for the native media engine, which is outside this code: a montage in a movie (a clip
// of a montage operator of Operators.cs, made when a montage from the library is inserted). It
// offers its operator's settings and editor, and its inputs: each holds a stretch of a library
// record's media (where it begins, whether its sound is muted) and the filters on it. The inputs
// and their filter lists are objects of the movie too, found by their ids (SequenceDocument's
// GetObject); the montage commands (MontageCommands.cs) change what it holds.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Braveren.AppFramework;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;

namespace EngineStandIn
{
    /// <summary>
    /// What a montage holds: its operator's settings, its inputs and, once they are set, the
    /// bounds of its sections (seconds from its mark in).
    /// </summary>
    [Serializable]
    public class MontageState : ClipContent
    {
        public EffectProperty Property;
        public List<MontageInput> Inputs;
        public double[] Sections;

        internal override ContentClip NewClip(StandInClip plain)
        {
            return new MontageClip(plain, this);
        }

        internal override IEnumerable<Guid> Media
        {
            get { return Inputs.Where(i => i.MediaGuid != Guid.Empty).Select(i => i.MediaGuid); }
        }
    }

    /// <summary>
    /// An input of a montage: the media of a library record (none: Guid.Empty), from where it
    /// begins, and the filters on it.
    /// </summary>
    [Serializable]
    public class MontageInput
    {
        public Guid MediaGuid;
        public string Name;
        public ObjectType Type;
        public SourceCategories Categories;
        public MTime MarkIn;
        public MTime Duration;
        public bool Mute;
        public List<EffectProperty> Filters = new List<EffectProperty>();
    }

    public class MontageClip : ContentClip, IAccessProperty, IInputList
    {
        /// <summary>
        /// The ids of a montage's parts (an input, a filter list) have this bit, the montage's
        /// number and the part's.
        /// </summary>
        private const uint PartBit = 0x40000000u;

        internal MontageClip(StandInClip plain, MontageState state)
            : base(plain, state)
        {
        }

        internal MontageState State
        {
            get { return (MontageState)Content; }
            set { Content = value; }
        }

        /// <summary>
        /// The montage's state from before a preview (a simulated montage command), while one is
        /// shown.
        /// </summary>
        internal MontageState SimulationBase;

        private EngineOperator Operator { get { return EngineOperator.Find(State.Property.ID); } }

        /// <summary>
        /// A montage of the record, with empty inputs, as long as its operator's default (or as
        /// asked); null when the record is not a montage the engine knows.
        /// </summary>
        internal static MontageClip New(SequenceDocument document, DbRecord record, MTime markIn, MTime duration)
        {
            DbFxRecord fx = record as DbFxRecord;
            EngineOperator op = fx == null ? null : EngineOperator.Find(new OperatorId(fx.EngineGuid, fx.EffectGuid, fx.UIGuid));
            if (op == null || op.Category != OperatorCategory.Montage)
                return null;
            StandInClip plain = new StandInClip(document, document.NewId(), fx.DisplayName, ObjectType.Montage, fx.Guid, op.SupportedSourceCategories)
            {
                MarkIn = markIn.IsAssigned ? markIn : MTime.Zero,
                Duration = duration.IsAssigned ? duration : op.Length,
            };
            return new MontageClip(plain, new MontageState
            {
                Property = op.NewProperty(),
                Inputs = op.InputNames.Select(n => new MontageInput { MarkIn = MTime.Zero, Duration = MTime.Zero }).ToList(),
            });
        }

        private ID PartId(int input, bool filters)
        {
            ObjectIdentifier clip = (ObjectIdentifier)ObjectId;
            return new ObjectIdentifier(clip.DocumentId, PartBit | (clip.Number << 8) | (uint)(input * 2 + (filters ? 1 : 0)));
        }

        /// <summary>
        /// The part of a montage of the movie that the id names: an input as a clip of its media,
        /// or the filters on one; null for any other id.
        /// </summary>
        internal static IObjectSnapshot Part(SequenceDocument document, ID id)
        {
            ObjectIdentifier part = id as ObjectIdentifier;
            if (part == null || (part.Number & PartBit) == 0)
                return null;
            uint number = (part.Number & ~PartBit) >> 8;
            int index = (int)(part.Number & 0xFF);
            MontageClip montage = document.Sequence.Tracks.SelectMany(t => t.Clips).OfType<MontageClip>()
                .FirstOrDefault(c => ((ObjectIdentifier)c.ObjectId).Number == number);
            if (montage == null || index / 2 >= montage.State.Inputs.Count)
                return null;
            MontageInput input = montage.State.Inputs[index / 2];
            if (index % 2 == 1)
            {
                StandInEffects filters = new StandInEffects(id, new EffectList());
                filters.AddRange(input.Filters.Select(f => (IEffect)new MontageFilter(document, id, f)));
                return filters;
            }
            return input.MediaGuid == Guid.Empty ? null
                : new StandInClip(document, id, input.Name, input.Type, input.MediaGuid, input.Categories) { MarkIn = input.MarkIn, Duration = input.Duration };
        }

        public IOperatorProperty GetProperty(SourceCategories type)
        {
            return (type & Categories) != 0 ? State.Property.Copy() : null;
        }

        public IOperatorInputs GetInputs(SourceCategories type)
        {
            return new OperatorInputs(Operator, State);
        }

        public IOperatorEditorDescription GetEditorDescription(SourceCategories type)
        {
            return Operator;
        }

        public XmlDocument GetFullPropertyXML(SourceCategories type)
        {
            return State.Property.XML;
        }

        public IOperatorInitializationData GetInitializationData(SourceCategories type) { return null; }

        public uint InputCount { get { return (uint)State.Inputs.Count; } }

        private MontageInput Input(uint index)
        {
            return index < State.Inputs.Count ? State.Inputs[(int)index] : null;
        }

        /// <summary>
        /// The input's object; ID.InvalidId for an empty input.
        /// </summary>
        public ID GetInput(uint index)
        {
            return Input(index) == null || Input(index).MediaGuid == Guid.Empty ? ID.InvalidId : PartId((int)index, false);
        }

        /// <summary>
        /// The filter list of the input; ID.InvalidId for an input without filters.
        /// </summary>
        public ID GetFilterList(uint index)
        {
            return Input(index) == null || Input(index).Filters.Count == 0 ? ID.InvalidId : PartId((int)index, true);
        }

        /// <summary>
        /// Where the input begins in its media, and how long it plays: the montage's length.
        /// </summary>
        public bool GetInputRange(uint index, out MTime MarkIn, out MTime Duration)
        {
            MarkIn = Input(index) == null ? MTime.Unassigned : Input(index).MarkIn;
            Duration = Input(index) == null ? MTime.Unassigned : this.Duration;
            return Input(index) != null;
        }

        public bool IsPlaceholderInput(uint index)
        {
            return Input(index) != null && Input(index).MediaGuid == Guid.Empty;
        }

        public int GetIndexFromMainClip(ID ClipId)
        {
            return Enumerable.Range(0, State.Inputs.Count).Where(i => GetInput((uint)i).Equals(ClipId)).DefaultIfEmpty(-1).First();
        }

        public int GetIndexFromFilterList(ID FilterListId)
        {
            return Enumerable.Range(0, State.Inputs.Count).Where(i => GetFilterList((uint)i).Equals(FilterListId)).DefaultIfEmpty(-1).First();
        }

        public IClipboardObject GetClipboard(uint index, bool bFilterListOnly) { throw new NotSupportedException(); }
    }

    /// <summary>
    /// A filter on an input of a montage: its settings.
    /// </summary>
    public class MontageFilter : StandInObject, IEffect
    {
        private readonly EffectProperty _property;

        public MontageFilter(SequenceDocument document, ID id, EffectProperty property)
            : base(document, id, EngineOperator.Find(property.ID).name)
        {
            _property = property;
        }

        public override ObjectType ObjectType { get { return ObjectType.Filter; } }
        public SourceCategories Categories { get { return EngineOperator.Find(_property.ID).SupportedSourceCategories; } }
        public IOperatorProperty GetProperty(SourceCategories type) { return (type & Categories) != 0 ? _property.Copy() : null; }
        public IOperatorInputs GetInputs(SourceCategories type) { return null; }
        public IOperatorEditorDescription GetEditorDescription(SourceCategories type) { return EngineOperator.Find(_property.ID); }
        public XmlDocument GetFullPropertyXML(SourceCategories type) { return _property.XML; }
        public IOperatorInitializationData GetInitializationData(SourceCategories type) { return null; }
    }
}
