// Stand-in for the native media engine, which is outside this code: the clip and source commands
// that the movie editor's timeline, clip menu and speed dialog and the media editor run on the
// movie document of SequenceDocument.cs: a source's volume, stream and clip in/out (part 004's
// ISourceSetVolumeCommand, ISourceSetRoutingCommand, ISourceSetClipInOutCommand; also on a
// library item's source of
// MediaDocument.cs), a clip's speed (IClipSpeed...Command) and its formatter's scaling and alpha
// modes (ISetFormatterModesCommand). What a clip or the sequence has beside its place on the track
// (volume, stream, speed, formatter modes) is kept here, per document and object (SourceSettings); a
// command puts the tracks and these settings back as they were on undo. The commands of a
// source's effects, corrections, markers and pan and zoom (SourceEffects.cs, CustomFormatter.cs)
// are here too: of a source by its id (a clip, the sequence, a library item's source), of a
// timeline clip or a track by index, or of an effect list or effect by its id.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Braveren.TaltaNia;
using Braveren.TaltaNia.Commands;
using Braveren.TaltaNia.Commands.Sequence;

namespace EngineStandIn
{
    /// <summary>
    /// What a source of the movie document (a clip, or the sequence itself) has beside its place
    /// on the track: its volume, speed effect and formatter modes.
    /// </summary>
    [Serializable]
    public class SourceSettings
    {
        private static readonly ConditionalWeakTable<SequenceDocument, Dictionary<ObjectIdentifier, SourceSettings>> Documents =
            new ConditionalWeakTable<SequenceDocument, Dictionary<ObjectIdentifier, SourceSettings>>();

        public double Volume = 1.0;
        public Routings VideoRouting;   // the stream played (None: the first)
        public Routings AudioRouting;
        public SpeedMode Mode = SpeedMode.None;
        public double Speed = 1.0;
        public SpeedOptions Options = SpeedOptions.None;
        public FormatterScalerModes ScalerMode = FormatterScalerModes.Empty;
        public FormatterAlphaModes AlphaMode = FormatterAlphaModes.Keep;

        /// <summary>
        /// The settings of the object (those of an untouched source when none are kept).
        /// </summary>
        internal static SourceSettings Of(StandInObject source)
        {
            SourceSettings settings;
            return All(source.Document).TryGetValue((ObjectIdentifier)source.ObjectId, out settings) ? settings : new SourceSettings();
        }

        /// <summary>
        /// The settings of the object, kept from now on, to be changed.
        /// </summary>
        internal static SourceSettings For(StandInObject source)
        {
            Dictionary<ObjectIdentifier, SourceSettings> all = All(source.Document);
            ObjectIdentifier id = (ObjectIdentifier)source.ObjectId;
            if (!all.ContainsKey(id))
                all[id] = new SourceSettings();
            return all[id];
        }

        private static Dictionary<ObjectIdentifier, SourceSettings> All(SequenceDocument document)
        {
            return Documents.GetOrCreateValue(document);
        }

        internal static Dictionary<ObjectIdentifier, SourceSettings> GetState(SequenceDocument document)
        {
            return All(document).ToDictionary(s => s.Key, s => (SourceSettings)s.Value.MemberwiseClone());
        }

        internal static void SetState(SequenceDocument document, Dictionary<ObjectIdentifier, SourceSettings> state)
        {
            Dictionary<ObjectIdentifier, SourceSettings> all = All(document);
            all.Clear();
            foreach (KeyValuePair<ObjectIdentifier, SourceSettings> s in state)
                all[s.Key] = (SourceSettings)s.Value.MemberwiseClone();
        }
    }

    /// <summary>
    /// What the source and clip edits share: on a movie, undo puts the tracks and the sources'
    /// settings back (SequenceEditCommandBase). The source of a library item's document (MediaDocument.cs) is edited alone: undo puts its
    /// state back.
    /// </summary>
    [Serializable]
    public abstract class SourceEditCommandBase : SequenceEditCommandBase
    {
        private MediaState _mediaBefore;
        private MediaState _mediaAfter;

        protected MediaDocument Media
        {
            get { return SourceId == null ? null : Braveren.AppFramework.PublicInterface.Get<IDocumentManager>().GetDocument(SourceId.DocumentId) as MediaDocument; }
        }

        public override Braveren.AppFramework.CommandContext OperationContext
        {
            get { return Media != null ? Media.Context : base.OperationContext; }
        }

        public override bool CanDo()
        {
            return Media != null ? Media.GetObject(SourceId) != null && CanEdit(Media.State) : base.CanDo();
        }

        protected virtual bool CanEdit(MediaState source) { return false; }
        protected virtual void Edit(MediaState source) { throw new NotSupportedException(); }

        /// <summary>
        /// A library item's source from before its preview (Simulate): previews replace each
        /// other, and the edit that ends them starts from there.
        /// </summary>
        private static readonly ConditionalWeakTable<MediaDocument, MediaState> Previews = new ConditionalWeakTable<MediaDocument, MediaState>();

        public override void Do()
        {
            MediaDocument media = Media;
            if (media != null)
            {
                MediaState preview;
                _mediaBefore = Previews.TryGetValue(media, out preview) ? preview : media.State;
                Previews.Remove(media);
                if (Simulate)
                    Previews.Add(media, _mediaBefore);
                _mediaAfter = _mediaBefore.Copy();
                Edit(_mediaAfter);
                media.SetState(_mediaAfter);
                Success = true;
                return;
            }
            base.Do();
        }

        /// <summary>
        /// Takes back the preview: of a library item's source, or of the movie.
        /// </summary>
        public override Braveren.AppFramework.ICommand CancelSimulationCommand
        {
            get { return Media != null ? new CancelPreviewCommand(SourceId) : base.CancelSimulationCommand; }
        }

        [Serializable]
        private class CancelPreviewCommand : SourceEditCommandBase, Braveren.AppFramework.ICommand
        {
            public CancelPreviewCommand(ID source)
            {
                SetSource(source);
                Simulate = true;
            }

            public override Type CommandType { get { return typeof(Braveren.AppFramework.ICommand); } }
            public override bool CanDo() { return true; }
            protected override bool CanEdit(StandInSequence sequence) { return true; }
            protected override IEnumerable<ID> Edit(StandInSequence sequence) { throw new NotSupportedException(); }

            public override void Do()
            {
                MediaState preview;
                Success = true;
                if (Media != null && Previews.TryGetValue(Media, out preview))
                {
                    Previews.Remove(Media);
                    Media.SetState(preview);
                }
            }
        }

        public override void Undo()
        {
            if (Media != null)
            {
                Media.SetState(_mediaBefore);
                return;
            }
            base.Undo();
        }

        public override void Redo()
        {
            if (Media != null)
            {
                Media.SetState(_mediaAfter);
                return;
            }
            base.Redo();
        }

        /// <summary>
        /// The source a command names by its id: its movie becomes the sequence the command edits.
        /// </summary>
        protected void SetSource(ID id)
        {
            ObjectIdentifier source = id as ObjectIdentifier;
            SequenceDocument document = source == null ? null
                : Braveren.AppFramework.PublicInterface.Get<IDocumentManager>().GetDocument(source.DocumentId) as SequenceDocument;
            SetSequence(document == null ? null : document.RootObjectId);
            SourceId = source;
        }

        protected ObjectIdentifier SourceId { get; private set; }

        protected StandInObject Source(StandInSequence sequence)
        {
            return SourceId == null ? null : sequence.Document.GetObject(SourceId) as StandInObject;
        }

        public static void Register()
        {
            Register(typeof(SourceSetVolumeCommand), typeof(SourceSetClipInOutCommand), typeof(ClipSpeedDeleteCommand),
                typeof(ClipSpeedSetSpeedCommand), typeof(ClipSpeedSetModeCommand), typeof(ClipSpeedSetOptionsCommand),
                typeof(ClipSpeedApplyEffectCommand), typeof(SetFormatterModesCommand), typeof(RemoveTrackEffectCommand),
                typeof(ResetSourceCorrectionsCommand), typeof(AddClipEffectCommand), typeof(AddTrackEffectCommand),
                typeof(AddTrackEffectListCommand), typeof(RemoveClipEffectCommand), typeof(MoveClipEffectCommand),
                typeof(MoveTrackEffectCommand), typeof(ModifyEffectCommand), typeof(ResetAllClipEffectCommand),
                typeof(PasteTrackEffectsCommand), typeof(EffectPropertySetCommand), typeof(EffectInterpolationCommand), typeof(AddDefaultCorrectionsCommand),
                typeof(AdjustmentsEffectPropertyPresetCommand), typeof(StorylineAddFilterCommand),
                typeof(ObjectAddMarkerCommand), typeof(ObjectModifyMarkerCommand), typeof(ObjectRemoveMarkerCommand),
                typeof(FormatterInterpolationCommand), typeof(FormatterPropertyPresetCommand), typeof(FormatterPropertyParameterCommand),
                typeof(FormatterPropertyInterpolationModeCommand), typeof(FormatterPropertySetCommand));
            Register(typeof(SourceSetRoutingCommand));
        }
    }

    /// <summary>
    /// Sets the volume of a source: the movie's master volume, or a clip's.
    /// </summary>
    [Serializable]
    public class SourceSetVolumeCommand : SourceEditCommandBase, ISourceSetVolumeCommand
    {
        private double _volume = double.NaN;

        public override Type CommandType { get { return typeof(ISourceSetVolumeCommand); } }

        ID ISourceSetVolumeCommand.SourceId { set { SetSource(value); } }
        public double Volume { set { _volume = value; } }

        protected override bool CanEdit(StandInSequence sequence)
        {
            return Source(sequence) != null && _volume >= 0;
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            SourceSettings.For(Source(sequence)).Volume = _volume;
            return new ID[] { SourceId };
        }

        protected override bool CanEdit(MediaState source) { return _volume >= 0; }
        protected override void Edit(MediaState source) { source.Volume = _volume; }
    }

    /// <summary>
    /// Chooses the stream of its media that a source plays, of its video, its sound or both: one
    /// that the source allows (GetAllowedRoutings). A routing not given stays as it was.
    /// </summary>
    [Serializable]
    public class SourceSetRoutingCommand : SourceEditCommandBase, ISourceSetRoutingCommand
    {
        private Routings? _video;
        private Routings? _audio;

        public override Type CommandType { get { return typeof(ISourceSetRoutingCommand); } }

        ID ISourceSetRoutingCommand.SourceId { set { SetSource(value); } }
        public int RoutingVideo { set { _video = (Routings)value; } }
        public int RoutingAudio { set { _audio = (Routings)value; } }

        private static bool Allows(SourceCategories has, SourceCategories category, Routings? routing)
        {
            Routings allowed = MediaInfo.Routing(has, category);
            return routing == null || (routing.Value != Routings.None && (allowed & routing.Value) == routing.Value);
        }

        private bool Allowed(SourceCategories has)
        {
            return (_video.HasValue || _audio.HasValue) && Allows(has, SourceCategories.Video, _video) && Allows(has, SourceCategories.Audio, _audio);
        }

        /// <summary>
        /// What a source of the categories plays of the category: the stream chosen (while the
        /// source has it), else the first.
        /// </summary>
        internal static Routings Routing(SourceCategories has, SourceCategories category, Routings video, Routings audio)
        {
            Routings chosen = category == SourceCategories.Video ? video : category == SourceCategories.Audio ? audio : Routings.None;
            return chosen != Routings.None && Allows(has, category, chosen) ? chosen : MediaInfo.Routing(has, category);
        }

        protected override bool CanEdit(StandInSequence sequence)
        {
            StandInClip clip = Source(sequence) as StandInClip;
            return clip != null && Allowed(clip.Categories);
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            SourceSettings settings = SourceSettings.For(Source(sequence));
            settings.VideoRouting = _video ?? settings.VideoRouting;
            settings.AudioRouting = _audio ?? settings.AudioRouting;
            return new ID[] { SourceId };
        }

        protected override bool CanEdit(MediaState source) { return Allowed(Media.Categories); }

        protected override void Edit(MediaState source)
        {
            source.VideoRouting = _video ?? source.VideoRouting;
            source.AudioRouting = _audio ?? source.AudioRouting;
        }
    }

    /// <summary>
    /// Sets the part of its media that a clip plays: its mark-in and length.
    /// </summary>
    [Serializable]
    public class SourceSetClipInOutCommand : SourceEditCommandBase, ISourceSetClipInOutCommand
    {
        private MTime _clipIn = MTime.Unassigned;
        private MTime _clipOut = MTime.Unassigned;

        public override Type CommandType { get { return typeof(ISourceSetClipInOutCommand); } }

        ID ISourceSetClipInOutCommand.SourceId { set { SetSource(value); } }
        public MTime ClipIn { set { _clipIn = value; } }
        public MTime ClipOut { set { _clipOut = value; } }

        private bool Valid { get { return _clipIn.IsAssigned && _clipOut.IsAssigned && _clipIn >= 0 && _clipOut > _clipIn; } }

        protected override bool CanEdit(StandInSequence sequence)
        {
            return Source(sequence) is StandInClip && Valid;
        }

        protected override bool CanEdit(MediaState source) { return Valid; }

        protected override void Edit(MediaState source)
        {
            source.ClipIn = _clipIn;
            source.ClipOut = _clipOut;
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            StandInClip clip = (StandInClip)Source(sequence);
            clip.MarkIn = _clipIn;
            clip.Duration = _clipOut - _clipIn;
            return new ID[] { clip.ObjectId };
        }
    }

    /// <summary>
    /// What the speed edits of a clip share: a speed effect with a mode, a speed (negative plays
    /// backwards) and options. A new speed changes the clip's length on the track, the anchor (a
    /// time on the track) staying where it is; with a ripple edit the later clips of the track
    /// move with the clip's end.
    /// </summary>
    [Serializable]
    public abstract class ClipSpeedCommandBase : SourceEditCommandBase, IClipSpeedCommand
    {
        private uint _trackIndex;
        private uint _clipIndex;
        protected double? NewSpeed;
        protected MTime Anchor = MTime.Unassigned;
        protected SpeedMode? NewMode;
        protected bool? NewReverse;
        protected SpeedOptions? NewOptions;

        public uint TrackIndex { set { _trackIndex = value; } }
        public uint ClipIndex { set { _clipIndex = value; } }

        protected override bool CanEdit(StandInSequence sequence)
        {
            StandInClip clip = Clip(sequence, _trackIndex, _clipIndex);
            return clip != null && NewSpeed != 0 && CanEdit(SourceSettings.Of(clip));
        }

        protected virtual bool CanEdit(SourceSettings settings)
        {
            return true;
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            StandInTrack track = sequence.Tracks[(int)_trackIndex];
            StandInClip clip = track.Clips[(int)_clipIndex];
            SourceSettings settings = SourceSettings.For(clip);
            double speed = NewSpeed ?? settings.Speed;
            if (NewReverse.HasValue)
                speed = NewReverse.Value ? -Math.Abs(speed) : Math.Abs(speed);
            if (NewOptions.HasValue)
                settings.Options = NewOptions.Value;
            settings.Mode = NewMode ?? (settings.Mode == SpeedMode.None ? SpeedMode.Constant : settings.Mode);
            double ratio = Math.Abs(settings.Speed) / Math.Abs(speed);
            settings.Speed = speed;
            if (ratio == 1.0)
                return new ID[] { clip.ObjectId };

            MTime oldEnd = clip.RecIn + clip.Duration;
            if (Anchor.IsAssigned)
                clip.RecIn = Math.Max(0.0, (double)(Anchor - (Anchor - clip.RecIn) * ratio));
            clip.Duration = clip.Duration * ratio;
            double shift = (double)(clip.RecIn + clip.Duration - oldEnd);
            if (EditMode == SequenceEditMode.Ripple || EditMode == SequenceEditMode.Smart || EditMode == SequenceEditMode.None)
            {
                foreach (StandInClip later in track.Clips.Where(c => c != clip && c.RecIn >= oldEnd))
                    later.RecIn = later.RecIn + shift;
            }
            return new ID[] { clip.ObjectId, track.ObjectId };
        }
    }

    /// <summary>
    /// Takes the speed effect off a clip: it plays at normal speed again, from where it starts.
    /// </summary>
    [Serializable]
    public class ClipSpeedDeleteCommand : ClipSpeedCommandBase, IClipSpeedDeleteCommand
    {
        public override Type CommandType { get { return typeof(IClipSpeedDeleteCommand); } }

        protected override bool CanEdit(SourceSettings settings)
        {
            return settings.Mode != SpeedMode.None;
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            NewSpeed = 1.0;
            NewMode = SpeedMode.None;
            NewOptions = SpeedOptions.None;
            return base.Edit(sequence);
        }
    }

    [Serializable]
    public class ClipSpeedSetSpeedCommand : ClipSpeedCommandBase, IClipSpeedSetSpeedCommand
    {
        public override Type CommandType { get { return typeof(IClipSpeedSetSpeedCommand); } }

        public double Speed { set { NewSpeed = value; } }
        public MTime AnchorPosition { set { Anchor = value; } }
    }

    [Serializable]
    public class ClipSpeedSetModeCommand : ClipSpeedCommandBase, IClipSpeedSetModeCommand
    {
        public override Type CommandType { get { return typeof(IClipSpeedSetModeCommand); } }

        public SpeedMode Mode { set { NewMode = value; } }
    }

    /// <summary>
    /// Sets the speed options; reverse is the sign of the speed.
    /// </summary>
    [Serializable]
    public class ClipSpeedSetOptionsCommand : ClipSpeedCommandBase, IClipSpeedSetOptionsCommand
    {
        public override Type CommandType { get { return typeof(IClipSpeedSetOptionsCommand); } }

        public bool Reverse { set { NewReverse = value; } }
        public bool Smooth { set { SetOption(SpeedOptions.Smooth, value); } }
        public bool HoldPitch { set { SetOption(SpeedOptions.HoldPitch, value); } }

        protected void SetOption(SpeedOptions option, bool on)
        {
            NewOptions = on ? (NewOptions ?? SpeedOptions.None) | option : (NewOptions ?? SpeedOptions.None) & ~option;
        }
    }

    [Serializable]
    public class ClipSpeedApplyEffectCommand : ClipSpeedSetOptionsCommand, IClipSpeedApplyEffectCommand
    {
        public override Type CommandType { get { return typeof(IClipSpeedApplyEffectCommand); } }

        public double Speed { set { NewSpeed = value; } }
        public MTime AnchorPosition { set { Anchor = value; } }
        public SpeedMode Mode { set { NewMode = value; } }
    }

    /// <summary>
    /// Sets how the formatter fits clips to the movie's frame (scaler mode) and treats their alpha:
    /// of one clip (track and clip index) or of several (the two index lists, pair by pair).
    /// </summary>
    [Serializable]
    public class SetFormatterModesCommand : SourceEditCommandBase, ISetFormatterModesCommand
    {
        private readonly List<uint> _trackIndices = new List<uint>();
        private readonly List<uint> _clipIndices = new List<uint>();
        private FormatterScalerModes _scalerMode;
        private FormatterAlphaModes _alphaMode;

        public override Type CommandType { get { return typeof(ISetFormatterModesCommand); } }

        public uint TrackIndex { set { _trackIndices.Add(value); } }
        public uint ClipIndex { set { _clipIndices.Add(value); } }
        public IList<uint> TrackIndices { set { _trackIndices.AddRange(value); } }
        public IList<uint> ClipIndices { set { _clipIndices.AddRange(value); } }
        public FormatterScalerModes ScalerMode { set { _scalerMode = value; } }
        public FormatterAlphaModes AlphaMode { set { _alphaMode = value; } }

        private IEnumerable<StandInClip> Clips(StandInSequence sequence)
        {
            return _trackIndices.Zip(_clipIndices, (t, c) => Clip(sequence, t, c));
        }

        protected override bool CanEdit(StandInSequence sequence)
        {
            return _trackIndices.Count > 0 && _trackIndices.Count == _clipIndices.Count && Clips(sequence).All(c => c != null);
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            List<ID> changed = new List<ID>();
            foreach (StandInClip clip in Clips(sequence))
            {
                SourceSettings settings = SourceSettings.For(clip);
                settings.ScalerMode = _scalerMode;
                settings.AlphaMode = _alphaMode;
                changed.Add(clip.ObjectId);
            }
            return changed;
        }
    }


    /// <summary>
    /// What the edits of what a source carries share (its effect lists, markers and pan and zoom,
    /// SourceEffects.cs): the source, named by its id, or a timeline clip by its track and index
    /// (a track by its index alone, for its own effects); or named by the id of one of its effect
    /// lists or effects. Undo puts the movie's (or the library item's) state back.
    /// </summary>
    [Serializable]
    public abstract class ExtrasCommandBase : SourceEditCommandBase
    {
        private uint? _track;
        private uint? _clip;
        protected uint Part = Parts.Effects;
        protected uint? EffectNumber;
        protected MTime Length = MTime.Unassigned;

        /// <summary>
        /// The media and kinds of media of the source being edited, as the edit runs.
        /// </summary>
        [NonSerialized]
        protected Guid TargetMedia;
        [NonSerialized]
        protected SourceCategories TargetCategories;

        public uint TrackIndex { set { _track = value; } }
        public uint ClipIndex { set { _clip = value; } }
        public MTime EffectDuration { set { Length = value; } }

        /// <summary>
        /// Names the source by an id: its own, one of its effect lists' (or fades'), or one of its
        /// effects'.
        /// </summary>
        protected void SetPart(ID id)
        {
            ObjectIdentifier part = id as ObjectIdentifier;
            uint kind = part == null ? 0 : Parts.PartOf(part);
            if (kind == 0 || kind != Parts.Effect)
            {
                SetSource(kind == 0 ? part : Parts.Owner(part));
                Part = kind == 0 ? Part : kind;
                return;
            }
            EffectNumber = part.Number;
            IDocument document = Braveren.AppFramework.PublicInterface.Get<IDocumentManager>().GetDocument(part.DocumentId);
            MediaDocument media = document as MediaDocument;
            SequenceDocument movie = document as SequenceDocument;
            List<KeyValuePair<ID, SourceExtras>> sources = media != null ? new List<KeyValuePair<ID, SourceExtras>> { new KeyValuePair<ID, SourceExtras>(media.RootObjectId, media.State.Extras) }
                : movie == null ? new List<KeyValuePair<ID, SourceExtras>>()
                : movie.Sequence.Tracks.SelectMany(t => t.Clips).Select(c => new KeyValuePair<ID, SourceExtras>(c.ObjectId, c.ClipExtras)).ToList();
            foreach (KeyValuePair<ID, SourceExtras> source in sources)
            {
                foreach (uint list in new[] { Parts.Corrections, Parts.Overrides, Parts.SourceEffects, Parts.Effects })
                {
                    if (source.Value.List(list).Items.Any(e => e.Number == part.Number))
                    {
                        SetSource(source.Key);
                        Part = list;
                        return;
                    }
                }
            }
            StandInTrack track = movie == null ? null : movie.Sequence.Tracks.FirstOrDefault(t => t.TrackEffects.Items.Any(e => e.Number == part.Number));
            SetSource(track == null ? null : track.ObjectId);
        }

        /// <summary>
        /// The clip of the track and index; the track, without a clip index; else the source of
        /// the id.
        /// </summary>
        protected StandInObject Target(StandInSequence sequence)
        {
            if (_track == null)
                return Source(sequence);
            return _clip != null ? Clip(sequence, _track.Value, _clip.Value) : _track < sequence.Tracks.Count ? sequence.Tracks[(int)_track.Value] : null;
        }

        /// <summary>
        /// The list of the source's effects edited: a track's own, or the source's of the part.
        /// </summary>
        private EffectList List(StandInObject target)
        {
            StandInTrack track = target as StandInTrack;
            return track != null ? (Part == Parts.Effects ? track.TrackEffects : null) : target.Extras == null ? null : target.Extras.List(Part);
        }

        /// <summary>
        /// The effect the command names, in the list (null: none).
        /// </summary>
        protected EffectState Effect(EffectList list)
        {
            return list == null || EffectNumber == null ? null : list.Items.FirstOrDefault(e => e.Number == EffectNumber);
        }

        /// <summary>
        /// Whether the edit can be made on what the source carries (null for a track) and the list
        /// (null: the source has no such list).
        /// </summary>
        protected abstract bool CanEdit(SourceExtras extras, EffectList list);
        protected abstract void Edit(SourceExtras extras, EffectList list, Func<uint> newNumber);

        private void Aim(StandInObject target, StandInSequence sequence)
        {
            StandInClip clip = target as StandInClip;
            TargetMedia = clip != null ? clip.MediaGuid : Guid.Empty;
            TargetCategories = clip != null ? clip.Categories : target is StandInTrack ? ((StandInTrack)target).Categories : SourceCategories.AV;
        }

        protected override bool CanEdit(StandInSequence sequence)
        {
            StandInObject target = Target(sequence);
            StandInTrack track = target as StandInTrack ?? sequence.Tracks.FirstOrDefault(t => t.Clips.Contains(target));
            if (target == null || (track != null && track.Protected))
                return false;
            Aim(target, sequence);
            return CanEdit(target.Extras, List(target));
        }

        /// <summary>
        /// The source changed, and its effect lists and effects that changed.
        /// </summary>
        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            StandInObject target = Target(sequence);
            Aim(target, sequence);
            SourceExtras before = Parts.Copy(target.Extras);
            Edit(target.Extras, List(target), () => Parts.EffectNumber(sequence.Document.NewId().Number));
            return new[] { target.ObjectId }.Concat(target.Extras == null ? new[] { Parts.Of(target.ObjectId, Parts.Effects) } : target.Extras.ChangedSince(target.ObjectId, before)).ToList();
        }

        protected override bool CanEdit(MediaState source)
        {
            TargetMedia = Media.Record.Guid;
            TargetCategories = Media.Categories;
            return CanEdit(source.Extras, source.Extras.List(Part));
        }

        protected override void Edit(MediaState source)
        {
            CanEdit(source);
            Edit(source.Extras, source.Extras.List(Part), () => Parts.EffectNumber(++source.LastNumber));
        }

        /// <summary>
        /// A new effect of the operator's preset for the source's kinds of media.
        /// </summary>
        protected EffectState NewEffect(OperatorId id, int presetId, Func<uint> newNumber)
        {
            return new EffectState { Number = newNumber(), PresetId = presetId, Categories = TargetCategories, Property = EffectProperty.Of(id, presetId) };
        }

        /// <summary>
        /// The effects an effect composition of the library holds (EffectComposition.cs), with
        /// new numbers; none for a record that is no composition.
        /// </summary>
        internal static IEnumerable<EffectState> Composition(Guid composition, Func<uint> newNumber)
        {
            EffectList effects = EffectCompositionDocument.Read(composition);
            List<EffectState> copies = effects == null ? new List<EffectState>() : Parts.Copy(effects.Items);
            copies.ForEach(e => e.Number = newNumber());
            return copies;
        }

        protected static bool Inserts(EffectList list, int position)
        {
            return list != null && position <= list.Items.Count;
        }

        protected static void Insert(EffectList list, int position, IEnumerable<EffectState> effects)
        {
            list.Items.InsertRange(position < 0 ? list.Items.Count : position, effects);
        }
    }

    /// <summary>
    /// Adds an effect of an operator's preset to a list of a source's effects, at a position
    /// (past the end: at the end).
    /// </summary>
    [Serializable]
    public class AddClipEffectCommand : ExtrasCommandBase, IAddClipEffectCommand
    {
        private OperatorId _effect;
        private int _presetId;
        private int _position = -1;

        public override Type CommandType { get { return typeof(IAddClipEffectCommand); } }
        ID IAddClipEffectCommand.SourceId { set { SetSource(value); } }
        public EffectUsage ListType { set { Part = Parts.ListOf(value); } }
        public OperatorId EffectId { set { _effect = value; } }
        public int PresetId { set { _presetId = value; } }
        public int Position { set { _position = value; } }

        protected override bool CanEdit(SourceExtras extras, EffectList list) { return !_effect.IsEmpty && Inserts(list, _position); }
        protected override void Edit(SourceExtras extras, EffectList list, Func<uint> newNumber) { Insert(list, _position, new[] { NewEffect(_effect, _presetId, newNumber) }); }
    }

    /// <summary>
    /// Adds effects to a timeline clip (or a track itself): the operator's preset, and those the
    /// drop names (operators' presets; compositions).
    /// </summary>
    [Serializable]
    public class AddTrackEffectCommand : ExtrasCommandBase, IAddTrackEffectCommand
    {
        private readonly List<KeyValuePair<OperatorId, int>> _effects = new List<KeyValuePair<OperatorId, int>>();
        private readonly List<Guid> _compositions = new List<Guid>();
        private OperatorId _effect;
        private int _presetId;
        private int _position = -1;

        public override Type CommandType { get { return typeof(IAddTrackEffectCommand); } }
        bool ITrackEffectBaseCommand.SubCommand { set { } }
        public OperatorId EffectId { set { _effect = value; } }
        public int PresetId { set { _presetId = value; } }
        public int Position { set { _position = value; } }
        public void AddInsertInfo(OperatorId operatorId, int presetId) { _effects.Add(new KeyValuePair<OperatorId, int>(operatorId, presetId)); }
        public void AddInsertInfo(Guid dbEffectCompositionGuid) { _compositions.Add(dbEffectCompositionGuid); }

        private IEnumerable<EffectState> Effects(Func<uint> newNumber)
        {
            IEnumerable<KeyValuePair<OperatorId, int>> named = _effect.IsEmpty ? _effects : new[] { new KeyValuePair<OperatorId, int>(_effect, _presetId) }.Concat(_effects);
            return named.Select(e => NewEffect(e.Key, e.Value, newNumber)).Concat(_compositions.SelectMany(c => Composition(c, newNumber))).ToList();
        }

        protected override bool CanEdit(SourceExtras extras, EffectList list) { return Inserts(list, _position) && Effects(() => 0).Any(); }
        protected override void Edit(SourceExtras extras, EffectList list, Func<uint> newNumber) { Insert(list, _position, Effects(newNumber)); }
    }

    /// <summary>
    /// Adds the effects of an effect composition to a timeline clip (or a track itself).
    /// </summary>
    [Serializable]
    public class AddTrackEffectListCommand : ExtrasCommandBase, IAddTrackEffectListCommand
    {
        private Guid _composition;
        private int _position = -1;

        public override Type CommandType { get { return typeof(IAddTrackEffectListCommand); } }
        bool ITrackEffectBaseCommand.SubCommand { set { } }
        public Guid EffectListGuid { set { _composition = value; } }
        public int Position { set { _position = value; } }

        protected override bool CanEdit(SourceExtras extras, EffectList list) { return Inserts(list, _position) && Composition(_composition, () => 0).Any(); }
        protected override void Edit(SourceExtras extras, EffectList list, Func<uint> newNumber) { Insert(list, _position, Composition(_composition, newNumber)); }
    }

    [Serializable]
    public class RemoveClipEffectCommand : ExtrasCommandBase, IRemoveClipEffectCommand
    {
        private int _position = -1;

        public override Type CommandType { get { return typeof(IRemoveClipEffectCommand); } }
        ID IRemoveClipEffectCommand.SourceId { set { SetSource(value); } }
        public EffectUsage ListType { set { Part = Parts.ListOf(value); } }
        public int Position { set { _position = value; } }

        protected override bool CanEdit(SourceExtras extras, EffectList list) { return list != null && _position >= 0 && _position < list.Items.Count; }
        protected override void Edit(SourceExtras extras, EffectList list, Func<uint> newNumber) { list.Items.RemoveAt(_position); }
    }

    /// <summary>
    /// Removes the effect at the position of a timeline clip, or of a track itself; position -1
    /// removes them all (of a track: its own and those of its clips).
    /// </summary>
    [Serializable]
    public class RemoveTrackEffectCommand : ExtrasCommandBase, IRemoveTrackEffectCommand
    {
        private int _position = -1;

        public override Type CommandType { get { return typeof(IRemoveTrackEffectCommand); } }
        bool ITrackEffectBaseCommand.SubCommand { set { } }
        public int Position { set { _position = value; } }

        /// <summary>
        /// With all of a track's, the lists of its clips' effects too.
        /// </summary>
        private IEnumerable<EffectList> Lists(StandInSequence sequence, EffectList list)
        {
            StandInTrack track = Target(sequence) as StandInTrack;
            return track != null && _position < 0 ? new[] { list }.Concat(track.Clips.Select(c => c.ClipExtras.Effects)) : new[] { list };
        }

        protected override bool CanEdit(StandInSequence sequence)
        {
            StandInTrack track = Target(sequence) as StandInTrack;
            return base.CanEdit(sequence) || (track != null && !track.Protected && _position < 0 && track.Clips.Any(c => c.ClipExtras.Effects.Items.Count > 0));
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            StandInTrack track = Target(sequence) as StandInTrack;
            if (track != null && _position < 0)
                track.Clips.ForEach(c => c.ClipExtras.Effects.Items.Clear());
            return base.Edit(sequence);
        }

        protected override bool CanEdit(SourceExtras extras, EffectList list) { return list != null && (_position < 0 ? list.Items.Count > 0 : _position < list.Items.Count); }

        protected override void Edit(SourceExtras extras, EffectList list, Func<uint> newNumber)
        {
            if (_position < 0)
                list.Items.Clear();
            else if (_position < list.Items.Count)
                list.Items.RemoveAt(_position);
        }
    }

    /// <summary>
    /// Moves the effect at the position of a list to the target position.
    /// </summary>
    [Serializable]
    public abstract class MoveEffectCommandBase : ExtrasCommandBase
    {
        private int _position;
        private int _target;

        public int Position { set { _position = value; } }
        public int TargetPosition { set { _target = value; } }

        protected override bool CanEdit(SourceExtras extras, EffectList list)
        {
            return list != null && _position >= 0 && _position < list.Items.Count && _target >= 0 && _target < list.Items.Count && _position != _target;
        }

        protected override void Edit(SourceExtras extras, EffectList list, Func<uint> newNumber)
        {
            EffectState effect = list.Items[_position];
            list.Items.RemoveAt(_position);
            list.Items.Insert(_target, effect);
        }
    }

    [Serializable]
    public class MoveClipEffectCommand : MoveEffectCommandBase, IMoveClipEffectCommand
    {
        public override Type CommandType { get { return typeof(IMoveClipEffectCommand); } }
        ID IMoveClipEffectCommand.SourceId { set { SetSource(value); } }
        public EffectUsage ListType { set { Part = Parts.ListOf(value); } }
        bool IMoveClipEffectCommand.SubCommand { set { } }
    }

    [Serializable]
    public class MoveTrackEffectCommand : MoveEffectCommandBase, IMoveTrackEffectCommand
    {
        public override Type CommandType { get { return typeof(IMoveTrackEffectCommand); } }
        bool ITrackEffectBaseCommand.SubCommand { set { } }
    }

    /// <summary>
    /// Switches an effect of a list (by the list's id) on or off; position -1 the whole list.
    /// </summary>
    [Serializable]
    public class ModifyEffectCommand : ExtrasCommandBase, IModifyEffectCommand
    {
        private bool _active;
        private int _position = -1;

        public override Type CommandType { get { return typeof(IModifyEffectCommand); } }
        public ID EffectListId { set { SetPart(value); } }
        public bool Active { set { _active = value; } }
        public int Position { set { _position = value; } }

        protected override bool CanEdit(SourceExtras extras, EffectList list) { return list != null && _position < list.Items.Count; }

        protected override void Edit(SourceExtras extras, EffectList list, Func<uint> newNumber)
        {
            if (_position < 0)
                list.Active = _active;
            else
                list.Items[_position].Active = _active;
        }
    }

    /// <summary>
    /// Takes all effects off a list of a source's.
    /// </summary>
    [Serializable]
    public class ResetAllClipEffectCommand : ExtrasCommandBase, IResetAllClipEffectCommand
    {
        public override Type CommandType { get { return typeof(IResetAllClipEffectCommand); } }
        ID IResetAllClipEffectCommand.SourceId { set { SetSource(value); } }
        public EffectUsage ListType { set { Part = Parts.ListOf(value); } }
        bool IResetAllClipEffectCommand.SubCommand { set { } }

        protected override bool CanEdit(SourceExtras extras, EffectList list) { return list != null && list.Items.Count > 0; }
        protected override void Edit(SourceExtras extras, EffectList list, Func<uint> newNumber) { list.Items.Clear(); }
    }

    /// <summary>
    /// Takes a source's corrections off.
    /// </summary>
    [Serializable]
    public class ResetSourceCorrectionsCommand : ExtrasCommandBase, IResetSourceCorrectionsCommand
    {
        public ResetSourceCorrectionsCommand() { Part = Parts.Corrections; }

        public override Type CommandType { get { return typeof(IResetSourceCorrectionsCommand); } }
        ID IResetSourceCorrectionsCommand.SourceId { set { SetSource(value); } }

        protected override bool CanEdit(SourceExtras extras, EffectList list) { return list != null && list.Items.Count > 0; }
        protected override void Edit(SourceExtras extras, EffectList list, Func<uint> newNumber) { list.Items.Clear(); }
    }

    /// <summary>
    /// Pastes copied effects (of a clip or a track) onto a track itself, after its own.
    /// </summary>
    [Serializable]
    public class PasteTrackEffectsCommand : ExtrasCommandBase, IPasteTrackEffectsCommand
    {
        private EffectsClipboard _clipboard;

        public override Type CommandType { get { return typeof(IPasteTrackEffectsCommand); } }
        public IClipboardObject Clipboard { set { _clipboard = value as EffectsClipboard; } }

        protected override bool CanEdit(SourceExtras extras, EffectList list) { return list != null && _clipboard != null; }

        protected override void Edit(SourceExtras extras, EffectList list, Func<uint> newNumber)
        {
            List<EffectState> pasted = Parts.Copy(_clipboard.Effects);
            pasted.ForEach(e => e.Number = newNumber());
            list.Items.AddRange(pasted);
        }
    }

    /// <summary>
    /// Gives an effect (by its id) the setting the editor made, for the length; a clip's fade (by
    /// its id) takes the length.
    /// </summary>
    [Serializable]
    public class EffectPropertySetCommand : ExtrasCommandBase, IEffectPropertySetCommand
    {
        private EffectProperty _property;

        public override Type CommandType { get { return typeof(IEffectPropertySetCommand); } }
        public ID EffectId { set { SetPart(value); } }
        public void SetNewProp(IOperatorProperty property) { _property = EffectProperty.Of(property); }

        private bool IsFade { get { return Part == Parts.FadeIn || Part == Parts.FadeOut; } }

        protected override bool CanEdit(StandInSequence sequence)
        {
            StandInClip clip = IsFade ? Target(sequence) as StandInClip : null;
            if (!IsFade)
                return base.CanEdit(sequence);
            TransitionType type = Part == Parts.FadeIn ? TransitionType.FadeIn : TransitionType.FadeOut;
            return clip != null && (type == TransitionType.FadeIn ? clip.FadeIn : clip.FadeOut) > 0 && Length.IsAssigned && Length > 0
                && Length + (type == TransitionType.FadeIn ? clip.FadeOut : clip.FadeIn) <= clip.Duration;
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            if (!IsFade)
                return base.Edit(sequence);
            StandInClip clip = (StandInClip)Target(sequence);
            SetFade(clip, Part == Parts.FadeIn ? TransitionType.FadeIn : TransitionType.FadeOut, Length);
            return new[] { clip.ObjectId, Parts.Of(clip.ObjectId, Part) };
        }

        protected override bool CanEdit(SourceExtras extras, EffectList list)
        {
            EffectState effect = Effect(list);
            return effect != null && _property != null && _property.ID == effect.Property.ID;
        }

        protected override void Edit(SourceExtras extras, EffectList list, Func<uint> newNumber)
        {
            EffectState effect = Effect(list);
            effect.Property = Parts.Copy(_property);
            if (Length.IsAssigned)
                effect.Property.Duration = Length;
        }
    }

    /// <summary>
    /// Changes the settings of an effect (by its id) as the editors' actions say (values, keys),
    /// for the length; or those of a montage of the movie (by its id), which take no length.
    /// </summary>
    [Serializable]
    public class EffectInterpolationCommand : ExtrasCommandBase, IEffectInterpolationCommand
    {
        private OperatorInterpolationAction[] _actions = new OperatorInterpolationAction[0];

        public override Type CommandType { get { return typeof(IEffectInterpolationCommand); } }
        public ID EffectId { set { SetPart(value); } }
        public MTime KeySnapTolerance { set { } }
        public void SetActions(OperatorInterpolationAction[] actions) { _actions = actions ?? new OperatorInterpolationAction[0]; }

        private MontageClip Montage(StandInSequence sequence)
        {
            return EffectNumber == null ? Target(sequence) as MontageClip : null;
        }

        private bool Applies(EffectProperty property)
        {
            return property != null && _actions.Length > 0 && _actions.All(a => property.Find(a.ParameterID) != null);
        }

        private void Apply(EffectProperty property)
        {
            foreach (OperatorInterpolationAction action in _actions)
                property.Find(action.ParameterID).Apply(action);
        }

        protected override bool CanEdit(StandInSequence sequence)
        {
            MontageClip montage = Montage(sequence);
            return montage != null ? Applies(montage.State.Property) : base.CanEdit(sequence);
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            MontageClip montage = Montage(sequence);
            if (montage == null)
                return base.Edit(sequence);
            Apply(montage.State.Property);
            return new[] { montage.ObjectId };
        }

        protected override bool CanEdit(SourceExtras extras, EffectList list)
        {
            EffectState effect = Effect(list);
            return effect != null && Applies(effect.Property);
        }

        protected override void Edit(SourceExtras extras, EffectList list, Func<uint> newNumber)
        {
            EffectState effect = Effect(list);
            Apply(effect.Property);
            if (Length.IsAssigned)
                effect.Property.Duration = Length;
        }
    }

    /// <summary>
    /// Gives a timeline clip the corrections its library item was saved with (the media editor's,
    /// DocumentManager.SaveVariation) that it lacks.
    /// </summary>
    [Serializable]
    public class AddDefaultCorrectionsCommand : ExtrasCommandBase, IAddDefaultCorrectionsCommand
    {
        public AddDefaultCorrectionsCommand() { Part = Parts.Corrections; }

        public override Type CommandType { get { return typeof(IAddDefaultCorrectionsCommand); } }
        ID IAddDefaultCorrectionsCommand.SourceId { set { SetSource(value); } }

        private IEnumerable<EffectState> Missing(EffectList list)
        {
            MediaState saved = DocumentManager.SavedState<MediaState>(TargetMedia);
            return saved == null || list == null ? Enumerable.Empty<EffectState>()
                : saved.Extras.Corrections.Items.Where(e => !list.Items.Any(c => c.Property.ID == e.Property.ID)).ToList();
        }

        protected override bool CanEdit(SourceExtras extras, EffectList list) { return Missing(list).Any(); }

        protected override void Edit(SourceExtras extras, EffectList list, Func<uint> newNumber)
        {
            List<EffectState> added = Parts.Copy(Missing(list).ToList());
            added.ForEach(e => e.Number = newNumber());
            list.Items.AddRange(added);
        }
    }

    /// <summary>
    /// Puts a source's property overrides (its adjustments) back to their settings' defaults.
    /// </summary>
    [Serializable]
    public class AdjustmentsEffectPropertyPresetCommand : ExtrasCommandBase, IAdjustmentsEffectPropertyPresetCommand
    {
        public AdjustmentsEffectPropertyPresetCommand() { Part = Parts.Overrides; }

        public override Type CommandType { get { return typeof(IAdjustmentsEffectPropertyPresetCommand); } }
        ID IAdjustmentsEffectPropertyPresetCommand.SourceId { set { SetSource(value); } }

        protected override bool CanEdit(SourceExtras extras, EffectList list)
        {
            return list != null && list.Items.Any(e => e.Property.Items.Any(p => p.Default != null));
        }

        protected override void Edit(SourceExtras extras, EffectList list, Func<uint> newNumber)
        {
            foreach (EffectParameter parameter in list.Items.SelectMany(e => e.Property.Items).Where(p => p.Default != null))
                parameter.Apply(OperatorParameterAction.ResetToDefault);
        }
    }

    /// <summary>
    /// Adds effects (operators' presets; compositions) to the storyline's item at the index, or
    /// to all its selected items when the selection ripples and the item is one of them.
    /// </summary>
    [Serializable]
    public class StorylineAddFilterCommand : SequenceEditCommandBase, IStorylineAddFilterCommand
    {
        private readonly List<KeyValuePair<OperatorId, int>> _effects = new List<KeyValuePair<OperatorId, int>>();
        private readonly List<Guid> _compositions = new List<Guid>();
        private uint _index;
        private bool _ripple;

        public override Type CommandType { get { return typeof(IStorylineAddFilterCommand); } }
        public uint InsertGridIndex { set { _index = value; } }
        public bool bRippleSelection { set { _ripple = value; } }
        public void AddInsertInfo(OperatorId operatorId, int presetId) { _effects.Add(new KeyValuePair<OperatorId, int>(operatorId, presetId)); }
        public void AddInsertInfo(Guid dbEffectCompositionGuid) { _compositions.Add(dbEffectCompositionGuid); }

        private List<StandInClip> Items(StandInSequence sequence)
        {
            StandInTrack story = sequence.Tracks.Count == 0 ? null : StoryTrack(sequence);
            if (story == null || story.Protected || _index >= story.Clips.Count)
                return new List<StandInClip>();
            StandInClip item = story.Clips[(int)_index];
            return _ripple && item.Selected ? story.Clips.Where(c => c.Selected).ToList() : new List<StandInClip> { item };
        }

        protected override bool CanEdit(StandInSequence sequence)
        {
            return Items(sequence).Count > 0 && (_effects.Count > 0 || _compositions.SelectMany(c => ExtrasCommandBase.Composition(c, () => 0)).Any());
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            List<StandInClip> items = Items(sequence);
            foreach (StandInClip clip in items)
            {
                Func<uint> newNumber = () => Parts.EffectNumber(sequence.Document.NewId().Number);
                clip.ClipExtras.Effects.Items.AddRange(_effects.Select(e => new EffectState
                {
                    Number = newNumber(), PresetId = e.Value, Categories = clip.Categories, Property = EffectProperty.Of(e.Key, e.Value),
                }).Concat(_compositions.SelectMany(c => ExtrasCommandBase.Composition(c, newNumber))).ToList());
            }
            return items.Select(c => c.ObjectId);
        }
    }

    /// <summary>
    /// What the marker edits of an object (a clip, the sequence, a library item's source) share.
    /// </summary>
    [Serializable]
    public abstract class MarkerCommandBase : ExtrasCommandBase
    {
        protected uint Index;

        public bool SetObject(ID id)
        {
            SetSource(id);
            return SourceId != null;
        }

        /// <summary>
        /// The markers stay in the order of their positions.
        /// </summary>
        protected static void Sort(SourceExtras extras)
        {
            extras.Markers = extras.Markers.OrderBy(m => (double)m.Position).ToList();
        }
    }

    [Serializable]
    public class ObjectAddMarkerCommand : MarkerCommandBase, IObjectAddMarkerCommand
    {
        private MarkerState _marker = new MarkerState { Position = MTime.Unassigned, Duration = MTime.Zero };

        public override Type CommandType { get { return typeof(IObjectAddMarkerCommand); } }
        public MTime Position { set { _marker.Position = value; } }
        public MTime Duration { set { _marker.Duration = value; } }
        public string Property { set { _marker.Property = value; } }

        protected override bool CanEdit(SourceExtras extras, EffectList list) { return extras != null && _marker.Position.IsAssigned && _marker.Position >= 0; }

        protected override void Edit(SourceExtras extras, EffectList list, Func<uint> newNumber)
        {
            extras.Markers.Add(Parts.Copy(_marker));
            Sort(extras);
        }
    }

    [Serializable]
    public class ObjectModifyMarkerCommand : MarkerCommandBase, IObjectModifyMarkerCommand
    {
        private MarkerState _marker = new MarkerState { Position = MTime.Unassigned, Duration = MTime.Zero };

        public override Type CommandType { get { return typeof(IObjectModifyMarkerCommand); } }
        uint IObjectModifyMarkerCommand.Index { set { Index = value; } }
        public MTime NewPosition { set { _marker.Position = value; } }
        public MTime NewDuration { set { _marker.Duration = value; } }
        public string NewProperty { set { _marker.Property = value; } }

        protected override bool CanEdit(SourceExtras extras, EffectList list) { return extras != null && Index < extras.Markers.Count && _marker.Position.IsAssigned && _marker.Position >= 0; }

        protected override void Edit(SourceExtras extras, EffectList list, Func<uint> newNumber)
        {
            extras.Markers[(int)Index] = Parts.Copy(_marker);
            Sort(extras);
        }
    }

    [Serializable]
    public class ObjectRemoveMarkerCommand : MarkerCommandBase, IObjectRemoveMarkerCommand
    {
        public override Type CommandType { get { return typeof(IObjectRemoveMarkerCommand); } }
        uint IObjectRemoveMarkerCommand.Index { set { Index = value; } }

        protected override bool CanEdit(SourceExtras extras, EffectList list) { return extras != null && Index < extras.Markers.Count; }
        protected override void Edit(SourceExtras extras, EffectList list, Func<uint> newNumber) { extras.Markers.RemoveAt((int)Index); }
    }

    /// <summary>
    /// What the edits of a timeline clip's pan and zoom share: the clip's setting (the whole
    /// picture when it has none yet), for the length; a clip without video has none.
    /// </summary>
    [Serializable]
    public abstract class FormatterCommandBase : ExtrasCommandBase, IFormatterCommand
    {
        protected abstract bool CanEdit(EffectProperty formatter);
        protected abstract void Edit(EffectProperty formatter);

        private EffectProperty Formatter(SourceExtras extras)
        {
            EffectProperty formatter = Parts.Copy(extras.Formatter) ?? CustomFormatter.Default(Length);
            if (Length.IsAssigned)
                formatter.Duration = Length;
            return formatter;
        }

        protected override bool CanEdit(SourceExtras extras, EffectList list)
        {
            return extras != null && (TargetCategories & SourceCategories.Video) != 0 && TargetMedia != Guid.Empty && CanEdit(Formatter(extras));
        }

        protected override void Edit(SourceExtras extras, EffectList list, Func<uint> newNumber)
        {
            EffectProperty formatter = Formatter(extras);
            Edit(formatter);
            extras.Formatter = formatter;
        }
    }

    [Serializable]
    public class FormatterInterpolationCommand : FormatterCommandBase, IFormatterInterpolationCommand
    {
        private OperatorInterpolationAction[] _actions = new OperatorInterpolationAction[0];

        public override Type CommandType { get { return typeof(IFormatterInterpolationCommand); } }
        public void SetActions(OperatorInterpolationAction[] actions) { _actions = actions ?? new OperatorInterpolationAction[0]; }

        protected override bool CanEdit(EffectProperty formatter) { return _actions.Length > 0 && _actions.All(a => formatter.Find(a.ParameterID) != null); }

        protected override void Edit(EffectProperty formatter)
        {
            foreach (OperatorInterpolationAction action in _actions)
                formatter.Find(action.ParameterID).Apply(action);
        }
    }

    /// <summary>
    /// Gives the pan and zoom the values of a preset of the formatter's editor (by its name).
    /// </summary>
    [Serializable]
    public class FormatterPropertyPresetCommand : FormatterCommandBase, IFormatterPropertyPresetCommand
    {
        private string _preset;

        public override Type CommandType { get { return typeof(IFormatterPropertyPresetCommand); } }
        public void SetPresetName(string presetName) { _preset = presetName; }

        private IOperatorPreset Preset
        {
            get
            {
                IOperatorManager operators = Braveren.AppFramework.PublicInterface.Get<IOperatorManager>();
                IOperatorEditorDescription editor = operators == null ? null : operators.GetEditorDescription(CustomFormatter.Operator);
                return editor == null || editor.Presets == null ? null : editor.Presets.FirstOrDefault(p => p.PresetName == _preset);
            }
        }

        protected override bool CanEdit(EffectProperty formatter) { return Preset != null; }
        protected override void Edit(EffectProperty formatter) { formatter.ApplyPreset(Preset); }
    }

    [Serializable]
    public class FormatterPropertyParameterCommand : FormatterCommandBase, IFormatterPropertyParameterCommand
    {
        private OperatorParameterAction _action;
        private int[] _ids = new int[0];

        public override Type CommandType { get { return typeof(IFormatterPropertyParameterCommand); } }
        public void SetAction(OperatorParameterAction action) { _action = action; }
        public void SetParameterIDs(int[] parameterIds) { _ids = parameterIds ?? new int[0]; }

        protected override bool CanEdit(EffectProperty formatter) { return _action != OperatorParameterAction.none && _ids.Length > 0 && _ids.All(id => formatter.Find(id) != null); }

        protected override void Edit(EffectProperty formatter)
        {
            foreach (int id in _ids)
                formatter.Find(id).Apply(_action);
        }
    }

    /// <summary>
    /// Makes the pan and zoom still (its values at the start), a motion from the start to the end
    /// (keyframes there with the values there), or keyframed.
    /// </summary>
    [Serializable]
    public class FormatterPropertyInterpolationModeCommand : FormatterCommandBase, IFormatterPropertyInterpolationModeCommand
    {
        private FormatterInterpolationMode _mode;

        public override Type CommandType { get { return typeof(IFormatterPropertyInterpolationModeCommand); } }
        public FormatterInterpolationMode InterpolationMode { set { _mode = value; } }

        protected override bool CanEdit(EffectProperty formatter) { return _mode != FormatterInterpolationMode.KeyframesStartEnd || (formatter.Duration.IsAssigned && formatter.Duration > 0); }

        protected override void Edit(EffectProperty formatter)
        {
            foreach (EffectParameter parameter in formatter.Items)
            {
                ParameterValue start = parameter.InterpolatedValue(MTime.Zero), end = parameter.InterpolatedValue(formatter.Duration);
                if (_mode != FormatterInterpolationMode.Keyframes && start != null)
                    parameter.SetConstantValue(start);
                if (_mode == FormatterInterpolationMode.KeyframesStartEnd && end != null)
                    parameter.SetKey(EffectParameter.Key(end, formatter.Duration));
                parameter.KeyframesEnabled = _mode != FormatterInterpolationMode.Static;
            }
        }
    }

    [Serializable]
    public class FormatterPropertySetCommand : FormatterCommandBase, IFormatterPropertySetCommand
    {
        private EffectProperty _property;

        public override Type CommandType { get { return typeof(IFormatterPropertySetCommand); } }
        public void SetNewProp(IOperatorProperty property) { _property = EffectProperty.Of(property); }

        protected override bool CanEdit(EffectProperty formatter) { return _property != null && _property.ID == formatter.ID; }

        protected override void Edit(EffectProperty formatter)
        {
            formatter.Items = Parts.Copy(_property).Items;
        }
    }
}
