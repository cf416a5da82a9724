// Stand-in for the native media engine, which is outside this code: the clip and source commands
// that the movie editor's timeline, clip menu and speed dialog and the media editor run on the
// movie document of SequenceDocument.cs: a source's volume and clip in/out (part 004's
// ISourceSetVolumeCommand, ISourceSetClipInOutCommand; also on a library item's source of
// MediaDocument.cs), a clip's speed (IClipSpeed...Command) and its formatter's scaling and alpha
// modes (ISetFormatterModesCommand). What a clip or the sequence has beside its place on the track
// (volume, speed, formatter modes) is kept here, per document and object (SourceSettings); a
// command puts the tracks and these settings back as they were on undo. The engine's effects,
// formatters and corrections themselves are not stood in for (the stand-in's effect and operator
// managers hold none): removing an effect or resetting corrections finds nothing and can't run.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Braveren.TaltaNia;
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

        private MediaDocument Media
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

        public override void Do()
        {
            if (Media != null)
            {
                _mediaBefore = Media.State;
                _mediaAfter = _mediaBefore.Copy();
                Edit(_mediaAfter);
                Media.SetState(_mediaAfter);
                Success = true;
                return;
            }
            base.Do();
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
                typeof(ResetSourceCorrectionsCommand));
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
    /// Removes an effect of a clip or track. The stand-in's clips and tracks carry no effects, so
    /// there is none at any position and the command can't run.
    /// </summary>
    [Serializable]
    public class RemoveTrackEffectCommand : SequenceEditCommandBase, IRemoveTrackEffectCommand
    {
        public override Type CommandType { get { return typeof(IRemoveTrackEffectCommand); } }

        public uint TrackIndex { set { } }
        public uint ClipIndex { set { } }
        bool ITrackEffectBaseCommand.SubCommand { set { } }
        public int Position { set { } }

        protected override bool CanEdit(StandInSequence sequence) { return false; }
        protected override IEnumerable<ID> Edit(StandInSequence sequence) { throw new NotSupportedException(); }
    }

    /// <summary>
    /// Takes a source's corrections off. The stand-in's sources carry no corrections, so there is
    /// nothing to take off and the command can't run.
    /// </summary>
    [Serializable]
    public class ResetSourceCorrectionsCommand : SourceEditCommandBase, IResetSourceCorrectionsCommand
    {
        public override Type CommandType { get { return typeof(IResetSourceCorrectionsCommand); } }

        ID IResetSourceCorrectionsCommand.SourceId { set { SetSource(value); } }

        protected override bool CanEdit(StandInSequence sequence) { return false; }
        protected override IEnumerable<ID> Edit(StandInSequence sequence) { throw new NotSupportedException(); }
    }
}
