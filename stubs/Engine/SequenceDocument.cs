// Stand-in for the native media engine, which is outside this code: the movie document (a
// sequence with its tracks and clips, the clips' fades with the transitions chosen for them, the
// clips' volume and panning keys, and the effects,
// markers and pan and zoom of SourceEffects.cs) that the movie editor's timeline edits. The
// document keeps the sequence in memory; each change is reported to Changed and to the next
// Refresh, and the edit commands (SequenceCommands.cs, SequenceEditCommands.cs,
// SequenceClipboard.cs, EffectCommands.cs) put a track back as it was on undo; its clipboard
// objects (copies of clips, of a fade or of effects) are those of SequenceClipboard.cs and
// SourceEffects.cs. It finds the edits and gaps the timeline snaps to; all it holds (MovieState)
// makes a copy of it (a save as) and goes into its project file (DocumentFiles.cs); its versions
// keep where its clips lay, which a trim is measured against. Members that no code calls throw
// NotSupportedException.
using System;
using System.Collections.Generic;
using System.Linq;
using Braveren.AppFramework;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;
using Braveren.TaltaNia.Commands.Sequence;

namespace EngineStandIn
{
    public class SequenceDocument : EngineDocument
    {
        private readonly string _name;
        private uint _lastObjectNumber = 1;

        public SequenceDocument(uint documentId, uint trackCount, VideoFormat videoFormat, string name)
            : base(documentId)
        {
            _name = name;
            RootObject = Sequence = new StandInSequence(this, NewId(), videoFormat);
            for (uint t = 0; t < trackCount; t++)
                Sequence.Tracks.Add(new StandInTrack(Sequence, NewId(), "Track " + (t + 1)));
            KeepContent();
        }

        internal StandInSequence Sequence { get; private set; }

        public override string Name { get { return _name; } }
        public override string FileName { get { return Name; } }
        protected override string ProjectFile { get { return FileName; } }

        /// <summary>
        /// Each clip plays its record's media from its mark-in for its length.
        /// </summary>
        protected override IEnumerable<UsedMedia.Range> UsedRanges()
        {
            return Sequence.Tracks.SelectMany(t => t.Clips).Select(c => new UsedMedia.Range { Record = c.MediaGuid, In = c.MarkIn, Out = c.MarkIn + c.Duration });
        }

        internal ObjectIdentifier NewId()
        {
            return new ObjectIdentifier(DocumentId, ++_lastObjectNumber);
        }

        /// <summary>
        /// New numbers come after those (an effect's without its mark).
        /// </summary>
        internal void Reserve(IEnumerable<uint> numbers)
        {
            _lastObjectNumber = numbers.Select(n => n & 0xFFFFFF).Concat(new[] { _lastObjectNumber }).Max();
        }

        /// <summary>
        /// A document of the id that holds what the state holds (as GetMovieState gave it, or a
        /// project file kept it): its objects keep their numbers, with their settings, the
        /// sequence's markers and metadata, and the titles of its title clips.
        /// </summary>
        internal SequenceDocument(uint documentId, MovieState state, string name)
            : this(documentId, 0, state.VideoFormat, name)
        {
            Func<ObjectIdentifier, ObjectIdentifier> ours = id => new ObjectIdentifier(documentId, id.Number);
            foreach (SequenceTrackState track in state.Tracks)
            {
                track.Id = ours(track.Id);
                foreach (SequenceClipState clip in track.Clips)
                    clip.Id = ours(clip.Id);
            }
            Sequence.SetState(state.Tracks);
            Sequence.Marks = state.Marks;
            foreach (KeyValuePair<string, string> entry in state.Metadata)
                Sequence.SetMetadata(entry.Key, entry.Value);
            SourceSettings.SetState(this, state.Settings.ToDictionary(e => ours(e.Key), e => e.Value));
            foreach (KeyValuePair<ObjectIdentifier, TitleState> title in state.Titles)
                Titles.Keep(this, ours(title.Key), Titler.Load(title.Value));
            _lastObjectNumber = Math.Max(_lastObjectNumber, state.LastObjectNumber);
            KeepContent();
        }

        /// <summary>
        /// What the document holds, apart from it (a copy or a project file keeps it).
        /// </summary>
        internal MovieState GetMovieState()
        {
            lock (Lock)
            {
                return new MovieState
                {
                    VideoFormat = Sequence.VideoFormat, Tracks = Sequence.GetState(), Marks = Sequence.Marks.Copy(), Metadata = Sequence.GetMetadata(),
                    Settings = SourceSettings.GetState(this), LastObjectNumber = _lastObjectNumber,
                    Titles = Sequence.Tracks.SelectMany(t => t.Clips).Where(c => Titles.Kept(c.ObjectId) != null)
                        .ToDictionary(c => (ObjectIdentifier)c.ObjectId, c => Titles.Kept(c.ObjectId).Save()),
                };
            }
        }

        /// <summary>
        /// Where each clip lies, as a version keeps it.
        /// </summary>
        protected override object Content
        {
            get { return Sequence.Tracks.SelectMany(t => t.Clips).ToDictionary(c => c.ObjectId, c => new ClipTimes { RecIn = c.RecIn, MarkIn = c.MarkIn, Duration = c.Duration, FadeIn = c.FadeIn, FadeOut = c.FadeOut }); }
        }

        /// <summary>
        /// Where a clip lay in a version of the document; null when the version is not kept or
        /// held no such clip.
        /// </summary>
        internal ClipTimes ClipAt(uint version, ID clip)
        {
            Dictionary<ID, ClipTimes> clips = ContentAt(version) as Dictionary<ID, ClipTimes>;
            ClipTimes times;
            return clips != null && clips.TryGetValue(clip, out times) ? times : null;
        }

        /// <summary>
        /// The sequence, a track or a clip; a clip's fade, effect list or effect.
        /// </summary>
        public override IObjectSnapshot GetObject(ID objectId)
        {
            if (Sequence.ObjectId.Equals(objectId))
                return Sequence;
            ObjectIdentifier id = objectId as ObjectIdentifier;
            uint part = id == null ? 0 : Parts.PartOf(id);
            foreach (StandInTrack track in Sequence.Tracks)
            {
                if (track.ObjectId.Equals(objectId))
                    return track;
                foreach (StandInClip clip in track.Clips)
                {
                    if (clip.ObjectId.Equals(objectId))
                        return clip;
                    if (part != 0 && part != Parts.Effect && clip.ObjectId.Equals(Parts.Owner(id)))
                        return part == Parts.FadeIn ? track.GetFadeIn(track.GetClipIndex(clip.ObjectId)) : part == Parts.FadeOut ? track.GetFadeOut(track.GetClipIndex(clip.ObjectId))
                            : clip.ClipExtras.List(part) == null ? null : new StandInEffects(id, clip.ClipExtras.List(part));
                }
            }
            EffectState effect = part != Parts.Effect ? null : EffectsOf().FirstOrDefault(e => e.Number == id.Number);
            return effect == null ? MontageClip.Part(this, objectId) : new StandInEffect(DocumentId, effect);
        }

        /// <summary>
        /// The effects of the tracks and their clips.
        /// </summary>
        internal IEnumerable<EffectState> EffectsOf()
        {
            return Sequence.Tracks.SelectMany(t => t.TrackEffects.Items.Concat(t.Clips.SelectMany(c => c.ClipExtras.AllEffects)));
        }

        /// <summary>
        /// Reports the objects as changed (the sequence with them), in a new document version.
        /// </summary>
        internal void OnChanged(DocumentChangeType type, params ID[] objects)
        {
            Report(type, objects.Concat(new ID[] { Sequence.ObjectId }).Distinct().Select(id => Change(id, ObjectChangeType.Modified)).ToList(), null);
        }
    }

    /// <summary>
    /// What every object of the movie document has: its id, name, kind and metadata.
    /// </summary>
    public abstract class StandInObject : IObjectSnapshot
    {
        /// <summary>
        /// What the object carries beside its place (null: an object of none, a track).
        /// </summary>
        internal virtual SourceExtras Extras { get { return null; } }

        private readonly Dictionary<string, string> _metadata = new Dictionary<string, string>();

        protected StandInObject(SequenceDocument document, ID id, string name)
        {
            Document = document;
            ObjectId = id;
            Name = name;
        }

        internal SequenceDocument Document { get; private set; }

        public ID ObjectId { get; private set; }
        public string Name { get; internal set; }
        public abstract ObjectType ObjectType { get; }
        public uint DocumentInstanceId { get { return Document.InstanceId; } }
        public bool Valid { get { return true; } }

        public string GetMetadata(string tagName)
        {
            string value;
            return _metadata.TryGetValue(tagName, out value) ? value : null;
        }

        internal void SetMetadata(string tagName, string value)
        {
            _metadata[tagName] = value;
        }

        /// <summary>
        /// A copy of all the object's metadata, by tag.
        /// </summary>
        internal Dictionary<string, string> GetMetadata()
        {
            return new Dictionary<string, string>(_metadata);
        }

        /// <summary>
        /// The object's markers, in the order they were set.
        /// </summary>
        public uint GetNumberOfMarkers() { return Extras == null ? 0 : (uint)Extras.Markers.Count; }
        public MTime GetMarkerPosition(uint index) { return Markers.Marker(index).Position; }
        public MTime GetMarkerDuration(uint index) { return Markers.Marker(index).Duration; }
        public string GetMarkerProperty(uint index, string tagName) { return Markers.MarkerProperty(index, tagName); }

        private SourceExtras Markers { get { return Extras ?? new SourceExtras(); } }

        public T As<T>() { return this is T ? (T)(object)this : default(T); }
        public bool Is<T>() { return this is T; }

        public bool IsVersioned { get { throw new NotSupportedException(); } }
        public ChangeCount ObjectVersion { get { throw new NotSupportedException(); } }
        public int OwningThreadId { get { throw new NotSupportedException(); } }
    }

    /// <summary>
    /// A clip on a track: a stretch of a library record's media (mark-in, duration) with its fade
    /// in and fade out lengths; as a source it answers as its record's media does (MediaInfo,
    /// MediaDocument.cs).
    /// </summary>
    public class StandInClip : StandInObject, IBaseClip, IMediaExtern, ICategories, ISource, ICorrections, IImageSource
    {
        public StandInClip(SequenceDocument document, ID id, string name, ObjectType type, Guid mediaGuid, SourceCategories categories)
            : base(document, id, name)
        {
            Type = type;
            MediaGuid = mediaGuid;
            Categories = categories;
        }

        internal ObjectType Type;
        internal MTime RecIn;
        internal MTime MarkIn;
        internal MTime Duration;
        internal MTime FadeIn;
        internal MTime FadeOut;
        internal EffectProperty FadeInTransition;     // the transition chosen for each fade (null: none chosen)
        internal EffectProperty FadeOutTransition;
        internal bool Selected;
        internal TrimType TrimIn;
        internal TrimType TrimOut;
        internal AudioKeys Fader;
        internal AudioKeys Panner;
        internal SourceExtras ClipExtras = new SourceExtras();

        internal override SourceExtras Extras { get { return ClipExtras; } }
        public override ObjectType ObjectType { get { return Type; } }
        public Guid MediaGuid { get; private set; }
        public SourceCategories Categories { get; internal set; }
        public MTime ClipIn { get { return MarkIn; } }

        /// <summary>
        /// The clip's length; a picture's is endless, as its record's media is (MediaInfo.MediaEnd),
        /// which is how the code tells a still apart (the timeline's length of it is Duration,
        /// ITrack.GetDuration).
        /// </summary>
        public MTime ClipDuration { get { return Type == ObjectType.Still ? MTime.PInfinity : Duration; } }
        public MTime ClipOut { get { return MarkIn + Duration; } }

        public IMediaObject GetMediaObject(SourceCategories category) { return MediaInfo.MediaObject(MediaGuid, category); }
        public IMediaObject GetMediaObject(SourceCategories category, uint stream) { throw new NotSupportedException(); }
        public IMediaObject GetMediaObject(SourceCategories category, uint stream, uint index) { throw new NotSupportedException(); }

        public double Volume { get { return SourceSettings.Of(this).Volume; } }
        public Routings GetAllowedRoutings(SourceCategories categories) { return MediaInfo.Routing(Categories, categories); }
        public Routings GetRoutings(SourceCategories categories) { return SourceSetRoutingCommand.Routing(Categories, categories, SourceSettings.Of(this).VideoRouting, SourceSettings.Of(this).AudioRouting); }
        public bool GetVideoSourceInfo(MTime position, out VideoSourceInfo info) { return MediaInfo.VideoInfo(MediaInfo.RecordOf(MediaGuid), Categories, out info); }
        public bool GetAudioSourceInfo(MTime position, out AudioSourceInfo info) { return MediaInfo.AudioInfo(out info); }
        public MTime GetMediaStart() { return MTime.Zero; }
        /// <summary>
        /// The end of the clip's file: a still's is endless; another clip's does not move with its
        /// routing (Categories).
        /// </summary>
        public MTime GetMediaEnd() { return MediaInfo.MediaEnd(MediaInfo.FileOf(MediaInfo.RecordOf(MediaGuid)), Type == ObjectType.Still ? SourceCategories.Video : SourceCategories.AV); }
        public bool GetWavInfo(double SamplesPerSec, out Wavform WavInfo) { return MediaInfo.WavInfo(MediaGuid, SamplesPerSec, out WavInfo); }
        public ICacheRequest GetWav(ICacheDataTarget target, Wavform WavInfo, ThumbnailRequestOptions options, object state) { return MediaInfo.Wav(MediaGuid, target, WavInfo, state); }
        public ICacheRequest GetImage(ICacheDataTarget target, ImageParameters parameters, ThumbnailRequestOptions options, object state) { return MediaInfo.Image(MediaGuid, target, parameters, options, state); }
        public IEffectCollection SourceEffects { get { return new StandInEffects(Parts.Of(ObjectId, Parts.SourceEffects), ClipExtras.SourceEffects); } }
        public IClipboardObject EffectsClipboard { get { return EngineStandIn.EffectsClipboard.Copy(ClipExtras.SourceEffects); } }
        public IEffectCollection Corrections { get { return new StandInEffects(Parts.Of(ObjectId, Parts.Corrections), ClipExtras.Corrections); } }
        public IEffectCollection PropertyOverrides { get { return new StandInEffects(Parts.Of(ObjectId, Parts.Overrides), ClipExtras.Overrides); } }
        public IClipboardObject CorrectionsClipboard { get { return EngineStandIn.EffectsClipboard.Copy(ClipExtras.Corrections); } }
        public bool HasCorrection { get { return ClipExtras.Corrections.Items.Count > 0; } }
        public bool HasPropertyOverride { get { return ClipExtras.Overrides.Items.Count > 0; } }
        public ImageParameterUsageFlags[] SupportedParameterUsages { get { return MediaInfo.ImageUsages; } }
    }

    /// <summary>
    /// The fade in or fade out of a clip, with an id of its own, and the settings of the transition
    /// chosen for it (none chosen: a plain dissolve, of no settings).
    /// </summary>
    public class StandInTransition : StandInObject, ITransition, IAccessProperty
    {
        private readonly EffectProperty _chosen;

        public StandInTransition(StandInClip clip, string name, uint part)
            : base(clip.Document, Parts.Of(clip.ObjectId, part), name)
        {
            _chosen = part == Parts.FadeIn ? clip.FadeInTransition : clip.FadeOutTransition;
        }

        public override ObjectType ObjectType { get { return ObjectType.Transition; } }
        public IOperatorProperty GetProperty(SourceCategories type) { return _chosen == null ? null : _chosen.Copy(); }
        public IOperatorEditorDescription GetEditorDescription(SourceCategories type) { return _chosen == null ? null : EngineOperator.Find(_chosen.ID); }
        public System.Xml.XmlDocument GetFullPropertyXML(SourceCategories type) { return _chosen == null ? null : _chosen.XML; }
        public IOperatorInputs GetInputs(SourceCategories type) { return null; }
        public IOperatorInitializationData GetInitializationData(SourceCategories type) { return null; }
    }

    public class StandInTrack : StandInObject, ITrack
    {
        public StandInTrack(StandInSequence sequence, ID id, string name)
            : base(sequence.Document, id, name)
        {
            Sequence = sequence;
        }

        internal StandInSequence Sequence { get; private set; }
        internal List<StandInClip> Clips = new List<StandInClip>();
        internal bool IsNarrator;
        internal bool IsMain;
        internal bool IsStory;
        internal bool Protected;
        internal bool Collapsed;
        internal double Level;
        internal SourceCategories Categories = SourceCategories.AV;
        internal EffectList TrackEffects = new EffectList();

        public override ObjectType ObjectType { get { return ObjectType.NGObject; } }

        private StandInClip Clip(uint clipIndex)
        {
            if (clipIndex >= Clips.Count)
                throw new ArgumentOutOfRangeException("clipIndex");
            return Clips[(int)clipIndex];
        }

        public uint GetClipCount() { return (uint)Clips.Count; }
        public ID GetClipId(uint clipIndex) { return Clip(clipIndex).ObjectId; }
        public IBaseClip GetClip(uint clipIndex) { return Clip(clipIndex); }
        public MTime GetRecIn(uint clipIndex) { return Clip(clipIndex).RecIn; }
        public MTime GetDuration(uint clipIndex) { return Clip(clipIndex).Duration; }
        public MTime GetMarkIn(uint clipIndex) { return Clip(clipIndex).MarkIn; }
        public MTime GetMarkOut(uint clipIndex) { return Clip(clipIndex).MarkIn + Clip(clipIndex).Duration; }
        public MTime GetClipIn(uint clipIndex) { return GetMarkIn(clipIndex); }
        public MTime GetClipOut(uint clipIndex) { return GetMarkOut(clipIndex); }
        public bool IsSelected(uint clipIndex) { return Clip(clipIndex).Selected; }
        public bool HasFadeIn(uint clipIndex) { return Clip(clipIndex).FadeIn > 0; }
        public bool HasFadeOut(uint clipIndex) { return Clip(clipIndex).FadeOut > 0; }
        public MTime GetRecFadeIn(uint clipIndex) { return Clip(clipIndex).RecIn + Clip(clipIndex).FadeIn; }
        public MTime GetRecFadeOut(uint clipIndex) { return Clip(clipIndex).RecIn + Clip(clipIndex).Duration - Clip(clipIndex).FadeOut; }
        public MTime GetOverlapIn(uint clipIndex) { Clip(clipIndex); return MTime.Zero; }
        public MTime GetOverlapOut(uint clipIndex) { Clip(clipIndex); return MTime.Zero; }
        public ITransition GetFadeIn(uint clipIndex) { return Clip(clipIndex).FadeIn > 0 ? new StandInTransition(Clip(clipIndex), "Fade in", Parts.FadeIn) : null; }
        public ITransition GetFadeOut(uint clipIndex) { return Clip(clipIndex).FadeOut > 0 ? new StandInTransition(Clip(clipIndex), "Fade out", Parts.FadeOut) : null; }
        public ID GetFadeInId(uint clipIndex) { return Clip(clipIndex).FadeIn > 0 ? Parts.Of(Clip(clipIndex).ObjectId, Parts.FadeIn) : ID.InvalidId; }
        public ID GetFadeOutId(uint clipIndex) { return Clip(clipIndex).FadeOut > 0 ? Parts.Of(Clip(clipIndex).ObjectId, Parts.FadeOut) : ID.InvalidId; }
        public IEffectCollection GetClipEffects(uint clipIndex) { return new StandInEffects(Parts.Of(Clip(clipIndex).ObjectId, Parts.Effects), Clip(clipIndex).ClipExtras.Effects); }

        /// <summary>
        /// The effects of the track itself (null: it has none).
        /// </summary>
        public IEffectCollection Effects
        {
            get { return TrackEffects.Items.Count == 0 ? null : new StandInEffects(Parts.Of(ObjectId, Parts.Effects), TrackEffects); }
        }
        public bool IsRippleTrim(uint clipIndex) { return false; }
        public bool IsOverwriteTrim(uint clipIndex) { return false; }
        public SpeedMode GetSpeedMode(uint clipIndex) { return SourceSettings.Of(Clip(clipIndex)).Mode; }
        public double GetSpeedValue(uint clipIndex) { return SourceSettings.Of(Clip(clipIndex)).Speed; }
        public SpeedOptions GetSpeedOptions(uint clipIndex) { return SourceSettings.Of(Clip(clipIndex)).Options; }
        public IList<ITrackSection> GetFreezeSections(uint clipIndex) { Clip(clipIndex); return new List<ITrackSection>(); }

        public uint GetClipIndex(ID id)
        {
            int index = Clips.FindIndex(c => c.ObjectId.Equals(id));
            return index < 0 ? uint.MaxValue : (uint)index;
        }

        /// <summary>
        /// The clips that lie in the time range: from the first that ends after the start to the
        /// one past the last that starts before the end (start == end: none).
        /// </summary>
        public bool GetRange(MTime startTime, MTime endTime, out uint startClipIndex, out uint endClipIndex)
        {
            int first = Clips.FindIndex(c => c.RecIn + c.Duration > startTime);
            if (first < 0)
                first = Clips.Count;
            int past = first;
            while (past < Clips.Count && (Clips[past].RecIn < endTime || (Clips[past].RecIn == startTime && startTime == endTime)))
                past++;
            startClipIndex = (uint)first;
            endClipIndex = (uint)past;
            return true;
        }

        /// <summary>
        /// The trim point at the start (In) or end (Out) of the clip.
        /// </summary>
        public TrimType GetTrimType(uint clipIndex, TrimPosition position)
        {
            return position == TrimPosition.In ? Clip(clipIndex).TrimIn : position == TrimPosition.Out ? Clip(clipIndex).TrimOut : TrimType.None;
        }

        /// <summary>
        /// The track's trim points: the clip whose start and the clip whose end is trimmed.
        /// </summary>
        public bool Trim_GetSelection(out uint uIn, out TrimType TypeIn, out uint uOut, out TrimType TypeOut)
        {
            int trimIn = Clips.FindIndex(c => c.TrimIn != TrimType.None);
            int trimOut = Clips.FindIndex(c => c.TrimOut != TrimType.None);
            uIn = (uint)Math.Max(0, trimIn);
            uOut = (uint)Math.Max(0, trimOut);
            TypeIn = trimIn < 0 ? TrimType.None : Clips[trimIn].TrimIn;
            TypeOut = trimOut < 0 ? TrimType.None : Clips[trimOut].TrimOut;
            return trimIn >= 0 || trimOut >= 0;
        }

        public bool GetMinMax(out MTime startTime, out MTime endTime)
        {
            startTime = Clips.Count > 0 ? Clips[0].RecIn : MTime.Zero;
            endTime = Clips.Count > 0 ? Clips.Max(c => (double)(c.RecIn + c.Duration)) : 0.0;
            return Clips.Count > 0;
        }

        public ID GetVolumeID() { return Parts.Of(ObjectId, Parts.Volume); }
        public ID GetClipEntryId(uint clipIndex) { throw new NotSupportedException(); }
        public uint GetClipEntryIndex(uint clipEntryId) { throw new NotSupportedException(); }

        /// <summary>
        /// The engine suggests thumbnails from its content analysis, which the stand-in has none
        /// of (ContentAnalysisService.cs): it suggests none, and the clip's own range is shown.
        /// </summary>
        public ISuggestions GetSuggestions(uint clipIndex) { Clip(clipIndex); return null; }

        /// <summary>
        /// Where the clip lies on the track with its overlaps.
        /// </summary>
        public MTime GetPhysIn(uint clipIndex) { return Clip(clipIndex).RecIn - GetOverlapIn(clipIndex); }
        public MTime GetPhysOut(uint clipIndex) { return Clip(clipIndex).RecIn + Clip(clipIndex).Duration + GetOverlapOut(clipIndex); }
        public int GetZOrder(uint clipIndex) { throw new NotSupportedException(); }

        /// <summary>
        /// The id of the clip's audio panner; a clip without sound has none (ID.InvalidId).
        /// </summary>
        public ID GetAudioPannerId(uint clipIndex)
        {
            return (Clip(clipIndex).Categories & SourceCategories.Audio) == 0 ? ID.InvalidId : Parts.Of(Clip(clipIndex).ObjectId, Parts.Panner);
        }
        public ID GetVideoFormatterId(uint clipIndex) { throw new NotSupportedException(); }
        /// <summary>
        /// The clip's volume over time (null: the clip's volume was never set).
        /// </summary>
        public IFaderKeyFrameList GetFaderKeys(uint clipIndex) { return Clip(clipIndex).Fader == null ? null : new StandInKeyFrames(Clip(clipIndex).Fader, "Volume"); }

        /// <summary>
        /// The clip's panning over time (null: the clip was never panned).
        /// </summary>
        public IPannerKeyFrameList GetPannerKeys(uint clipIndex) { return Clip(clipIndex).Panner == null ? null : new StandInKeyFrames(Clip(clipIndex).Panner, "Pan"); }
        public IList<ITrackSection> GetClipRangeInfo(uint clipIndex) { throw new NotSupportedException(); }
        public IList<ITrackSection> GetGaps() { throw new NotSupportedException(); }

        /// <summary>
        /// The id of the clip's video formatter (it scales the clip's picture into the movie's
        /// frame by the clip's formatter modes, SourceSettings): the clip's number with the top
        /// bit set; a clip without video has none (ID.InvalidId).
        /// </summary>
        public ID GetFormatter(uint clipIndex)
        {
            return (Clip(clipIndex).Categories & SourceCategories.Video) == 0 ? ID.InvalidId : Parts.Of(Clip(clipIndex).ObjectId, Parts.Formatter);
        }

        /// <summary>
        /// The clip's own framing (pan and zoom) of its picture: the setting it was given, else
        /// the whole picture, still; a clip without video has none.
        /// </summary>
        public IOperatorProperty GetFormatterCustomProperty(uint clipIndex)
        {
            return (Clip(clipIndex).Categories & SourceCategories.Video) == 0 ? null : Clip(clipIndex).ClipExtras.Formatter ?? CustomFormatter.Default(Clip(clipIndex).Duration);
        }
        public FormatterScalerModes GetFormatterScalerMode(uint clipIndex) { return SourceSettings.Of(Clip(clipIndex)).ScalerMode; }
        public FormatterAlphaModes GetFormatterAlphaMode(uint clipIndex) { return SourceSettings.Of(Clip(clipIndex)).AlphaMode; }
        public IClipboardObject GetFadeInClipboard(uint clipIndex) { return FadeClipboard.Copy(TransitionType.FadeIn, Clip(clipIndex).FadeIn); }
        public IClipboardObject GetFadeOutClipboard(uint clipIndex) { return FadeClipboard.Copy(TransitionType.FadeOut, Clip(clipIndex).FadeOut); }

        /// <summary>
        /// A copy of the clip's effects (null: it has none).
        /// </summary>
        public IClipboardObject GetEffectsClipboard(uint clipIndex) { return EffectsClipboard.Copy(Clip(clipIndex).ClipExtras.Effects); }
    }

    public class StandInSequence : StandInObject, ISequence, ISource
    {
        public StandInSequence(SequenceDocument document, ID id, VideoFormat videoFormat)
            : base(document, id, document.Name)
        {
            VideoFormat = videoFormat;
        }

        internal List<StandInTrack> Tracks = new List<StandInTrack>();
        internal VideoFormat VideoFormat;
        internal SequenceMarks Marks = new SequenceMarks();
        /// <summary>
        /// The tracks, marks and sources' settings from before a preview (a simulated edit), while
        /// one is shown.
        /// </summary>
        internal List<SequenceTrackState> SimulationBase;
        internal SequenceMarks SimulationMarks;
        internal Dictionary<ObjectIdentifier, SourceSettings> SimulationSettings;

        public override ObjectType ObjectType { get { return ObjectType.Sequence; } }
        internal override SourceExtras Extras { get { return Marks.Extras; } }

        private StandInTrack Track(uint trackIndex)
        {
            if (trackIndex >= Tracks.Count)
                throw new ArgumentOutOfRangeException("trackIndex");
            return Tracks[(int)trackIndex];
        }

        public MTime ClipIn { get { return MTime.Zero; } }
        public MTime ClipOut { get { MTime min, max; GetMinMax(out min, out max); return max; } }
        public MTime ClipDuration { get { return ClipOut; } }

        /// <summary>
        /// The movie's video format, the same all through.
        /// </summary>
        public bool GetVideoSourceInfo(MTime position, out VideoSourceInfo info)
        {
            info = new VideoSourceInfo { VideoFormat = VideoFormat, FrameStart = MTime.Zero };
            return true;
        }

        public SourceCategories Categories { get { return SourceCategories.AV; } }

        public uint GetTrackCount() { return (uint)Tracks.Count; }
        public uint GetMainTrackIndex() { return (uint)Math.Max(0, Tracks.FindIndex(t => t.IsMain)); }
        public uint GetStoryTrackIndex() { return (uint)Math.Max(0, Tracks.FindIndex(t => t.IsStory)); }
        public ID GetTrackId(uint trackIndex) { return Track(trackIndex).ObjectId; }
        public ITrack GetTrack(uint trackIndex) { return trackIndex < Tracks.Count ? Tracks[(int)trackIndex] : null; }
        public string GetTrackName(uint trackIndex) { return Track(trackIndex).Name; }
        public bool IsTrackProtected(uint trackIndex) { return Track(trackIndex).Protected; }
        public bool IsTrackCollapsed(uint trackIndex) { return Track(trackIndex).Collapsed; }
        public bool IsTrackNarrator(uint trackIndex) { return Track(trackIndex).IsNarrator; }
        public SourceCategories GetTrackAllowedSourceCategories(uint trackIndex) { Track(trackIndex); return SourceCategories.AV; }
        public SourceCategories GetTrackSourceCategories(uint trackIndex) { return Track(trackIndex).Categories; }
        public uint GetTrackSubLevel(uint trackIndex) { Track(trackIndex); return 0; }
        public double GetTrackLevel(uint trackIndex) { return Track(trackIndex).Level; }
        public string GetTrackLanguage(uint trackIndex) { Track(trackIndex); return string.Empty; }
        public bool IsTrimMode() { return Tracks.Any(t => t.Clips.Any(c => c.TrimIn != TrimType.None || c.TrimOut != TrimType.None)); }
        public bool Selection_IsActive() { return Tracks.Any(t => t.Clips.Any(c => c.Selected)); }
        public bool GetSelectedRange(out MTime start, out MTime end) { return GetActiveRange(out start, out end); }

        public bool GetFocus(out uint trackIndex, out uint clipIndex)
        {
            trackIndex = Marks.FocusTrack;
            clipIndex = Marks.FocusClip;
            return Marks.HasFocus && trackIndex < Tracks.Count && clipIndex < Tracks[(int)trackIndex].Clips.Count;
        }

        /// <summary>
        /// The storyline: the clips of the story track, one item each, in their order, and after them
        /// the open end, a gap (no clip index) of infinite length, where a drop after the last clip lands.
        /// </summary>
        public IList<IStoryItem> GetStorylineItems(bool bIgnoreSelection)
        {
            List<StandInClip> clips = Tracks.Count == 0 ? new List<StandInClip>() : Tracks[(int)GetStoryTrackIndex()].Clips;
            List<IStoryItem> items = clips.Select((c, i) => (IStoryItem)new StoryItem { Start = c.RecIn, Duration = c.Duration, Id = ((ObjectIdentifier)c.ObjectId).Number, ClipIndex = (uint)i }).ToList();
            items.Add(new StoryItem { Start = clips.Count == 0 ? MTime.Zero : clips.Last().RecIn + clips.Last().Duration, Duration = MTime.PInfinity, ClipIndex = uint.MaxValue });
            return items;
        }

        private class StoryItem : IStoryItem
        {
            public MTime Start { get; set; }
            public MTime Duration { get; set; }
            public uint Id { get; set; }
            public uint ClipIndex { get; set; }
        }

        /// <summary>
        /// The play range that the timeline set, if any.
        /// </summary>
        public bool GetActiveRange(out MTime start, out MTime end)
        {
            start = Marks.HasRange ? Marks.RangeStart : MTime.Zero;
            end = Marks.HasRange ? Marks.RangeEnd : MTime.Zero;
            return Marks.HasRange;
        }

        public void GetMinMax(out MTime min, out MTime max)
        {
            min = MTime.Zero;
            max = MTime.Zero;
            foreach (StandInTrack track in Tracks)
            {
                MTime start, end;
                if (track.GetMinMax(out start, out end) && end > max)
                    max = end;
            }
        }

        public bool GetTrackAndIndex(ID id, out uint trackIndex, out uint clipIndex)
        {
            for (trackIndex = 0; trackIndex < Tracks.Count; trackIndex++)
            {
                clipIndex = Tracks[(int)trackIndex].GetClipIndex(id);
                if (clipIndex != uint.MaxValue)
                    return true;
            }
            trackIndex = 0;
            clipIndex = 0;
            return false;
        }

        public bool GetRange(uint trackIndex, MTime startTime, MTime endTime, out uint startClipIndex, out uint endClipIndex)
        {
            return Track(trackIndex).GetRange(startTime, endTime, out startClipIndex, out endClipIndex);
        }

        /// <summary>
        /// The tracks and their clips as they are now, as a command keeps them for undo.
        /// </summary>
        internal List<SequenceTrackState> GetState()
        {
            return Tracks.Select(t => new SequenceTrackState
            {
                Id = (ObjectIdentifier)t.ObjectId,
                Name = t.Name,
                IsNarrator = t.IsNarrator, IsMain = t.IsMain, IsStory = t.IsStory, Protected = t.Protected, Collapsed = t.Collapsed,
                Level = t.Level, Categories = t.Categories, Metadata = t.GetMetadata(TrackMetadataTag),
                Clips = t.Clips.Select(SequenceClipState.Of).ToList(), Effects = Parts.Copy(t.TrackEffects),
            }).ToList();
        }

        internal void SetState(List<SequenceTrackState> state)
        {
            Tracks = state.Select(t => new StandInTrack(this, t.Id, t.Name)
            {
                IsNarrator = t.IsNarrator, IsMain = t.IsMain, IsStory = t.IsStory, Protected = t.Protected, Collapsed = t.Collapsed,
                Level = t.Level, Categories = t.Categories == SourceCategories.None ? SourceCategories.AV : t.Categories,
                Clips = t.Clips.Select(c => c.ToClip(Document, c.Id)).ToList(),
                TrackEffects = Parts.Copy(t.Effects) ?? new EffectList(),
            }).ToList();
            foreach (SequenceTrackState track in state.Where(t => t.Metadata != null))
                Tracks.First(t => t.ObjectId.Equals(track.Id)).SetMetadata(TrackMetadataTag, track.Metadata);
            Document.Reserve(Tracks.SelectMany(t => t.TrackEffects.Items.Concat(t.Clips.SelectMany(c => c.ClipExtras.AllEffects))).Select(e => e.Number));
        }

        /// <summary>
        /// The tag of a track's metadata that the timeline stores and reads back.
        /// </summary>
        internal const string TrackMetadataTag = "MetaData";

        public uint GetTrackIndex(uint trackEntryId) { throw new NotSupportedException(); }
        public Routings GetAllowedRoutings(SourceCategories categories) { throw new NotSupportedException(); }
        public Routings GetRoutings(SourceCategories categories) { throw new NotSupportedException(); }
        public ImageParameterUsageFlags[] SupportedParameterUsages { get { throw new NotSupportedException(); } }
        public ICacheRequest GetImage(ICacheDataTarget target, ImageParameters parameters, ThumbnailRequestOptions options, object state) { throw new NotSupportedException(); }
        public bool GetWavInfo(double SamplesPerSec, out Wavform WavInfo) { throw new NotSupportedException(); }
        public ICacheRequest GetWav(ICacheDataTarget target, Wavform WavInfo, ThumbnailRequestOptions options, object state) { throw new NotSupportedException(); }
        public bool GetAudioSourceInfo(MTime position, out AudioSourceInfo info) { throw new NotSupportedException(); }
        public MTime GetMediaStart() { throw new NotSupportedException(); }
        public MTime GetMediaEnd() { throw new NotSupportedException(); }
        public IClipboardObject EffectsClipboard { get { throw new NotSupportedException(); } }
        public IEffectCollection SourceEffects { get { throw new NotSupportedException(); } }
        public double Volume { get { return SourceSettings.Of(this).Volume; } }
        public uint GetTrackEntryId(uint trackIndex) { throw new NotSupportedException(); }
        /// <summary>
        /// A copy of the track's own effects (null: it has none).
        /// </summary>
        public IClipboardObject GetTrackEffectsClipboard(uint trackIndex) { return EngineStandIn.EffectsClipboard.Copy(Track(trackIndex).TrackEffects); }

        /// <summary>
        /// A copy of the selected clips (null: none is selected).
        /// </summary>
        public IClipboardObject Clipboard
        {
            get
            {
                int first = Tracks.FindIndex(t => t.Clips.Any(c => c.Selected));
                return first < 0 ? null : SequenceClipboard.Copy(Tracks.Skip(first), (uint)first);
            }
        }

        /// <summary>
        /// A copy of the storyline's selected items (null: none is selected).
        /// </summary>
        public IClipboardObject StorylineClipboard
        {
            get { return Tracks.Count == 0 ? null : SequenceClipboard.Copy(new[] { Tracks[(int)GetStoryTrackIndex()] }, GetStoryTrackIndex()); }
        }

        /// <summary>
        /// The trim in focus: the trim points of the first track that has any.
        /// </summary>
        public bool GetTrimFocus(out uint trackindex, out uint clipIndex, out TrimType trimType, out TrimPosition trimPosition)
        {
            uint clipSecond;
            TrimType typeSecond;
            TrimPosition positionSecond;
            if (!GetTrimFocusInfo(out trackindex, out clipIndex, out clipSecond, out trimType, out typeSecond, out trimPosition, out positionSecond))
                return false;
            if (trimType == TrimType.None)
            {
                clipIndex = clipSecond;
                trimType = typeSecond;
                trimPosition = positionSecond;
            }
            return true;
        }

        /// <summary>
        /// The trim in focus: first the clip whose end, then the clip whose start is trimmed.
        /// </summary>
        public bool GetTrimFocusInfo(out uint trackindex, out uint clipIndexPrime, out uint clipIndexSecond, out TrimType trimTypePrime, out TrimType trimTypeSecond, out TrimPosition trimPositionPrime, out TrimPosition trimPositionSecond)
        {
            trackindex = (uint)Math.Max(0, Tracks.FindIndex(t => t.Clips.Any(c => c.TrimIn != TrimType.None || c.TrimOut != TrimType.None)));
            trimPositionPrime = TrimPosition.Out;
            trimPositionSecond = TrimPosition.In;
            clipIndexPrime = clipIndexSecond = 0;
            trimTypePrime = trimTypeSecond = TrimType.None;
            return Tracks.Count > 0 && Tracks[(int)trackindex].Trim_GetSelection(out clipIndexSecond, out trimTypeSecond, out clipIndexPrime, out trimTypePrime);
        }

        /// <summary>
        /// Where the trim in focus lies: the end (or fade-out start) of the clip whose end is
        /// trimmed, and the start (or fade-in end) of the clip whose start is trimmed.
        /// </summary>
        public bool GetTrimMonitorPositions(out MTime timePrime, out ID idPrime, out MTime timeSecond, out ID idSecond)
        {
            uint trackIndex, clipPrime, clipSecond;
            TrimType typePrime, typeSecond;
            TrimPosition positionPrime, positionSecond;
            bool trim = GetTrimFocusInfo(out trackIndex, out clipPrime, out clipSecond, out typePrime, out typeSecond, out positionPrime, out positionSecond);
            StandInTrack track = trim ? Tracks[(int)trackIndex] : null;
            idPrime = typePrime == TrimType.None ? null : track.GetClipId(clipPrime);
            idSecond = typeSecond == TrimType.None ? null : track.GetClipId(clipSecond);
            timePrime = idPrime == null ? MTime.Unassigned : typePrime == TrimType.Fade ? track.GetRecFadeOut(clipPrime) : track.GetRecIn(clipPrime) + track.GetDuration(clipPrime);
            timeSecond = idSecond == null ? MTime.Unassigned : typeSecond == TrimType.Fade ? track.GetRecFadeIn(clipSecond) : track.GetRecIn(clipSecond);
            return trim;
        }

        public MTime GetTrimFocusPosition()
        {
            MTime timePrime, timeSecond;
            ID idPrime, idSecond;
            GetTrimMonitorPositions(out timePrime, out idPrime, out timeSecond, out idSecond);
            return idSecond != null ? timeSecond : timePrime;
        }

        /// <summary>
        /// How far the clip was trimmed since the version of the document: how its mark in and
        /// out, its fades and its start and end on the track moved; false when the version is not
        /// kept or the clip is not in it and in the movie now.
        /// </summary>
        public bool GetTrimmedAmounts(uint referenceDocVersion, ID objectIdCompare, out MTime trimIn, out MTime trimFadeIn, out MTime trimOut, out MTime trimFadeOut, out MTime trimRecIn, out MTime trimRecOut)
        {
            ClipTimes then = Document.ClipAt(referenceDocVersion, objectIdCompare);
            StandInClip now = Tracks.SelectMany(t => t.Clips).FirstOrDefault(c => c.ObjectId.Equals(objectIdCompare));
            if (then == null || now == null)
            {
                trimIn = trimFadeIn = trimOut = trimFadeOut = trimRecIn = trimRecOut = MTime.Zero;
                return false;
            }
            trimIn = now.MarkIn - then.MarkIn;
            trimOut = now.MarkIn + now.Duration - (then.MarkIn + then.Duration);
            trimFadeIn = now.FadeIn - then.FadeIn;
            trimFadeOut = now.FadeOut - then.FadeOut;
            trimRecIn = now.RecIn - then.RecIn;
            trimRecOut = now.RecIn + now.Duration - (then.RecIn + then.Duration);
            return true;
        }

        /// <summary>
        /// The player's node of an object of the movie (its volume, or a clip's panner): the
        /// object's number.
        /// </summary>
        public uint GetNodeIdentifier(ID obj, IdentifierType eType)
        {
            ObjectIdentifier id = obj as ObjectIdentifier;
            return id == null ? uint.MaxValue : id.Number;
        }
        public IKeyFrameList GetMagneticPoints(MagneticPointType type) { throw new NotSupportedException(); }
        public ITransitionToken QueryTransition(ITransitionToken token, uint trackIndex, MTime MTRecIn, MTime MTDuration, SequenceEditMode mode, bool bStaticBehaviour, uint snap) { throw new NotSupportedException(); }

        private IEnumerable<StandInTrack> Selected(TrackSelector selector)
        {
            if (selector == TrackSelector.MainTrack)
                return Tracks.Count == 0 ? Tracks : new[] { Tracks[(int)GetMainTrackIndex()] }.ToList();
            return selector == TrackSelector.ActiveTracks ? Tracks.Where(t => !t.Protected) : Tracks;
        }

        /// <summary>
        /// The edits of the tracks: where their clips start and end, in order.
        /// </summary>
        private List<double> Edits(TrackSelector selector)
        {
            return Selected(selector).SelectMany(t => t.Clips).SelectMany(c => new[] { (double)c.RecIn, (double)(c.RecIn + c.Duration) }).Distinct().OrderBy(e => e).ToList();
        }

        /// <summary>
        /// The position moves onto the nearest edit of any track (or the start) within the frames.
        /// </summary>
        public MTime SnapToMagnetic(MTime position, int snapFrames)
        {
            double range = VideoFormat.FrameLength.IsAssigned ? snapFrames * (double)VideoFormat.FrameLength : 0;
            double nearest = Edits(TrackSelector.All).Concat(new[] { 0.0 }).OrderBy(e => Math.Abs(e - (double)position)).First();
            return Math.Abs(nearest - (double)position) <= range ? new MTime(nearest) : position;
        }

        /// <summary>
        /// The next (or previous) place where a gap of the tracks begins: the end of clips that
        /// no clip goes on from, and the start when the first clip begins later; Unassigned when
        /// there is none.
        /// </summary>
        public MTime SnapToGap(MTime position, TrackSelector track, bool forwards)
        {
            List<double> gaps = new List<double>();
            foreach (StandInTrack selected in Selected(track))
            {
                List<StandInClip> clips = selected.Clips.OrderBy(c => (double)c.RecIn).ToList();
                if (clips.Count > 0 && clips[0].RecIn > 0)
                    gaps.Add(0);
                double covered = double.NegativeInfinity;
                for (int i = 0; i < clips.Count; i++)
                {
                    covered = Math.Max(covered, (double)(clips[i].RecIn + clips[i].Duration));
                    if (i + 1 == clips.Count || clips[i + 1].RecIn > covered)
                        gaps.Add(covered);
                }
            }
            return Next(gaps, position, forwards);
        }

        /// <summary>
        /// The next (or previous) edit of the tracks; Unassigned when there is none.
        /// </summary>
        public MTime SnapToNonGap(MTime position, TrackSelector track, bool forwards)
        {
            return Next(Edits(track), position, forwards);
        }

        private static MTime Next(IEnumerable<double> times, MTime position, bool forwards)
        {
            List<double> found = forwards ? times.Where(t => t > (double)position).ToList() : times.Where(t => t < (double)position).ToList();
            return found.Count == 0 ? MTime.Unassigned : new MTime(forwards ? found.Min() : found.Max());
        }
    }

    /// <summary>
    /// What a movie document holds: its video format, tracks and clips, the sequence's marks
    /// (markers among them) and metadata, the sources' settings (volume, speed, scaling), the
    /// titles of its title clips, and the last number its objects took.
    /// </summary>
    [Serializable]
    public class MovieState
    {
        public VideoFormat VideoFormat;
        public List<SequenceTrackState> Tracks;
        public SequenceMarks Marks;
        public Dictionary<string, string> Metadata;
        public Dictionary<ObjectIdentifier, SourceSettings> Settings;
        public Dictionary<ObjectIdentifier, TitleState> Titles;
        public uint LastObjectNumber;
    }

    /// <summary>
    /// Where a clip lies: its place on the track, the part of its media and its fades.
    /// </summary>
    public class ClipTimes
    {
        public MTime RecIn;
        public MTime MarkIn;
        public MTime Duration;
        public MTime FadeIn;
        public MTime FadeOut;
    }

    [Serializable]
    public class SequenceTrackState
    {
        public ObjectIdentifier Id;
        public string Name;
        public bool IsNarrator;
        public bool IsMain;
        public bool IsStory;
        public bool Protected;
        public bool Collapsed;
        public double Level;
        public SourceCategories Categories;
        public string Metadata;
        public List<SequenceClipState> Clips;
        public EffectList Effects;
    }

    /// <summary>
    /// What the sequence keeps beside its tracks: its play range, the clip in focus and its markers.
    /// </summary>
    [Serializable]
    public class SequenceMarks
    {
        public bool HasRange;
        public MTime RangeStart;
        public MTime RangeEnd;
        public bool HasFocus;
        public uint FocusTrack;
        public uint FocusClip;
        public SourceExtras Extras = new SourceExtras();    // the sequence's markers

        public SequenceMarks Copy()
        {
            SequenceMarks copy = (SequenceMarks)MemberwiseClone();
            copy.Extras = Parts.Copy(Extras);
            return copy;
        }
    }

    [Serializable]
    public class SequenceClipState
    {
        public ObjectIdentifier Id;
        public string Name;
        public ObjectType Type;
        public Guid MediaGuid;
        public SourceCategories Categories;
        public MTime RecIn;
        public MTime MarkIn;
        public MTime Duration;
        public MTime FadeIn;
        public MTime FadeOut;
        public EffectProperty FadeInTransition;
        public EffectProperty FadeOutTransition;
        public bool Selected;
        public TrimType TrimIn;
        public TrimType TrimOut;
        public AudioKeys Fader;
        public AudioKeys Panner;
        public ClipContent Content;
        public SourceExtras Extras;

        internal static SequenceClipState Of(StandInClip c)
        {
            return new SequenceClipState
            {
                Id = (ObjectIdentifier)c.ObjectId, Name = c.Name, Type = c.Type, MediaGuid = c.MediaGuid, Categories = c.Categories,
                RecIn = c.RecIn, MarkIn = c.MarkIn, Duration = c.Duration, FadeIn = c.FadeIn, FadeOut = c.FadeOut, Selected = c.Selected,
                FadeInTransition = c.FadeInTransition, FadeOutTransition = c.FadeOutTransition,
                TrimIn = c.TrimIn, TrimOut = c.TrimOut, Fader = AudioKeys.Copy(c.Fader), Panner = AudioKeys.Copy(c.Panner),
                Content = ClipContent.Of(c),
                Extras = Parts.Copy(c.ClipExtras),
            };
        }

        internal StandInClip ToClip(SequenceDocument document, ObjectIdentifier id)
        {
            return ClipContent.Restore(Content, new StandInClip(document, id, Name, Type, MediaGuid, Categories)
            {
                RecIn = RecIn, MarkIn = MarkIn, Duration = Duration, FadeIn = FadeIn, FadeOut = FadeOut, Selected = Selected,
                FadeInTransition = FadeInTransition, FadeOutTransition = FadeOutTransition,
                TrimIn = TrimIn, TrimOut = TrimOut, Fader = AudioKeys.Copy(Fader), Panner = AudioKeys.Copy(Panner),
                ClipExtras = Parts.Copy(Extras) ?? new SourceExtras(),
            });
        }
    }

    /// <summary>
    /// A clip's volume or panning over time: keys at times of the clip's media, each with its
    /// values (volume; or x, y and LFE), straight lines between them, and the values that hold
    /// all through where there is no key; and the panning's focus.
    /// </summary>
    [Serializable]
    public class AudioKeys
    {
        public double[] Values;
        public List<AudioKey> Keys = new List<AudioKey>();
        public uint Focus;

        internal static AudioKeys Copy(AudioKeys keys)
        {
            return keys == null ? null : new AudioKeys
            {
                Values = (double[])keys.Values.Clone(), Focus = keys.Focus,
                Keys = keys.Keys.Select(k => new AudioKey { Position = k.Position, Values = (double[])k.Values.Clone() }).ToList(),
            };
        }

        internal double[] ValuesAt(MTime time)
        {
            if (Keys.Count == 0)
                return Values;
            int next = Keys.FindIndex(k => k.Position >= time);
            if (next == 0 || next < 0)
                return Keys[next == 0 ? 0 : Keys.Count - 1].Values;
            AudioKey before = Keys[next - 1], after = Keys[next];
            double part = (time - before.Position) / (after.Position - before.Position);
            return before.Values.Select((v, i) => v + (after.Values[i] - v) * part).ToArray();
        }
    }

    [Serializable]
    public class AudioKey
    {
        public MTime Position;
        public double[] Values;
    }

    /// <summary>
    /// The keys of a clip's volume or panning, as the timeline reads them.
    /// </summary>
    public class StandInKeyFrames : List<IKeyFrame>, IFaderKeyFrameList, IPannerKeyFrameList
    {
        private readonly AudioKeys _keys;

        public StandInKeyFrames(AudioKeys keys, string property)
            : base(keys.Keys.Select(k => (IKeyFrame)new KeyFrame { Position = k.Position, Property = property }))
        {
            _keys = keys;
        }

        private class KeyFrame : IKeyFrame
        {
            public MTime Position { get; set; }
            public string Property { get; set; }
        }

        public uint FindIndex(MTime time)
        {
            int index = _keys.Keys.FindIndex(k => k.Position >= time);
            return (uint)(index < 0 ? Count : index);
        }

        public double GetValue(MTime time)
        {
            return _keys.ValuesAt(time)[0];
        }

        /// <summary>
        /// A key within snap of the time (the time moves onto it), else the stretch between keys
        /// that the time lies in: a ramp where the volume changes, otherwise a level.
        /// </summary>
        public FaderKeyType GetType(ref MTime time, MTime snap)
        {
            MTime at = time;
            AudioKey key = _keys.Keys.FirstOrDefault(k => Math.Abs(k.Position - at) <= snap);
            if (key != null)
            {
                time = key.Position;
                return FaderKeyType.KeyFrame;
            }
            int next = _keys.Keys.FindIndex(k => k.Position > at);
            return next > 0 && _keys.Keys[next - 1].Values[0] != _keys.Keys[next].Values[0] ? FaderKeyType.Ramp : FaderKeyType.Level;
        }

        public bool GetValues(MTime time, ref double dXPos, ref double dYPos, ref double dLFE, ref double dFocus)
        {
            double[] values = _keys.ValuesAt(time);
            dXPos = values[0];
            dYPos = values[1];
            dLFE = values[2];
            dFocus = _keys.Focus;
            return true;
        }

        public uint GetFocus() { return _keys.Focus; }
    }

    public partial class DocumentManager
    {
        /// <summary>
        /// A new, empty movie with the number of tracks.
        /// </summary>
        public uint NewSequenceDocument(uint trackCount, VideoFormat videoFormat, AudioFormat audioFormat, string tempName)
        {
            return Add(id => new SequenceDocument(id, trackCount, videoFormat, tempName)).DocumentId;
        }
    }
}
