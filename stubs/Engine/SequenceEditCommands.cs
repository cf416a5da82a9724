// Stand-in for the native media engine, which is outside this code: the sequence edit commands
// that the movie editor's timeline runs on the movie document of SequenceDocument.cs beside those
// of SequenceCommands.cs: selection, delete, move, slice, trim (and stepping the trim points from
// edit to edit), the selected clips' sound put onto a track of its own (disband), streams,
// tracks, transitions (a fade keeps the transition chosen for it), the play range and the focus
// (part 004's ISequence...Command and IRoutingCommand), the storyline's selection, move and
// insert (IStoryline...Command), the clip editor's transition (ISequenceSetTransitionCommand) and
// the movie's video format (ISetVideoFormatCommand). Each command puts the tracks back as they
// were on undo (SequenceEditCommandBase).
using System;
using System.Collections.Generic;
using System.Linq;
using Braveren.AppFramework;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;
using Braveren.TaltaNia.Commands;
using Braveren.TaltaNia.Commands.Sequence;

namespace EngineStandIn
{
    /// <summary>
    /// What the edits of the clips share: the selection, and cutting, splitting and trimming clips.
    /// </summary>
    public abstract partial class SequenceEditCommandBase
    {
        /// <summary>
        /// Whether the edit closes the gaps it leaves (ripple) or leaves them.
        /// </summary>
        protected bool Ripples
        {
            get { return EditMode == SequenceEditMode.Ripple || EditMode == SequenceEditMode.Smart || EditMode == SequenceEditMode.None; }
        }

        protected static IEnumerable<ID> AllTracks(StandInSequence sequence)
        {
            return sequence.Tracks.Select(t => t.ObjectId).ToList();
        }

        protected static IEnumerable<StandInClip> Selected(StandInSequence sequence)
        {
            return sequence.Tracks.Where(t => !t.Protected).SelectMany(t => t.Clips).Where(c => c.Selected);
        }

        protected static MTime End(StandInClip clip)
        {
            return clip.RecIn + clip.Duration;
        }

        protected static StandInClip Duplicate(StandInClip clip)
        {
            return new StandInClip(clip.Document, clip.Document.NewId(), clip.Name, clip.Type, clip.MediaGuid, clip.Categories)
            {
                RecIn = clip.RecIn, MarkIn = clip.MarkIn, Duration = clip.Duration, FadeIn = clip.FadeIn, FadeOut = clip.FadeOut, Selected = clip.Selected,
                Fader = AudioKeys.Copy(clip.Fader), Panner = AudioKeys.Copy(clip.Panner),
                ClipExtras = clip.ClipExtras.Renumbered(() => clip.Document.NewId().Number),
            };
        }

        /// <summary>
        /// Cuts what of the clip lies before start or after end off it (with the fade on that side).
        /// </summary>
        protected static void TrimTo(StandInClip clip, MTime start, MTime end)
        {
            if (clip.RecIn < start)
            {
                MTime cut = start - clip.RecIn;
                clip.MarkIn = clip.MarkIn + cut;
                clip.Duration = clip.Duration - cut;
                clip.RecIn = start;
                clip.FadeIn = MTime.Zero;
            }
            if (End(clip) > end)
            {
                clip.Duration = end - clip.RecIn;
                clip.FadeOut = MTime.Zero;
            }
        }

        /// <summary>
        /// Slices the clip at the position into two clips of the track.
        /// </summary>
        protected static void Split(StandInTrack track, StandInClip clip, MTime position)
        {
            StandInClip tail = Duplicate(clip);
            TrimTo(clip, clip.RecIn, position);
            TrimTo(tail, position, End(tail));
            track.Clips.Insert(track.Clips.IndexOf(clip) + 1, tail);
        }

        /// <summary>
        /// Takes the stretch from start to end out of the track; with ripple the clips after it
        /// move earlier by its length, otherwise a gap stays.
        /// </summary>
        protected static void Cut(StandInTrack track, MTime start, MTime end, bool ripple)
        {
            foreach (StandInClip clip in track.Clips.Where(c => c.RecIn < start && End(c) > start).ToList())
                Split(track, clip, start);
            foreach (StandInClip clip in track.Clips.Where(c => c.RecIn < end && End(c) > end).ToList())
                Split(track, clip, end);
            track.Clips.RemoveAll(c => c.RecIn >= start && c.RecIn < end);
            if (ripple)
            {
                foreach (StandInClip later in track.Clips.Where(c => c.RecIn >= end))
                    later.RecIn = later.RecIn - (end - start);
            }
        }

        protected static void Sort(StandInTrack track)
        {
            track.Clips = track.Clips.OrderBy(c => (double)c.RecIn).ToList();
        }

        /// <summary>
        /// Puts the focus on the clip (none: no focus).
        /// </summary>
        protected static void Focus(StandInSequence sequence, StandInClip clip)
        {
            uint trackIndex = 0, clipIndex = 0;
            sequence.Marks.HasFocus = clip != null && sequence.GetTrackAndIndex(clip.ObjectId, out trackIndex, out clipIndex);
            sequence.Marks.FocusTrack = trackIndex;
            sequence.Marks.FocusClip = clipIndex;
        }

        protected static StandInClip Clip(StandInSequence sequence, uint trackIndex, uint clipIndex)
        {
            if (trackIndex >= sequence.Tracks.Count)
                return null;
            List<StandInClip> clips = sequence.Tracks[(int)trackIndex].Clips;
            return clipIndex < clips.Count ? clips[(int)clipIndex] : null;
        }

        protected static StandInTrack StoryTrack(StandInSequence sequence)
        {
            return sequence.Tracks[(int)sequence.GetStoryTrackIndex()];
        }

        /// <summary>
        /// Gives the clip a fade in or out of the length, as far as the clip holds it beside its
        /// other fade, and the transition chosen for it (null: it keeps the one it has).
        /// </summary>
        protected static void SetFade(StandInClip clip, TransitionType type, MTime length, EffectProperty transition = null)
        {
            if (type == TransitionType.FadeIn)
                clip.FadeIn = Math.Min((double)length, clip.Duration - clip.FadeOut);
            else
                clip.FadeOut = Math.Min((double)length, clip.Duration - clip.FadeIn);
            if (type == TransitionType.FadeIn)
                clip.FadeInTransition = transition ?? clip.FadeInTransition;
            else
                clip.FadeOutTransition = transition ?? clip.FadeOutTransition;
        }

        /// <summary>
        /// The settings of the transition operator's preset; null for an operator the engine
        /// doesn't know.
        /// </summary>
        protected static EffectProperty Transition(OperatorId id, int presetId)
        {
            EngineOperator op = EngineOperator.Find(id);
            return op == null ? null : op.PresetProperty(presetId);
        }
    }

    /// <summary>
    /// Selects the clips of the tracks that lie in a time region: anew, added or toggled.
    /// </summary>
    [Serializable]
    public class SequenceSelectCommand : SequenceEditCommandBase, ISequenceSelectCommand
    {
        private uint _startTrack;
        private uint _endTrack;
        private MTime _start;
        private MTime _end;
        private SelectionType _type;
        private bool _includeStartEnd;
        private bool _selectAfter;

        public override Type CommandType { get { return typeof(ISequenceSelectCommand); } }

        public bool bSelectAfter { set { _selectAfter = value; } }

        public void SetRegion(uint startTrack, uint endTrack, MTime start, MTime end, SelectionType selectionType, bool includeStartEnd)
        {
            _startTrack = Math.Min(startTrack, endTrack);
            _endTrack = Math.Max(startTrack, endTrack);
            _start = Math.Min((double)start, end);
            _end = Math.Max((double)start, end);
            _type = selectionType;
            _includeStartEnd = includeStartEnd;
        }

        /// <summary>
        /// Whether the clip lies in the region (or after its start, when that is asked too).
        /// </summary>
        private bool Hits(StandInClip clip)
        {
            if (_selectAfter && clip.RecIn >= _start)
                return true;
            if (_start == _end)
                return clip.RecIn <= _start && End(clip) > _start;
            return _includeStartEnd ? clip.RecIn <= _end && End(clip) >= _start : clip.RecIn < _end && End(clip) > _start;
        }

        protected override bool CanEdit(StandInSequence sequence)
        {
            return _start.IsAssigned && _end.IsAssigned && _startTrack < sequence.Tracks.Count;
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            if (_type == SelectionType.Exclusive)
            {
                foreach (StandInClip clip in sequence.Tracks.SelectMany(t => t.Clips))
                    clip.Selected = false;
            }
            List<StandInClip> hits = sequence.Tracks.Skip((int)_startTrack).Take((int)(_endTrack - _startTrack + 1)).SelectMany(t => t.Clips).Where(Hits).ToList();
            foreach (StandInClip clip in hits)
                clip.Selected = _type != SelectionType.Toggle || !clip.Selected;
            Focus(sequence, hits.FirstOrDefault());
            return AllTracks(sequence);
        }

        public static void Register()
        {
            Register(typeof(SequenceSelectCommand), typeof(SequenceSelectionClearCommand), typeof(SequenceSelectMediaCommand),
                typeof(SequenceSetFocusCommand), typeof(SequenceDeleteSelectedCommand), typeof(SequenceMoveSelectedCommand),
                typeof(SequenceSliceCommand), typeof(SequenceSelectionSetDurationCommand), typeof(RoutingCommand), typeof(SequenceInsertTrackCommand),
                typeof(SequenceDeleteTracksCommand), typeof(SequenceModifyTrackCommand), typeof(SequenceSetMainTrackCommand),
                typeof(SequenceSetStoryTrackCommand), typeof(SequenceSetTrackVolumeCommand), typeof(SequenceInsertTransitionCommand),
                typeof(SequenceSetTransitionCommand), typeof(SequenceRemoveTransitionCommand), typeof(SequenceRippleTransitionCommand),
                typeof(SequenceSetRangeCommand), typeof(SequenceDeleteRangeCommand), typeof(SequenceClearRangeCommand),
                typeof(SequenceDeleteRangeGapsCommand), typeof(SequenceMoveRangeCommand), typeof(StorylineSelectionSetCommand),
                typeof(StorylineSelectionMoveCommand), typeof(StorylineSourceInsertCommand), typeof(SequenceSetTrimPointCommand),
                typeof(SequenceClearTrimPointsCommand), typeof(SequenceTrimCommand), typeof(SequenceAdjustCommand),
                typeof(SequenceAdjustFadeCommand), typeof(SetVideoFormatCommand), typeof(SequenceNextMonitorPositionCommand),
                typeof(SequenceDisbandSelectedCommand));
        }
    }

    [Serializable]
    public class SequenceSelectionClearCommand : SequenceEditCommandBase, ISequenceSelectionClearCommand
    {
        public override Type CommandType { get { return typeof(ISequenceSelectionClearCommand); } }

        protected override bool CanEdit(StandInSequence sequence)
        {
            return sequence.Selection_IsActive();
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            foreach (StandInClip clip in sequence.Tracks.SelectMany(t => t.Clips))
                clip.Selected = false;
            return AllTracks(sequence);
        }
    }

    /// <summary>
    /// Selects the clips of a library record (those that show the stretch of its media, when one
    /// is given), and only them.
    /// </summary>
    [Serializable]
    public class SequenceSelectMediaCommand : SequenceEditCommandBase, ISequenceSelectMediaCommand
    {
        private Guid _media;
        private MTime _mediaStart;
        private MTime _mediaEnd;

        public override Type CommandType { get { return typeof(ISequenceSelectMediaCommand); } }

        public Guid MediaGuid { set { _media = value; } }
        public MTime MediaStart { set { _mediaStart = value; } }
        public MTime MediaEnd { set { _mediaEnd = value; } }

        private bool Shows(StandInClip clip)
        {
            return clip.MediaGuid == _media && (!_mediaEnd.IsAssigned || clip.MarkIn < _mediaEnd)
                && (!_mediaStart.IsAssigned || clip.MarkIn + clip.Duration > _mediaStart);
        }

        protected override bool CanEdit(StandInSequence sequence)
        {
            return sequence.Tracks.SelectMany(t => t.Clips).Any(Shows);
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            foreach (StandInClip clip in sequence.Tracks.SelectMany(t => t.Clips))
                clip.Selected = Shows(clip);
            Focus(sequence, sequence.Tracks.SelectMany(t => t.Clips).First(Shows));
            return AllTracks(sequence);
        }
    }

    [Serializable]
    public class SequenceSetFocusCommand : SequenceEditCommandBase, ISequenceSetFocusCommand
    {
        private uint _trackIndex;
        private uint _clipIndex;

        public override Type CommandType { get { return typeof(ISequenceSetFocusCommand); } }

        public uint TrackIndex { set { _trackIndex = value; } }
        public uint ClipIndex { set { _clipIndex = value; } }

        protected override bool CanEdit(StandInSequence sequence)
        {
            return Clip(sequence, _trackIndex, _clipIndex) != null;
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            Focus(sequence, Clip(sequence, _trackIndex, _clipIndex));
            return new ID[0];
        }
    }

    /// <summary>
    /// Deletes the selected clips; a ripple edit closes the gaps they leave.
    /// </summary>
    [Serializable]
    public class SequenceDeleteSelectedCommand : SequenceEditCommandBase, ISequenceDeleteSelectedCommand
    {
        public override Type CommandType { get { return typeof(ISequenceDeleteSelectedCommand); } }

        protected override bool CanEdit(StandInSequence sequence)
        {
            return Selected(sequence).Any();
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            foreach (StandInTrack track in sequence.Tracks.Where(t => !t.Protected))
            {
                foreach (StandInClip clip in track.Clips.Where(c => c.Selected).OrderByDescending(c => (double)c.RecIn).ToList())
                {
                    track.Clips.Remove(clip);
                    if (Ripples)
                    {
                        foreach (StandInClip later in track.Clips.Where(c => c.RecIn >= End(clip)))
                            later.RecIn = later.RecIn - clip.Duration;
                    }
                }
            }
            Focus(sequence, null);
            return AllTracks(sequence);
        }
    }

    /// <summary>
    /// Moves (or copies) the selected clips by a time and a number of tracks; they take the place
    /// of what lies there.
    /// </summary>
    [Serializable]
    public class SequenceMoveSelectedCommand : SequenceEditCommandBase, ISequenceMoveSelectedCommand
    {
        private MTime _timeShift;
        private int _trackShift;
        private bool _copy;

        public override Type CommandType { get { return typeof(ISequenceMoveSelectedCommand); } }

        public MTime TimeShift { set { _timeShift = value; } }
        public int TrackShift { set { _trackShift = value; } }
        public bool Copy { set { _copy = value; } }
        public int SnapFrames { set { } }

        private List<Tuple<StandInTrack, StandInClip, StandInTrack>> Moves(StandInSequence sequence)
        {
            double shift = _timeShift.IsAssigned ? (double)_timeShift : 0.0;
            return sequence.Tracks.Where(t => !t.Protected).SelectMany(t => t.Clips.Where(c => c.Selected).Select(c =>
            {
                int target = sequence.Tracks.IndexOf(t) + _trackShift;
                bool fits = target >= 0 && target < sequence.Tracks.Count && !sequence.Tracks[target].Protected && c.RecIn + shift >= 0;
                return Tuple.Create(t, c, fits ? sequence.Tracks[target] : null);
            })).ToList();
        }

        protected override bool CanEdit(StandInSequence sequence)
        {
            List<Tuple<StandInTrack, StandInClip, StandInTrack>> moves = Moves(sequence);
            return moves.Count > 0 && moves.All(m => m.Item3 != null)
                && (_copy || _trackShift != 0 || (_timeShift.IsAssigned && _timeShift != 0.0));
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            List<Tuple<StandInTrack, StandInClip, StandInTrack>> moves = Moves(sequence);
            List<Tuple<StandInTrack, StandInClip>> placed = new List<Tuple<StandInTrack, StandInClip>>();
            foreach (Tuple<StandInTrack, StandInClip, StandInTrack> move in moves)
            {
                StandInClip clip = move.Item2;
                if (_copy)
                {
                    clip.Selected = false;
                    clip = Duplicate(clip);
                    clip.Selected = true;
                }
                else
                {
                    move.Item1.Clips.Remove(clip);
                }
                clip.RecIn = clip.RecIn + (_timeShift.IsAssigned ? _timeShift : MTime.Zero);
                placed.Add(Tuple.Create(move.Item3, clip));
            }
            foreach (Tuple<StandInTrack, StandInClip> place in placed)
                Cut(place.Item1, place.Item2.RecIn, End(place.Item2), false);
            foreach (Tuple<StandInTrack, StandInClip> place in placed)
            {
                place.Item1.Clips.Add(place.Item2);
                Sort(place.Item1);
            }
            return AllTracks(sequence);
        }
    }

    /// <summary>
    /// Slices the clips at the position in two: those of the track given, else the selected ones,
    /// else those of every track.
    /// </summary>
    [Serializable]
    public class SequenceSliceCommand : SequenceEditCommandBase, ISequenceSliceCommand
    {
        private MTime _position;
        private uint? _trackIndex;

        public override Type CommandType { get { return typeof(ISequenceSliceCommand); } }

        public void SetPosition(MTime position) { _position = position; }
        public uint TrackIndex { set { _trackIndex = value; } }

        private List<Tuple<StandInTrack, StandInClip>> Sliced(StandInSequence sequence)
        {
            List<Tuple<StandInTrack, StandInClip>> under = sequence.Tracks.Where(t => !t.Protected)
                .Where(t => _trackIndex == null || sequence.Tracks.IndexOf(t) == _trackIndex)
                .SelectMany(t => t.Clips.Where(c => c.RecIn < _position && End(c) > _position).Select(c => Tuple.Create(t, c))).ToList();
            return _trackIndex == null && under.Any(u => u.Item2.Selected) ? under.Where(u => u.Item2.Selected).ToList() : under;
        }

        protected override bool CanEdit(StandInSequence sequence)
        {
            return _position.IsAssigned && Sliced(sequence).Count > 0;
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            foreach (Tuple<StandInTrack, StandInClip> slice in Sliced(sequence))
                Split(slice.Item1, slice.Item2, _position);
            return AllTracks(sequence);
        }
    }

    /// <summary>
    /// Gives the selected clips a length; with a ripple edit the clips after each move with its end.
    /// </summary>
    [Serializable]
    public class SequenceSelectionSetDurationCommand : SequenceEditCommandBase, ISequenceSelectionSetDurationCommand
    {
        private MTime _duration;

        public override Type CommandType { get { return typeof(ISequenceSelectionSetDurationCommand); } }

        public void SetDuration(MTime duration) { _duration = duration; }

        protected override bool CanEdit(StandInSequence sequence)
        {
            return _duration.IsAssigned && _duration > 0 && Selected(sequence).Any();
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            foreach (StandInTrack track in sequence.Tracks.Where(t => !t.Protected))
            {
                foreach (StandInClip clip in track.Clips.Where(c => c.Selected).OrderByDescending(c => (double)c.RecIn).ToList())
                {
                    MTime end = End(clip);
                    MTime change = _duration - clip.Duration;
                    clip.Duration = _duration;
                    clip.FadeIn = Math.Min((double)clip.FadeIn, clip.Duration);
                    clip.FadeOut = Math.Min((double)clip.FadeOut, clip.Duration - clip.FadeIn);
                    if (Ripples)
                    {
                        foreach (StandInClip later in track.Clips.Where(c => c != clip && c.RecIn >= end))
                            later.RecIn = later.RecIn + change;
                    }
                }
            }
            return AllTracks(sequence);
        }
    }

    /// <summary>
    /// Turns a stream (video or audio) of a clip on or off; one of those its media has stays on.
    /// </summary>
    [Serializable]
    public class RoutingCommand : SequenceEditCommandBase, IRoutingCommand
    {
        private uint _trackIndex;
        private uint _clipIndex;
        private SourceCategories _categories;

        public override Type CommandType { get { return typeof(IRoutingCommand); } }

        public uint TrackIndex { set { _trackIndex = value; } }
        public uint ClipIndex { set { _clipIndex = value; } }
        public SourceCategories Categories { set { _categories = value; } }

        private SourceCategories Routed(StandInClip clip)
        {
            SourceCategories media = clip.Type == ObjectType.Audio_Clip ? SourceCategories.Audio : clip.Type == ObjectType.Still ? SourceCategories.Video : SourceCategories.AV;
            return (clip.Categories ^ _categories) & media;
        }

        protected override bool CanEdit(StandInSequence sequence)
        {
            StandInClip clip = Clip(sequence, _trackIndex, _clipIndex);
            return clip != null && !sequence.Tracks[(int)_trackIndex].Protected && Routed(clip) != SourceCategories.None && Routed(clip) != clip.Categories;
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            StandInClip clip = Clip(sequence, _trackIndex, _clipIndex);
            clip.Categories = Routed(clip);
            return new[] { clip.ObjectId };
        }
    }

    [Serializable]
    public class SequenceInsertTrackCommand : SequenceEditCommandBase, ISequenceInsertTrackCommand
    {
        private string _name;
        private uint _index;

        public override Type CommandType { get { return typeof(ISequenceInsertTrackCommand); } }

        public string TrackName { set { _name = value; } }
        public uint Index { set { _index = value; } }
        public uint Level { set { } }

        protected override bool CanEdit(StandInSequence sequence)
        {
            return _index <= sequence.Tracks.Count;
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            StandInTrack track = new StandInTrack(sequence, sequence.Document.NewId(), _name ?? "Track " + (sequence.Tracks.Count + 1));
            sequence.Tracks.Insert((int)_index, track);
            return AllTracks(sequence);
        }
    }

    /// <summary>
    /// Deletes tracks with their clips; one track always stays.
    /// </summary>
    [Serializable]
    public class SequenceDeleteTracksCommand : SequenceEditCommandBase, ISequenceDeleteTracksCommand
    {
        private readonly List<uint> _indices = new List<uint>();

        public override Type CommandType { get { return typeof(ISequenceDeleteTracksCommand); } }

        public void AddTrackIndex(uint index)
        {
            if (!_indices.Contains(index))
                _indices.Add(index);
        }

        protected override bool CanEdit(StandInSequence sequence)
        {
            return _indices.Count > 0 && _indices.All(i => i < sequence.Tracks.Count) && _indices.Count < sequence.Tracks.Count;
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            foreach (uint index in _indices.OrderByDescending(i => i))
                sequence.Tracks.RemoveAt((int)index);
            Focus(sequence, null);
            return AllTracks(sequence);
        }
    }

    /// <summary>
    /// Changes what of a track is set: its name, collapse, protection (of every track for the
    /// index past the last), source categories (set, or toggled) and metadata.
    /// </summary>
    [Serializable]
    public class SequenceModifyTrackCommand : SequenceEditCommandBase, ISequenceModifyTrackCommand
    {
        private uint _trackIndex;
        private string _name;
        private bool? _collapse;
        private bool? _protect;
        private SourceCategories? _categories;
        private string _metadata;
        private bool _toggle;

        public override Type CommandType { get { return typeof(ISequenceModifyTrackCommand); } }

        public uint TrackIndex { set { _trackIndex = value; } }
        public string TrackName { set { _name = value; } }
        public bool Collapse { set { _collapse = value; } }
        public bool Protect { set { _protect = value; } }
        public SourceCategories Categories { set { _categories = value; } }
        public string Metadata { set { _metadata = value; } }
        public bool Toggle { set { _toggle = value; } }

        protected override bool CanEdit(StandInSequence sequence)
        {
            return _trackIndex < sequence.Tracks.Count || (_trackIndex == sequence.Tracks.Count && _protect != null);
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            foreach (StandInTrack track in _trackIndex == sequence.Tracks.Count ? sequence.Tracks : sequence.Tracks.Skip((int)_trackIndex).Take(1))
            {
                track.Name = _name ?? track.Name;
                track.Collapsed = _collapse ?? track.Collapsed;
                track.Protected = _protect ?? track.Protected;
                if (_categories != null)
                    track.Categories = _toggle ? track.Categories ^ _categories.Value : _categories.Value;
                if (_metadata != null)
                    track.SetMetadata(StandInSequence.TrackMetadataTag, _metadata);
            }
            return AllTracks(sequence);
        }
    }

    [Serializable]
    public class SequenceSetMainTrackCommand : SequenceEditCommandBase, ISequenceSetMainTrackCommand
    {
        private uint _trackIndex;

        public override Type CommandType { get { return typeof(ISequenceSetMainTrackCommand); } }

        public uint TrackIndex { set { _trackIndex = value; } }

        protected override bool CanEdit(StandInSequence sequence)
        {
            return _trackIndex < sequence.Tracks.Count;
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            for (int t = 0; t < sequence.Tracks.Count; t++)
                sequence.Tracks[t].IsMain = t == _trackIndex;
            return AllTracks(sequence);
        }
    }

    [Serializable]
    public class SequenceSetStoryTrackCommand : SequenceEditCommandBase, ISequenceSetStoryTrackCommand
    {
        private uint _trackIndex;

        public override Type CommandType { get { return typeof(ISequenceSetStoryTrackCommand); } }

        public uint TrackIndex { set { _trackIndex = value; } }

        protected override bool CanEdit(StandInSequence sequence)
        {
            return _trackIndex < sequence.Tracks.Count;
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            for (int t = 0; t < sequence.Tracks.Count; t++)
                sequence.Tracks[t].IsStory = t == _trackIndex;
            return AllTracks(sequence);
        }
    }

    [Serializable]
    public class SequenceSetTrackVolumeCommand : SequenceEditCommandBase, ISequenceSetTrackVolumeCommand
    {
        private uint _trackIndex;
        private double _volume;

        public override Type CommandType { get { return typeof(ISequenceSetTrackVolumeCommand); } }

        public uint TrackIndex { set { _trackIndex = value; } }
        public double Volume { set { _volume = value; } }

        protected override bool CanEdit(StandInSequence sequence)
        {
            return _trackIndex < sequence.Tracks.Count && _volume >= 0;
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            sequence.Tracks[(int)_trackIndex].Level = _volume;
            return new[] { sequence.Tracks[(int)_trackIndex].ObjectId };
        }
    }

    /// <summary>
    /// Drops a transition on the clip at the position: its fade in when the position is nearer its
    /// start, else its fade out (or the other way round), of the default length as far as the clip
    /// holds it, with the library record's transition (at the preset).
    /// </summary>
    [Serializable]
    public class SequenceInsertTransitionCommand : SequenceEditCommandBase, ISequenceInsertTransitionCommand
    {
        private MTime _position;
        private uint _trackIndex;
        private MTime _duration;
        private bool _switchInOut;
        private Guid _record;
        private int _presetId;

        public override Type CommandType { get { return typeof(ISequenceInsertTransitionCommand); } }

        public MTime Position { set { _position = value; } }
        public uint TrackIndex { set { _trackIndex = value; } }
        public Guid DbRecordGuid { set { _record = value; } }
        public MTime DefaultDuration { set { _duration = value; } }
        public int SnapFrames { set { } }
        public bool SwitchInOut { set { _switchInOut = value; } }
        public int PresetID { set { _presetId = value; } }
        public bool IsDynamic { set { } }
        public bool CheckSelection { set { } }

        private StandInClip Target(StandInSequence sequence)
        {
            if (_trackIndex >= sequence.Tracks.Count || sequence.Tracks[(int)_trackIndex].Protected || !_position.IsAssigned)
                return null;
            return sequence.Tracks[(int)_trackIndex].Clips.FirstOrDefault(c => c.RecIn <= _position && End(c) > _position);
        }

        private TransitionType Side(StandInClip clip)
        {
            bool nearStart = _position - clip.RecIn < End(clip) - _position;
            return nearStart != _switchInOut ? TransitionType.FadeIn : TransitionType.FadeOut;
        }

        protected override bool CanEdit(StandInSequence sequence)
        {
            StandInClip clip = Target(sequence);
            return clip != null && _duration.IsAssigned && _duration > 0 && clip.Duration - clip.FadeIn - clip.FadeOut > 0;
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            StandInClip clip = Target(sequence);
            DbFxRecord fx = PublicInterface.Get<IAssetDbQuery>().GetDbObject(_record)?.Record as DbFxRecord;
            SetFade(clip, Side(clip), _duration, fx == null ? null : Transition(new OperatorId(fx.EngineGuid, fx.EffectGuid, fx.UIGuid), _presetId));
            return new[] { clip.ObjectId };
        }
    }

    /// <summary>
    /// Applies a transition (the operator at the preset) to a clip's fade in or out: of the default
    /// length as far as the clip holds it.
    /// </summary>
    [Serializable]
    public class SequenceSetTransitionCommand : SequenceEditCommandBase, ISequenceSetTransitionCommand
    {
        private uint _trackIndex;
        private uint _objectIndex;
        private MTime _duration;
        private TransitionType _type;
        private Guid _engine, _operator, _ui;
        private int _presetId;

        public override Type CommandType { get { return typeof(ISequenceSetTransitionCommand); } }

        public uint TrackIndex { set { _trackIndex = value; } }
        public uint ObjectIndex { set { _objectIndex = value; } }
        public MTime DefaultDuration { set { _duration = value; } }
        public TransitionType Type { set { _type = value; } }
        public Guid EngGuid { set { _engine = value; } }
        public Guid FxGuid { set { _operator = value; } }
        public Guid UiGuid { set { _ui = value; } }
        public int PresetID { set { _presetId = value; } }

        protected override bool CanEdit(StandInSequence sequence)
        {
            return Clip(sequence, _trackIndex, _objectIndex) != null && _type != TransitionType.None && _duration.IsAssigned && _duration > 0;
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            StandInClip clip = Clip(sequence, _trackIndex, _objectIndex);
            SetFade(clip, _type, _duration, Transition(new OperatorId(_engine, _operator, _ui), _presetId));
            return new[] { clip.ObjectId };
        }
    }

    /// <summary>
    /// Removes the fades of the selected clips.
    /// </summary>
    [Serializable]
    public class SequenceRemoveTransitionCommand : SequenceEditCommandBase, ISequenceRemoveTransitionCommand
    {
        public override Type CommandType { get { return typeof(ISequenceRemoveTransitionCommand); } }

        protected override bool CanEdit(StandInSequence sequence)
        {
            return Selected(sequence).Any(c => c.FadeIn > 0 || c.FadeOut > 0);
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            List<StandInClip> clips = Selected(sequence).ToList();
            foreach (StandInClip clip in clips)
            {
                clip.FadeIn = clip.FadeOut = MTime.Zero;
                clip.FadeInTransition = clip.FadeOutTransition = null;
            }
            return clips.Select(c => c.ObjectId);
        }
    }

    /// <summary>
    /// Gives the other selected clips the clip's fade in or out.
    /// </summary>
    [Serializable]
    public class SequenceRippleTransitionCommand : SequenceEditCommandBase, ISequenceRippleTransitionCommand
    {
        private uint _trackIndex;
        private uint _clipIndex;
        private TransitionType _type;

        public override Type CommandType { get { return typeof(ISequenceRippleTransitionCommand); } }

        public uint TrackIndex { set { _trackIndex = value; } }
        public uint ClipIndex { set { _clipIndex = value; } }
        public TransitionType Type { set { _type = value; } }

        private MTime Length(StandInClip clip)
        {
            return _type == TransitionType.FadeIn ? clip.FadeIn : clip.FadeOut;
        }

        protected override bool CanEdit(StandInSequence sequence)
        {
            StandInClip source = Clip(sequence, _trackIndex, _clipIndex);
            return source != null && _type != TransitionType.None && Length(source) > 0 && Selected(sequence).Any(c => c != source);
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            StandInClip source = Clip(sequence, _trackIndex, _clipIndex);
            List<StandInClip> clips = Selected(sequence).Where(c => c != source).ToList();
            foreach (StandInClip clip in clips)
                SetFade(clip, _type, Length(source), _type == TransitionType.FadeIn ? source.FadeInTransition : source.FadeOutTransition);
            return clips.Select(c => c.ObjectId);
        }
    }

    /// <summary>
    /// Sets the play range of the sequence.
    /// </summary>
    [Serializable]
    public class SequenceSetRangeCommand : SequenceEditCommandBase, ISequenceSetRangeCommand
    {
        private MTime _start;
        private MTime _end;

        public override Type CommandType { get { return typeof(ISequenceSetRangeCommand); } }

        public MTime Start { set { _start = value; } }
        public MTime End { set { _end = value; } }
        public int SnapFrames { set { } }

        protected override bool CanEdit(StandInSequence sequence)
        {
            return _start.IsAssigned && _end.IsAssigned && _start >= 0 && _start < _end;
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            sequence.Marks.HasRange = true;
            sequence.Marks.RangeStart = _start;
            sequence.Marks.RangeEnd = _end;
            return new ID[0];
        }
    }

    /// <summary>
    /// Takes the play range out of the unprotected tracks and closes the gap; the range goes.
    /// </summary>
    [Serializable]
    public class SequenceDeleteRangeCommand : SequenceEditCommandBase, ISequenceDeleteRangeCommand
    {
        public override Type CommandType { get { return typeof(ISequenceDeleteRangeCommand); } }

        protected override bool CanEdit(StandInSequence sequence)
        {
            return sequence.Marks.HasRange;
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            foreach (StandInTrack track in sequence.Tracks.Where(t => !t.Protected))
                Cut(track, sequence.Marks.RangeStart, sequence.Marks.RangeEnd, true);
            sequence.Marks.HasRange = false;
            Focus(sequence, null);
            return AllTracks(sequence);
        }
    }

    /// <summary>
    /// Clears the play range of the unprotected tracks: a gap stays.
    /// </summary>
    [Serializable]
    public class SequenceClearRangeCommand : SequenceEditCommandBase, ISequenceClearRangeCommand
    {
        public override Type CommandType { get { return typeof(ISequenceClearRangeCommand); } }

        protected override bool CanEdit(StandInSequence sequence)
        {
            return sequence.Marks.HasRange;
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            foreach (StandInTrack track in sequence.Tracks.Where(t => !t.Protected))
                Cut(track, sequence.Marks.RangeStart, sequence.Marks.RangeEnd, false);
            Focus(sequence, null);
            return AllTracks(sequence);
        }
    }

    /// <summary>
    /// Closes the gaps between the clips that start in the play range of each unprotected track;
    /// the clips after them move earlier with them.
    /// </summary>
    [Serializable]
    public class SequenceDeleteRangeGapsCommand : SequenceEditCommandBase, ISequenceDeleteRangeGapsCommand
    {
        public override Type CommandType { get { return typeof(ISequenceDeleteRangeGapsCommand); } }

        protected override bool CanEdit(StandInSequence sequence)
        {
            return sequence.Marks.HasRange;
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            foreach (StandInTrack track in sequence.Tracks.Where(t => !t.Protected))
            {
                MTime cursor = sequence.Marks.RangeStart;
                MTime removed = MTime.Zero;
                foreach (StandInClip clip in track.Clips.Where(c => End(c) > sequence.Marks.RangeStart).OrderBy(c => (double)c.RecIn))
                {
                    MTime recIn = clip.RecIn - removed;
                    if (clip.RecIn < sequence.Marks.RangeEnd && recIn > cursor)
                    {
                        removed = removed + (recIn - cursor);
                        recIn = cursor;
                    }
                    clip.RecIn = recIn;
                    cursor = Math.Max((double)cursor, End(clip));
                }
            }
            return AllTracks(sequence);
        }
    }

    /// <summary>
    /// Moves (or copies) what lies in the play range of the unprotected tracks by a time; it takes
    /// the place of what lies there, and the range goes with it.
    /// </summary>
    [Serializable]
    public class SequenceMoveRangeCommand : SequenceEditCommandBase, ISequenceMoveRangeCommand
    {
        private bool _copy;
        private MTime _timeShift;

        public override Type CommandType { get { return typeof(ISequenceMoveRangeCommand); } }

        public bool Copy { set { _copy = value; } }
        public MTime TimeShift { set { _timeShift = value; } }

        protected override bool CanEdit(StandInSequence sequence)
        {
            return sequence.Marks.HasRange && _timeShift.IsAssigned && _timeShift != 0.0 && sequence.Marks.RangeStart + _timeShift >= 0;
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            MTime start = sequence.Marks.RangeStart;
            MTime end = sequence.Marks.RangeEnd;
            foreach (StandInTrack track in sequence.Tracks.Where(t => !t.Protected))
            {
                List<StandInClip> pieces = track.Clips.Where(c => c.RecIn < end && End(c) > start).Select(Duplicate).ToList();
                foreach (StandInClip piece in pieces)
                {
                    TrimTo(piece, start, end);
                    piece.RecIn = piece.RecIn + _timeShift;
                }
                if (!_copy)
                    Cut(track, start, end, false);
                Cut(track, start + _timeShift, end + _timeShift, false);
                track.Clips.AddRange(pieces);
                Sort(track);
            }
            sequence.Marks.RangeStart = start + _timeShift;
            sequence.Marks.RangeEnd = end + _timeShift;
            return AllTracks(sequence);
        }
    }

    /// <summary>
    /// What the trims share: a track's trim points (one where a clip's start, one where a clip's
    /// end is trimmed; at its cut, or with fade at the end of its fade in or start of its fade
    /// out), and shifting them. A ripple trim of one side moves the clips after it; a trim of both
    /// sides rolls the cut.
    /// </summary>
    [Serializable]
    public abstract class TrimEditCommandBase : SequenceEditCommandBase
    {
        protected static void ClearTrimPoints(StandInTrack track)
        {
            foreach (StandInClip clip in track.Clips)
                clip.TrimIn = clip.TrimOut = TrimType.None;
        }

        private static void SetTrimPoint(StandInTrack track, StandInClip clip, TrimPosition side, TrimType type)
        {
            foreach (StandInClip other in track.Clips)
            {
                if (side == TrimPosition.In)
                    other.TrimIn = other == clip ? type : TrimType.None;
                else
                    other.TrimOut = other == clip ? type : TrimType.None;
            }
        }

        /// <summary>
        /// Sets a trim point at the edit point of the track nearest the position (with both, the
        /// clip on the other side of a cut there too); false when the track has no clip.
        /// </summary>
        protected static bool MarkTrimPoint(StandInTrack track, MTime position, bool fade, bool both)
        {
            var edge = track.Clips.SelectMany(c => new[]
            {
                Tuple.Create(c, TrimPosition.In, (double)(fade ? c.RecIn + c.FadeIn : c.RecIn)),
                Tuple.Create(c, TrimPosition.Out, (double)(fade ? End(c) - c.FadeOut : End(c))),
            }).OrderBy(e => Math.Abs(e.Item3 - position)).FirstOrDefault();
            if (edge == null)
                return false;
            TrimType type = fade ? TrimType.Fade : TrimType.Rec;
            SetTrimPoint(track, edge.Item1, edge.Item2, type);
            StandInClip other = edge.Item2 == TrimPosition.In ? track.Clips.FirstOrDefault(c => c != edge.Item1 && End(c) == edge.Item1.RecIn)
                : track.Clips.FirstOrDefault(c => c != edge.Item1 && c.RecIn == End(edge.Item1));
            if (both && !fade && other != null)
                SetTrimPoint(track, other, edge.Item2 == TrimPosition.In ? TrimPosition.Out : TrimPosition.In, type);
            return true;
        }

        /// <summary>
        /// Whether the track's trim points can move by the shift (a clip keeps some length and its
        /// fades, its media start and end stay within the media); with apply, moves them.
        /// </summary>
        protected bool ShiftTrimPoints(StandInTrack track, MTime shift, bool apply)
        {
            StandInClip trimIn = track.Clips.FirstOrDefault(c => c.TrimIn != TrimType.None);
            StandInClip trimOut = track.Clips.FirstOrDefault(c => c.TrimOut != TrimType.None);
            bool ripple = Ripples && (trimIn == null || trimOut == null);
            if (trimOut != null && trimOut.TrimOut == TrimType.Fade)
            {
                if (trimOut.FadeOut - shift < 0 || trimOut.FadeOut - shift > trimOut.Duration - trimOut.FadeIn)
                    return false;
                if (apply)
                    trimOut.FadeOut = trimOut.FadeOut - shift;
            }
            else if (trimOut != null)
            {
                if (trimOut.Duration + shift <= trimOut.FadeIn + trimOut.FadeOut || trimOut.Duration + shift <= 0 || trimOut.ClipOut + shift > trimOut.GetMediaEnd())
                    return false;
                if (apply)
                {
                    MTime end = End(trimOut);
                    trimOut.Duration = trimOut.Duration + shift;
                    foreach (StandInClip later in track.Clips.Where(c => ripple && c != trimOut && c.RecIn >= end))
                        later.RecIn = later.RecIn + shift;
                }
            }
            if (trimIn != null && trimIn.TrimIn == TrimType.Fade)
            {
                if (trimIn.FadeIn + shift < 0 || trimIn.FadeIn + shift > trimIn.Duration - trimIn.FadeOut)
                    return false;
                if (apply)
                    trimIn.FadeIn = trimIn.FadeIn + shift;
            }
            else if (trimIn != null)
            {
                if (trimIn.MarkIn + shift < 0 || trimIn.Duration - shift <= trimIn.FadeIn + trimIn.FadeOut || trimIn.Duration - shift <= 0 || (!ripple && trimIn.RecIn + shift < 0))
                    return false;
                if (apply)
                {
                    MTime end = End(trimIn);
                    trimIn.MarkIn = trimIn.MarkIn + shift;
                    trimIn.Duration = trimIn.Duration - shift;
                    if (!ripple)
                        trimIn.RecIn = trimIn.RecIn + shift;
                    foreach (StandInClip later in track.Clips.Where(c => ripple && c != trimIn && c.RecIn >= end))
                        later.RecIn = later.RecIn - shift;
                }
            }
            if (apply)
                Sort(track);
            return trimIn != null || trimOut != null;
        }

        /// <summary>
        /// Moves the edit point nearest the position by the shift, leaving the track's trim points
        /// as they were; false when it can't.
        /// </summary>
        protected bool Adjust(StandInSequence sequence, uint trackIndex, MTime position, MTime shift, bool fade, bool both, bool apply)
        {
            if (trackIndex >= sequence.Tracks.Count || sequence.Tracks[(int)trackIndex].Protected || !position.IsAssigned || !shift.IsAssigned || shift == 0.0)
                return false;
            StandInTrack track = sequence.Tracks[(int)trackIndex];
            var trimPoints = track.Clips.Select(c => Tuple.Create(c, c.TrimIn, c.TrimOut)).ToList();
            ClearTrimPoints(track);
            bool done = MarkTrimPoint(track, position, fade, both) && ShiftTrimPoints(track, shift, apply);
            foreach (var trimPoint in trimPoints)
            {
                trimPoint.Item1.TrimIn = trimPoint.Item2;
                trimPoint.Item1.TrimOut = trimPoint.Item3;
            }
            return done;
        }
    }

    /// <summary>
    /// Sets a trim point on a track; unless it is added, the other tracks' trim points go.
    /// </summary>
    [Serializable]
    public class SequenceSetTrimPointCommand : TrimEditCommandBase, ISequenceSetTrimPointCommand
    {
        private MTime _position;
        private uint _trackIndex;
        private bool _fade;
        private bool _both;
        private TrimSelectType _selectType;

        public override Type CommandType { get { return typeof(ISequenceSetTrimPointCommand); } }

        public MTime Position { set { _position = value; } }
        public bool Cycle { set { } }
        public uint TrackIndex { set { _trackIndex = value; } }
        public bool bFade { set { _fade = value; } }
        public bool bBoth { set { _both = value; } }
        public TrimSelectType SelectType { set { _selectType = value; } }

        protected override bool CanEdit(StandInSequence sequence)
        {
            return _position.IsAssigned && _trackIndex < sequence.Tracks.Count && !sequence.Tracks[(int)_trackIndex].Protected
                && sequence.Tracks[(int)_trackIndex].Clips.Count > 0;
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            if (_selectType != TrimSelectType.Add && _selectType != TrimSelectType.ClosestAll)
            {
                foreach (StandInTrack track in sequence.Tracks)
                    ClearTrimPoints(track);
            }
            MarkTrimPoint(sequence.Tracks[(int)_trackIndex], _position, _fade, _both);
            return AllTracks(sequence);
        }
    }

    [Serializable]
    public class SequenceClearTrimPointsCommand : TrimEditCommandBase, ISequenceClearTrimPointsCommand
    {
        private uint? _trackIndex;

        public override Type CommandType { get { return typeof(ISequenceClearTrimPointsCommand); } }

        public uint TrackIndex { set { _trackIndex = value; } }

        protected override bool CanEdit(StandInSequence sequence)
        {
            return sequence.IsTrimMode();
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            foreach (StandInTrack track in sequence.Tracks.Where((t, i) => _trackIndex == null || i == _trackIndex))
                ClearTrimPoints(track);
            return AllTracks(sequence);
        }
    }

    /// <summary>
    /// Moves the trim points of every track by a time.
    /// </summary>
    [Serializable]
    public class SequenceTrimCommand : TrimEditCommandBase, ISequenceTrimCommand
    {
        private MTime _time;

        public override Type CommandType { get { return typeof(ISequenceTrimCommand); } }

        public TrimType TrimType { set { } }
        public MTime TrimTime { set { _time = value; } }
        public MTime TrimFocus { set { } }
        public bool bFade { set { } }
        public uint TrackIndex { set { } }
        public TrimPosition TrimPosition { set { } }
        public int SnapFrames { set { } }

        private IEnumerable<StandInTrack> Trimmed(StandInSequence sequence)
        {
            return sequence.Tracks.Where(t => !t.Protected && t.Clips.Any(c => c.TrimIn != TrimType.None || c.TrimOut != TrimType.None));
        }

        protected override bool CanEdit(StandInSequence sequence)
        {
            return _time.IsAssigned && _time != 0.0 && Trimmed(sequence).Any() && Trimmed(sequence).All(t => ShiftTrimPoints(t, _time, false));
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            foreach (StandInTrack track in Trimmed(sequence).ToList())
                ShiftTrimPoints(track, _time, true);
            return AllTracks(sequence);
        }
    }

    /// <summary>
    /// Drags the cut nearest a position on a track (both sides of it, when asked) by a time.
    /// </summary>
    [Serializable]
    public class SequenceAdjustCommand : TrimEditCommandBase, ISequenceAdjustCommand
    {
        private uint _trackIndex;
        private MTime _position;
        private MTime _shift;
        private bool _both;

        public override Type CommandType { get { return typeof(ISequenceAdjustCommand); } }

        public uint TrackIndex { set { _trackIndex = value; } }
        public MTime Position { set { _position = value; } }
        public MTime Shift { set { _shift = value; } }
        public int SnapFrames { set { } }
        public bool TrimBoth { set { _both = value; } }

        protected override bool CanEdit(StandInSequence sequence)
        {
            return Adjust(sequence, _trackIndex, _position, _shift, false, _both, false);
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            Adjust(sequence, _trackIndex, _position, _shift, false, _both, true);
            return AllTracks(sequence);
        }
    }

    /// <summary>
    /// Drags the fade edge nearest a position on a track by a time.
    /// </summary>
    [Serializable]
    public class SequenceAdjustFadeCommand : TrimEditCommandBase, ISequenceAdjustFadeCommand
    {
        private uint _trackIndex;
        private MTime _position;
        private MTime _shift;

        public override Type CommandType { get { return typeof(ISequenceAdjustFadeCommand); } }

        public uint TrackIndex { set { _trackIndex = value; } }
        public MTime Position { set { _position = value; } }
        public MTime Shift { set { _shift = value; } }
        public int SnapFrames { set { } }

        protected override bool CanEdit(StandInSequence sequence)
        {
            return Adjust(sequence, _trackIndex, _position, _shift, true, false, false);
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            Adjust(sequence, _trackIndex, _position, _shift, true, false, true);
            return AllTracks(sequence);
        }
    }

    /// <summary>
    /// What the storyline's edits share: the time of a grid index on the story track, whose clips
    /// are the storyline's items (an item's start, or the end of the last).
    /// </summary>
    [Serializable]
    public abstract class StorylineEditCommandBase : SequenceEditCommandBase
    {
        protected static MTime GridTime(StandInTrack track, uint gridIndex)
        {
            return gridIndex < track.Clips.Count ? track.Clips[(int)gridIndex].RecIn
                : track.Clips.Count == 0 ? MTime.Zero : End(track.Clips[track.Clips.Count - 1]);
        }
    }

    /// <summary>
    /// Selects the storyline's items from one grid index to another: anew, added or toggled.
    /// </summary>
    [Serializable]
    public class StorylineSelectionSetCommand : StorylineEditCommandBase, IStorylineSelectionSetCommand
    {
        private uint _start;
        private uint? _end;
        private SelectionType _type;

        public override Type CommandType { get { return typeof(IStorylineSelectionSetCommand); } }

        public uint StartGridIndex { set { _start = value; } }
        public uint EndGridIndex { set { _end = value; } }
        public SelectionType SelectType { set { _type = value; } }

        protected override bool CanEdit(StandInSequence sequence)
        {
            return sequence.Tracks.Count > 0 && _start < StoryTrack(sequence).Clips.Count;
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            if (_type == SelectionType.Exclusive)
            {
                foreach (StandInClip clip in sequence.Tracks.SelectMany(t => t.Clips))
                    clip.Selected = false;
            }
            List<StandInClip> clips = StoryTrack(sequence).Clips;
            uint first = Math.Min(_start, _end ?? _start);
            uint last = Math.Min(Math.Max(_start, _end ?? _start), (uint)clips.Count - 1);
            for (uint i = first; i <= last; i++)
                clips[(int)i].Selected = _type != SelectionType.Toggle || !clips[(int)i].Selected;
            Focus(sequence, clips[(int)first]);
            return AllTracks(sequence);
        }
    }

    /// <summary>
    /// Moves (or copies) the selected items of the storyline to a grid index; the storyline's
    /// items then follow each other from its start.
    /// </summary>
    [Serializable]
    public class StorylineSelectionMoveCommand : StorylineEditCommandBase, IStorylineSelectionMoveCommand
    {
        private uint _dest;
        private bool _copy;

        public override Type CommandType { get { return typeof(IStorylineSelectionMoveCommand); } }

        public uint DestGridIndex { set { _dest = value; } }
        public bool Copy { set { _copy = value; } }

        protected override bool CanEdit(StandInSequence sequence)
        {
            return sequence.Tracks.Count > 0 && !StoryTrack(sequence).Protected && StoryTrack(sequence).Clips.Any(c => c.Selected)
                && _dest <= StoryTrack(sequence).Clips.Count;
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            StandInTrack track = StoryTrack(sequence);
            MTime start = track.Clips[0].RecIn;
            List<StandInClip> moved = track.Clips.Where(c => c.Selected).ToList();
            List<StandInClip> order = new List<StandInClip>(track.Clips);
            int dest = (int)_dest;
            if (_copy)
            {
                foreach (StandInClip clip in moved)
                    clip.Selected = false;
                moved = moved.Select(Duplicate).ToList();
                foreach (StandInClip clip in moved)
                    clip.Selected = true;
            }
            else
            {
                dest -= order.Take(dest).Count(c => c.Selected);
                order.RemoveAll(c => c.Selected);
            }
            order.InsertRange(dest, moved);
            foreach (StandInClip clip in order)
            {
                clip.RecIn = start;
                start = End(clip);
            }
            track.Clips = order;
            return AllTracks(sequence);
        }
    }

    /// <summary>
    /// Inserts library records (or scenes of them) as clips into the storyline at a grid index (in place of the item
    /// there, when asked); the items after them move later.
    /// </summary>
    [Serializable]
    public class StorylineSourceInsertCommand : StorylineEditCommandBase, IStorylineSourceInsertCommand
    {
        private readonly List<RecordInsertInfo> _records = new List<RecordInsertInfo>();
        private readonly List<IDInsertInfo> _ids = new List<IDInsertInfo>();
        private uint _index;
        private bool _replace;

        public override Type CommandType { get { return typeof(IStorylineSourceInsertCommand); } }

        public uint InsertGridIndex { set { _index = value; } }
        public bool ReplaceExistingClip { set { _replace = value; } }
        public SourceCategories Categories { set { } }
        public bool DeduceFormatFromFirstClip { set { } }
        public bool Is3DEnable { set { } }

        public bool AddInsertInfo(RecordInsertInfo info)
        {
            _records.Add(info);
            return true;
        }

        /// <summary>
        /// Another document's object by its id, as the timeline's insert takes it.
        /// </summary>
        public bool AddInsertInfo(IDInsertInfo info)
        {
            _ids.Add(info);
            return true;
        }

        public bool AddInsertInfo(SceneInsertInfo info) { _records.Add(new RecordInsertInfo(SequenceInsertCommand.SceneOf(info.SuperRecordId, info.SubIdPath), info.MarkIn, info.Duration)); return true; }

        protected override bool CanEdit(StandInSequence sequence)
        {
            return sequence.Tracks.Count > 0 && !StoryTrack(sequence).Protected && _records.Count + _ids.Count > 0 && _index <= StoryTrack(sequence).Clips.Count
                && _records.All(r => PublicInterface.Get<IAssetDbQuery>().GetDbObject(r.RecordGuid) != null)
                && _ids.All(i => ContentClip.Source(i) != null);
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            StandInTrack track = StoryTrack(sequence);
            MTime position = GridTime(track, _index);
            if (_replace && _index < track.Clips.Count)
                Cut(track, position, End(track.Clips[(int)_index]), true);
            SetEditMode(SequenceEditMode.Ripple);
            List<StandInClip> clips = _records.Select(r => NewClip(sequence.Document, r.RecordGuid, r.MarkIn, r.Duration)).ToList();
            clips.AddRange(_ids.Select(i => ContentClip.Of(sequence.Document, i)));
            return InsertClips(track, position, clips);
        }
    }

    /// <summary>
    /// Gives a movie another video format.
    /// </summary>
    [Serializable]
    public class SetVideoFormatCommand : EngineCommand, ISetVideoFormatCommand
    {
        private ObjectIdentifier _object;
        private VideoFormat _format;
        private VideoFormat _before;

        public override Type CommandType { get { return typeof(ISetVideoFormatCommand); } }

        public VideoFormat VideoFormat { set { _format = value; } }

        public bool SetObject(ID id)
        {
            _object = id as ObjectIdentifier;
            return _object != null;
        }

        private SequenceDocument Document
        {
            get { return _object == null ? null : PublicInterface.Get<IDocumentManager>().GetDocument(_object.DocumentId) as SequenceDocument; }
        }

        public override CommandContext OperationContext
        {
            get { return Document == null ? CommandContext.Empty : Document.Context; }
        }

        public override bool CanDo()
        {
            return Document != null && Document.Sequence.ObjectId.Equals(_object);
        }

        public override void Do()
        {
            _before = Document.Sequence.VideoFormat;
            Set(_format, DocumentChangeType.Modified);
            Success = true;
        }

        public override void Undo() { Set(_before, DocumentChangeType.UndoRedo); }
        public override void Redo() { Set(_format, DocumentChangeType.UndoRedo); }

        private void Set(VideoFormat format, DocumentChangeType type)
        {
            Document.Sequence.VideoFormat = format;
            Document.OnChanged(type);
        }
    }
    /// <summary>
    /// Moves the trim points of each track on to its next (or previous) edit: where a clip starts
    /// or ends.
    /// </summary>
    [Serializable]
    public class SequenceNextMonitorPositionCommand : TrimEditCommandBase, ISequenceNextMonitorPositionCommand
    {
        private int _direction = 1;

        public override Type CommandType { get { return typeof(ISequenceNextMonitorPositionCommand); } }
        public bool Direction { set { _direction = value ? 1 : -1; } }
        public int direction { set { _direction = value; } }

        private static IEnumerable<StandInTrack> Trimmed(StandInSequence sequence)
        {
            return sequence.Tracks.Where(t => !t.Protected && t.Clips.Any(c => c.TrimIn != TrimType.None || c.TrimOut != TrimType.None)).ToList();
        }

        /// <summary>
        /// The track's edit after (before) its trim point; null when there is none.
        /// </summary>
        private double? Next(StandInTrack track)
        {
            StandInClip trimIn = track.Clips.FirstOrDefault(c => c.TrimIn != TrimType.None);
            double at = trimIn != null ? (double)trimIn.RecIn : (double)End(track.Clips.First(c => c.TrimOut != TrimType.None));
            IEnumerable<double> edits = track.Clips.SelectMany(c => new[] { (double)c.RecIn, (double)End(c) });
            List<double> further = _direction >= 0 ? edits.Where(e => e > at).OrderBy(e => e).ToList() : edits.Where(e => e < at).OrderByDescending(e => e).ToList();
            return further.Count == 0 ? (double?)null : further[0];
        }

        protected override bool CanEdit(StandInSequence sequence)
        {
            return _direction != 0 && Trimmed(sequence).Any() && Trimmed(sequence).All(t => Next(t) != null);
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            foreach (StandInTrack track in Trimmed(sequence))
            {
                double next = Next(track).Value;
                bool both = track.Clips.Any(c => c.TrimIn != TrimType.None) && track.Clips.Any(c => c.TrimOut != TrimType.None);
                ClearTrimPoints(track);
                MarkTrimPoint(track, new MTime(next), false, both);
            }
            return AllTracks(sequence);
        }
    }

    /// <summary>
    /// Takes the sound of the selected clips that have picture and sound onto a new track of its
    /// own: each keeps its picture, and a clip of its sound lies on the new track where it lies.
    /// </summary>
    [Serializable]
    public class SequenceDisbandSelectedCommand : SequenceEditCommandBase, ISequenceDisbandSelectedCommand
    {
        public override Type CommandType { get { return typeof(ISequenceDisbandSelectedCommand); } }

        private static List<StandInClip> Disbanded(StandInSequence sequence)
        {
            return Selected(sequence).Where(c => c.Categories == SourceCategories.AV).ToList();
        }

        protected override bool CanEdit(StandInSequence sequence)
        {
            return Disbanded(sequence).Count > 0;
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            List<StandInClip> clips = Disbanded(sequence);
            StandInTrack sound = new StandInTrack(sequence, sequence.Document.NewId(), "Audio " + (sequence.Tracks.Count + 1)) { Categories = SourceCategories.Audio };
            sequence.Tracks.Add(sound);
            foreach (StandInClip clip in clips)
            {
                StandInClip audio = Duplicate(clip);
                audio.Type = ObjectType.Audio_Clip;
                audio.Categories = SourceCategories.Audio;
                sound.Clips.Add(audio);
                clip.Type = ObjectType.Video_Clip;
                clip.Categories = SourceCategories.Video;
            }
            Sort(sound);
            return clips.Select(c => c.ObjectId).Concat(sound.Clips.Select(c => c.ObjectId)).Concat(new[] { sound.ObjectId }).ToList();
        }
    }
}
