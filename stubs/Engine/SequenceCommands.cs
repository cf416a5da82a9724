// Stand-in for the native media engine, which is outside this code: the sequence edit commands
// that the movie editor's timeline and voice-over run (part 004's ISequenceInsertCommand,
// ISequenceInsertNarrationCommand, ISequenceSetTransitionDurationCommand), its audio level
// commands on a clip's volume and panning keys (ISequenceTrackKnobCommand,
// ISequenceVolumeKeyframeCommand, ISequenceTrackPanKnobCommand, ISequenceTrackPanning...Command)
// and the soundstage editor runs (ISequenceSetSoundstageVariationCommand) on the movie document of
// SequenceDocument.cs. A command remembers the track it changed and puts it back on
// undo.
using System;
using System.Collections.Generic;
using System.Linq;
using Braveren.AppFramework;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;
using Braveren.TaltaNia.Commands.Sequence;

namespace EngineStandIn
{
    /// <summary>
    /// What the sequence edits share: the sequence they edit, the edit mode, and undo by putting
    /// the tracks, marks and sources' settings back as they were.
    /// </summary>
    [Serializable]
    public abstract partial class SequenceEditCommandBase : EngineCommand, ISequenceEditCommand
    {
        private ObjectIdentifier _sequence;
        private List<SequenceTrackState> _before;
        private List<SequenceTrackState> _after;
        private SequenceMarks _marksBefore;
        private SequenceMarks _marksAfter;
        private Dictionary<ObjectIdentifier, SourceSettings> _settingsBefore;
        private Dictionary<ObjectIdentifier, SourceSettings> _settingsAfter;

        protected SequenceEditMode EditMode { get; private set; }

        public bool SetSequence(ID id)
        {
            _sequence = id as ObjectIdentifier;
            return _sequence != null;
        }

        public void SetEditMode(SequenceEditMode editMode)
        {
            EditMode = editMode;
        }

        protected SequenceDocument Document
        {
            get
            {
                return _sequence == null ? null
                    : PublicInterface.Get<IDocumentManager>().GetDocument(_sequence.DocumentId) as SequenceDocument;
            }
        }

        protected StandInSequence Sequence
        {
            get
            {
                SequenceDocument document = Document;
                return document != null && document.Sequence.ObjectId.Equals(_sequence) ? document.Sequence : null;
            }
        }

        public override CommandContext OperationContext
        {
            get { return Document == null ? CommandContext.Empty : Document.Context; }
        }

        /// <summary>
        /// Tested on the state Do starts from: while a preview is shown, a copy of the sequence as
        /// it was before the preview.
        /// </summary>
        public override bool CanDo()
        {
            StandInSequence sequence = Sequence;
            List<SequenceTrackState> simulationBase = sequence == null ? null : sequence.SimulationBase;
            if (simulationBase != null)
            {
                StandInSequence start = new StandInSequence(Document, sequence.ObjectId, sequence.VideoFormat) { Marks = (sequence.SimulationMarks ?? sequence.Marks).Copy() };
                start.SetState(simulationBase);
                sequence = start;
            }
            return sequence != null && CanEdit(sequence);
        }

        protected abstract bool CanEdit(StandInSequence sequence);

        /// <summary>
        /// Makes the edit; returns the objects it changed.
        /// </summary>
        protected abstract IEnumerable<ID> Edit(StandInSequence sequence);

        /// <summary>
        /// A preview is taken back first, so that previews replace each other and the edit that
        /// ends them starts from where they began; a preview keeps that state for its cancelling.
        /// </summary>
        public override void Do()
        {
            StandInSequence sequence = Sequence;
            if (sequence.SimulationBase != null)
            {
                sequence.SetState(sequence.SimulationBase);
                sequence.Marks = sequence.SimulationMarks.Copy();
                SourceSettings.SetState(Document, sequence.SimulationSettings);
            }
            _before = sequence.GetState();
            _marksBefore = sequence.Marks.Copy();
            _settingsBefore = SourceSettings.GetState(Document);
            sequence.SimulationBase = Simulate ? _before : null;
            sequence.SimulationMarks = Simulate ? _marksBefore : null;
            sequence.SimulationSettings = Simulate ? _settingsBefore : null;
            ID[] changed = Edit(sequence).ToArray();
            _after = sequence.GetState();
            _marksAfter = sequence.Marks.Copy();
            _settingsAfter = SourceSettings.GetState(Document);
            Success = true;
            Document.OnChanged(DocumentChangeType.Modified, changed);
        }

        /// <summary>
        /// Takes back the sequence's preview.
        /// </summary>
        public override ICommand CancelSimulationCommand
        {
            get
            {
                CancelSimulationSequenceCommand cancel = new CancelSimulationSequenceCommand { Simulate = true };
                cancel.SetSequence(_sequence);
                return cancel;
            }
        }

        public override void Undo()
        {
            Restore(_before, _marksBefore, _settingsBefore);
        }

        public override void Redo()
        {
            Restore(_after, _marksAfter, _settingsAfter);
        }

        private void Restore(List<SequenceTrackState> state, SequenceMarks marks, Dictionary<ObjectIdentifier, SourceSettings> settings)
        {
            StandInSequence sequence = Sequence;
            sequence.SetState(state);
            sequence.Marks = marks.Copy();
            SourceSettings.SetState(Document, settings);
            Document.OnChanged(DocumentChangeType.UndoRedo, sequence.Tracks.Select(t => t.ObjectId).ToArray());
        }

        /// <summary>
        /// A clip of the library record (its media from its start, a scene's from the scene's start;
        /// a montage of a montage's record), or null for records the library doesn't hold.
        /// </summary>
        internal static StandInClip NewClip(SequenceDocument document, Guid recordGuid, MTime markIn, MTime duration)
        {
            IDbObject item = PublicInterface.Get<IAssetDbQuery>().GetDbObject(recordGuid);
            if (item == null || item.Record == null)
                return null;
            DbRecord record = item.Record;
            StandInClip montage = MontageClip.New(document, record, markIn, duration);
            if (montage != null)
                return montage;
            string typeName = PublicInterface.Get<IAssetTypeRegistry>().GetTypeNameById(record.AssetType);
            ObjectType type = typeName == "Audio" ? ObjectType.Audio_Clip : typeName == "Picture" ? ObjectType.Still : ObjectType.AV_Clip;
            SourceCategories categories = typeName == "Audio" ? SourceCategories.Audio : typeName == "Picture" ? SourceCategories.Video : SourceCategories.AV;
            if (typeName == "Title" || typeName == "TitleProject")    // a title, with a titler of its own (TitleDocument.cs)
            {
                type = ObjectType.Title;
                categories = SourceCategories.Video;
            }
            DbFileRecord fileRecord = record as DbFileRecord;
            StandInClip clip = new StandInClip(document, document.NewId(), fileRecord != null ? fileRecord.DisplayName : record.Comment, type, record.Guid, categories);
            MTime clipIn, clipOut;
            MediaInfo.ClipInOut(record, categories, out clipIn, out clipOut);
            clip.MarkIn = markIn.IsAssigned ? markIn : clipIn;
            clip.Duration = duration.IsAssigned ? duration : record.Duration;
            return clip;
        }

        /// <summary>
        /// Puts the clips one after the other at the position: with a ripple edit the clips from
        /// there on move later by the inserted length, otherwise the inserted clips lie over them.
        /// </summary>
        protected IEnumerable<ID> InsertClips(StandInTrack track, MTime position, IList<StandInClip> clips)
        {
            double length = clips.Sum(c => (double)c.Duration);
            if (Ripples)
            {
                foreach (StandInClip later in track.Clips.Where(c => c.RecIn >= position))
                    later.RecIn = later.RecIn + length;
            }
            MTime recIn = position;
            foreach (StandInClip clip in clips)
            {
                clip.RecIn = recIn;
                recIn = recIn + clip.Duration;
            }
            track.Clips.AddRange(clips);
            track.Clips = track.Clips.OrderBy(c => (double)c.RecIn).ToList();
            return clips.Select(c => c.ObjectId).Concat(new ID[] { track.ObjectId });
        }
    }

    /// <summary>
    /// Takes back the preview of a simulated sequence edit.
    /// </summary>
    [Serializable]
    public class CancelSimulationSequenceCommand : SequenceEditCommandBase, ICommand
    {
        public override Type CommandType { get { return typeof(ISequenceEditCommand); } }

        protected override bool CanEdit(StandInSequence sequence) { return true; }
        protected override IEnumerable<ID> Edit(StandInSequence sequence) { throw new NotSupportedException(); }

        public override void Do()
        {
            StandInSequence sequence = Sequence;
            Success = true;
            if (sequence == null || sequence.SimulationBase == null)
                return;
            sequence.SetState(sequence.SimulationBase);
            sequence.Marks = sequence.SimulationMarks.Copy();
            SourceSettings.SetState(Document, sequence.SimulationSettings);
            sequence.SimulationBase = null;
            sequence.SimulationMarks = null;
            sequence.SimulationSettings = null;
            Document.OnChanged(DocumentChangeType.UndoRedo, sequence.Tracks.Select(t => t.ObjectId).ToArray());
        }
    }

    /// <summary>
    /// Inserts library records (or scenes of them) as clips into a track at a position (or into a
    /// new track), and tells which clips it inserted.
    /// </summary>
    [Serializable]
    public class SequenceInsertCommand : SequenceEditCommandBase, ISequenceInsertCommand, ISequenceInsertCommandInfo
    {
        private readonly List<RecordInsertInfo> _records = new List<RecordInsertInfo>();
        private readonly List<IDInsertInfo> _ids = new List<IDInsertInfo>();
        private MTime _position;
        private uint _trackIndex;
        private bool _insertNewTrack;
        private string _newTrackName;

        public override Type CommandType { get { return typeof(ISequenceInsertCommand); } }

        public MTime Position { set { _position = value; } }
        public uint TrackIndex { set { _trackIndex = value; } }
        public bool InsertNewTrack { set { _insertNewTrack = value; } }
        public string NewTrackName { set { _newTrackName = value; } }
        public bool ReplaceExistingClip { set { } }
        public int SnapFrames { set { } }
        public bool AutoSnapFirstClip { set { } }
        public bool Is3DEnable { set { } }
        public SourceCategories Categories { set { } }
        public bool DeduceFormatFromFirstClip { set { } }

        public bool AddInsertInfo(RecordInsertInfo info)
        {
            _records.Add(info);
            return true;
        }

        /// <summary>
        /// Another document's object by its id (ContentClip.Source): a soundstage variation, or a
        /// movie's clip.
        /// </summary>
        public bool AddInsertInfo(IDInsertInfo info)
        {
            _ids.Add(info);
            return true;
        }

        public bool AddInsertInfo(SceneInsertInfo info) { _records.Add(new RecordInsertInfo(SceneOf(info.SuperRecordId, info.SubIdPath), info.MarkIn, info.Duration)); return true; }

        public ID[] InsertedClips { get; private set; }

        /// <summary>
        /// The scene's record: the sub-record of the path (Guid.Empty: the library holds none).
        /// </summary>
        internal static Guid SceneOf(Guid superRecord, uint[] subIdPath)
        {
            IAssetDbQuery query = PublicInterface.Get<IAssetDbQuery>();
            IDbObject super = query.GetDbObject(superRecord);
            DbSubRecord scene = super == null ? null : query.FindSubRecords(super.Record.Id).Select(id => query.GetDbObject(id).Record as DbSubRecord)
                .FirstOrDefault(r => r != null && r.SubIdPath.Select(n => (uint)n).SequenceEqual(subIdPath ?? new uint[0]));
            return scene == null ? Guid.Empty : scene.Guid;
        }

        /// <summary>
        /// Something to insert from the library, at a time, into a track that exists.
        /// </summary>
        protected override bool CanEdit(StandInSequence sequence)
        {
            return _records.Count + _ids.Count > 0 && _position.IsAssigned && _position >= 0
                && (_insertNewTrack || _trackIndex < sequence.Tracks.Count)
                && _records.All(r => PublicInterface.Get<IAssetDbQuery>().GetDbObject(r.RecordGuid) != null)
                && _ids.All(i => ContentClip.Source(i) != null);
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            StandInTrack track;
            if (_insertNewTrack)
            {
                track = new StandInTrack(sequence, sequence.Document.NewId(), _newTrackName ?? "Track " + (sequence.Tracks.Count + 1));
                sequence.Tracks.Add(track);
            }
            else
            {
                track = sequence.Tracks[(int)_trackIndex];
            }
            List<StandInClip> clips = _records.Select(r => NewClip(sequence.Document, r.RecordGuid, r.MarkIn, r.Duration)).ToList();
            clips.AddRange(_ids.Select(i => ContentClip.Of(sequence.Document, i)));
            InsertedClips = clips.Select(c => c.ObjectId).ToArray();
            return InsertClips(track, _position, clips);
        }

        public static void Register()
        {
            Register(typeof(SequenceInsertCommand), typeof(SequenceInsertNarrationCommand), typeof(SequenceSetTransitionDurationCommand),
                typeof(SequenceSetSoundstageVariationCommand));
            SequenceSelectCommand.Register();
            PasteCommandBase.Register();
            Register(typeof(SequenceTrackKnobCommand), typeof(SequenceVolumeKeyframeCommand), typeof(SequenceTrackPanKnobCommand),
                typeof(SequenceTrackPanningDeleteCommand), typeof(SequenceTrackPanningDeleteAllCommand));
        }
    }

    /// <summary>
    /// Inserts a recorded narration at a position, onto the narrator track (a new one named as
    /// asked, or the first narrator track), over what lies there.
    /// </summary>
    [Serializable]
    public class SequenceInsertNarrationCommand : SequenceEditCommandBase, ISequenceInsertNarrationCommand
    {
        private readonly List<RecordInsertInfo> _records = new List<RecordInsertInfo>();
        private MTime _position;
        private bool _insertNewTrack;
        private string _newTrackName;

        public override Type CommandType { get { return typeof(ISequenceInsertNarrationCommand); } }

        public MTime Position { set { _position = value; } }
        public bool InsertNewTrack { set { _insertNewTrack = value; } }
        public string NewTrackName { set { _newTrackName = value; } }
        public bool ReplaceExistingClip { set { } }
        public int SnapFrames { set { } }

        public bool AddInsertInfo(RecordInsertInfo info)
        {
            _records.Add(info);
            return true;
        }

        protected override bool CanEdit(StandInSequence sequence)
        {
            return _records.Count > 0 && _position.IsAssigned && _position >= 0
                && (_insertNewTrack || sequence.Tracks.Any(t => t.IsNarrator))
                && _records.All(r => PublicInterface.Get<IAssetDbQuery>().GetDbObject(r.RecordGuid) != null);
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            StandInTrack track = _insertNewTrack ? null : sequence.Tracks.First(t => t.IsNarrator);
            if (track == null)
            {
                track = new StandInTrack(sequence, sequence.Document.NewId(), _newTrackName ?? "Narration") { IsNarrator = true };
                sequence.Tracks.Add(track);
            }
            SetEditMode(SequenceEditMode.Overwrite);
            List<StandInClip> clips = _records.Select(r => NewClip(sequence.Document, r.RecordGuid, r.MarkIn, r.Duration)).ToList();
            return InsertClips(track, _position, clips);
        }
    }

    /// <summary>
    /// Sets how long a clip's fade in or fade out transition lasts. A transition lies within its
    /// clip: it is at least nothing and at most the clip's length less the other transition.
    /// </summary>
    [Serializable]
    public class SequenceSetTransitionDurationCommand : SequenceEditCommandBase, ISequenceSetTransitionDurationCommand
    {
        private uint _trackIndex;
        private uint _objectIndex;
        private MTime _duration;
        private TransitionType _type;

        public override Type CommandType { get { return typeof(ISequenceSetTransitionDurationCommand); } }

        public uint TrackIndex { set { _trackIndex = value; } }
        public uint ObjectIndex { set { _objectIndex = value; } }
        public MTime Duration { set { _duration = value; } }
        public TransitionType Type { set { _type = value; } }

        private StandInClip Clip(StandInSequence sequence)
        {
            if (_trackIndex >= sequence.Tracks.Count)
                return null;
            List<StandInClip> clips = sequence.Tracks[(int)_trackIndex].Clips;
            return _objectIndex < clips.Count ? clips[(int)_objectIndex] : null;
        }

        protected override bool CanEdit(StandInSequence sequence)
        {
            StandInClip clip = Clip(sequence);
            if (clip == null || _type == TransitionType.None || !_duration.IsAssigned || _duration < 0)
                return false;
            MTime other = _type == TransitionType.FadeIn ? clip.FadeOut : clip.FadeIn;
            return _duration + other <= clip.Duration;
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            StandInClip clip = Clip(sequence);
            if (_type == TransitionType.FadeIn)
                clip.FadeIn = _duration;
            else
                clip.FadeOut = _duration;
            return new[] { clip.ObjectId };
        }
    }

    /// <summary>
    /// Gives a soundstage clip of the sequence another variation: the clip takes the variation's
    /// name, length and selection where it lies, and the clips after it stay where they are.
    /// </summary>
    [Serializable]
    public class SequenceSetSoundstageVariationCommand : SequenceEditCommandBase, ISequenceSetSoundstageVariationCommand
    {
        private ID _clipId;
        private string _variationName;
        private string _organization;
        private string _cookie;
        private MTime _duration;

        public override Type CommandType { get { return typeof(ISequenceSetSoundstageVariationCommand); } }

        public ID VariationId { set { _clipId = value; } }
        public string VariationName { set { _variationName = value; } }
        public string Organization { set { _organization = value; } }
        public string SelectionCookie { set { _cookie = value; } }
        public MTime Duration { set { _duration = value; } }

        private StandInClip Clip(StandInSequence sequence)
        {
            return sequence.Tracks.SelectMany(t => t.Clips).FirstOrDefault(c => c.ObjectId.Equals(_clipId));
        }

        protected override bool CanEdit(StandInSequence sequence)
        {
            return Clip(sequence) != null && _duration.IsAssigned && _duration > 0;
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            StandInClip clip = Clip(sequence);
            clip.Name = _variationName ?? clip.Name;
            clip.Duration = _duration;
            SoundstageClip.Select(clip, _organization, _cookie);
            return new[] { clip.ObjectId };
        }
    }

    /// <summary>
    /// What the audio level edits share: the clip they change (a track's clip), the time in it
    /// (of the clip's media), and the key there.
    /// </summary>
    [Serializable]
    public abstract class AudioKeysCommandBase : SequenceEditCommandBase
    {
        private uint _trackIndex;
        private uint _objectIndex;
        protected MTime At;
        protected MTime Snap = MTime.Zero;

        public uint TrackIndex { set { _trackIndex = value; } }
        public uint ObjectIndex { set { _objectIndex = value; } }
        public MTime Position { set { At = value; } }
        public MTime SnapRange { set { Snap = value; } }

        /// <summary>
        /// The clip, when it is there and its track isn't protected.
        /// </summary>
        protected StandInClip Clip(StandInSequence sequence)
        {
            return _trackIndex < sequence.Tracks.Count && !sequence.Tracks[(int)_trackIndex].Protected && _objectIndex < sequence.Tracks[(int)_trackIndex].Clips.Count
                ? sequence.Tracks[(int)_trackIndex].Clips[(int)_objectIndex] : null;
        }

        /// <summary>
        /// The key nearest the time, within the snap range (null: none is).
        /// </summary>
        protected AudioKey KeyAt(AudioKeys keys)
        {
            return keys == null || !At.IsAssigned ? null
                : keys.Keys.Where(k => Math.Abs(k.Position - At) <= Snap).OrderBy(k => Math.Abs(k.Position - At)).FirstOrDefault();
        }

        /// <summary>
        /// Makes the values those at the time: the key there takes them; without keys (unless a
        /// key is asked for) they hold all through; otherwise a new key there has them.
        /// </summary>
        protected static void SetAt(AudioKeys keys, MTime time, AudioKey key, double[] values, bool addKey)
        {
            if (key != null)
                key.Values = values;
            else if (keys.Keys.Count == 0 && !addKey)
                keys.Values = values;
            else
                AddKey(keys, time, values);
        }

        protected static void AddKey(AudioKeys keys, MTime time, double[] values)
        {
            keys.Keys.RemoveAll(k => k.Position == time);
            keys.Keys.Add(new AudioKey { Position = time, Values = values });
            keys.Keys = keys.Keys.OrderBy(k => (double)k.Position).ToList();
        }
    }

    /// <summary>
    /// The volume knob: the clip's volume at the time becomes the knob's.
    /// </summary>
    [Serializable]
    public class SequenceTrackKnobCommand : AudioKeysCommandBase, ISequenceTrackKnobCommand
    {
        private double _volume;
        private bool _addKeyframe;

        public override Type CommandType { get { return typeof(ISequenceTrackKnobCommand); } }

        public double Volume { set { _volume = value; } }
        public bool bAddKeyframe { set { _addKeyframe = value; } }

        protected override bool CanEdit(StandInSequence sequence)
        {
            return Clip(sequence) != null && At.IsAssigned && !double.IsNaN(_volume);
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            StandInClip clip = Clip(sequence);
            clip.Fader = clip.Fader ?? new AudioKeys { Values = new[] { 1.0 } };
            SetAt(clip.Fader, At, KeyAt(clip.Fader), new[] { _volume }, _addKeyframe);
            return new[] { clip.ObjectId };
        }
    }

    /// <summary>
    /// Edits the keys of a clip's volume: adds a key, moves a key (by the shift, to the volume),
    /// deletes one or all. The panel's level, ramp, slip and set drags are not stood in for: the
    /// command can't run for them.
    /// </summary>
    [Serializable]
    public class SequenceVolumeKeyframeCommand : AudioKeysCommandBase, ISequenceVolumeKeyframeCommand
    {
        private double _volume;
        private MTime _shift = MTime.Zero;
        private SequenceVolumeKeyframeAction _action;

        public override Type CommandType { get { return typeof(ISequenceVolumeKeyframeCommand); } }

        public double Volume { set { _volume = value; } }
        public MTime Shift { set { _shift = value; } }
        public bool SnapVolume { set { } }
        public SequenceVolumeKeyframeAction Action { set { _action = value; } }

        protected override bool CanEdit(StandInSequence sequence)
        {
            StandInClip clip = Clip(sequence);
            if (clip == null || !At.IsAssigned)
                return false;
            switch (_action)
            {
                case SequenceVolumeKeyframeAction.AddKey: return At >= 0 && !double.IsNaN(_volume);
                case SequenceVolumeKeyframeAction.DeleteKey: return KeyAt(clip.Fader) != null;
                case SequenceVolumeKeyframeAction.DeleteAllKeys: return clip.Fader != null && clip.Fader.Keys.Count > 0;
                case SequenceVolumeKeyframeAction.Move: return KeyAt(clip.Fader) != null && _shift.IsAssigned && At + _shift >= 0 && !double.IsNaN(_volume);
                default: return false;
            }
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            StandInClip clip = Clip(sequence);
            clip.Fader = clip.Fader ?? new AudioKeys { Values = new[] { 1.0 } };
            AudioKey key = KeyAt(clip.Fader);
            if (_action == SequenceVolumeKeyframeAction.DeleteAllKeys)
                clip.Fader.Keys.Clear();
            else if (key != null)
                clip.Fader.Keys.Remove(key);
            if (_action == SequenceVolumeKeyframeAction.AddKey || _action == SequenceVolumeKeyframeAction.Move)
                AddKey(clip.Fader, _action == SequenceVolumeKeyframeAction.Move ? At + _shift : At, new[] { _volume });
            return new[] { clip.ObjectId };
        }
    }

    /// <summary>
    /// The pan knob: the clip's panning at the time becomes the knob's (a key there when one is
    /// asked for), and its focus the one given.
    /// </summary>
    [Serializable]
    public class SequenceTrackPanKnobCommand : AudioKeysCommandBase, ISequenceTrackPanKnobCommand
    {
        private double? _x;
        private double _y;
        private double _lfe;
        private uint? _focus;
        private bool _forceKeyframe;

        public override Type CommandType { get { return typeof(ISequenceTrackPanKnobCommand); } }

        public double XPos { set { _x = value; } }
        public double YPos { set { _y = value; } }
        public double LFE { set { _lfe = value; } }
        public uint Focus { set { _focus = value; } }
        public bool bBalance { set { } }
        public bool bForceKeyframe { set { _forceKeyframe = value; } }

        protected override bool CanEdit(StandInSequence sequence)
        {
            return Clip(sequence) != null && (_focus != null || (_x != null && At.IsAssigned));
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            StandInClip clip = Clip(sequence);
            clip.Panner = clip.Panner ?? new AudioKeys { Values = new[] { 0.5, 0.0, 0.0 } };
            if (_x != null)
                SetAt(clip.Panner, At, KeyAt(clip.Panner), new[] { _x.Value, _y, _lfe }, _forceKeyframe);
            if (_focus != null)
                clip.Panner.Focus = _focus.Value;
            return new[] { clip.ObjectId };
        }
    }

    /// <summary>
    /// Deletes the key of a clip's panning at the time.
    /// </summary>
    [Serializable]
    public class SequenceTrackPanningDeleteCommand : AudioKeysCommandBase, ISequenceTrackPanningDeleteCommand
    {
        public override Type CommandType { get { return typeof(ISequenceTrackPanningDeleteCommand); } }

        protected override bool CanEdit(StandInSequence sequence)
        {
            return Clip(sequence) != null && KeyAt(Clip(sequence).Panner) != null;
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            StandInClip clip = Clip(sequence);
            clip.Panner.Keys.Remove(KeyAt(clip.Panner));
            return new[] { clip.ObjectId };
        }
    }

    /// <summary>
    /// Takes all panning off a clip.
    /// </summary>
    [Serializable]
    public class SequenceTrackPanningDeleteAllCommand : AudioKeysCommandBase, ISequenceTrackPanningDeleteAllCommand
    {
        public override Type CommandType { get { return typeof(ISequenceTrackPanningDeleteAllCommand); } }

        protected override bool CanEdit(StandInSequence sequence)
        {
            return Clip(sequence) != null && Clip(sequence).Panner != null;
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            StandInClip clip = Clip(sequence);
            clip.Panner = null;
            return new[] { clip.ObjectId };
        }
    }
}
