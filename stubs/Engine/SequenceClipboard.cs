// Stand-in for the native media engine, which is outside this code: the clipboard objects of the
// movie document of SequenceDocument.cs (a copy of the selected clips, or of a clip's fade, that
// the timeline and the storyline put on the clipboard) and the commands that paste them (part
// 004's IPasteToSequenceCommand, IPasteToTrackPositionCommand, IPasteToStorylineCommand, and
// IPasteToMontageInputCommand into a montage's input). A paste puts copies of the clips (new ids)
// into the movie, a copied clip's media into a montage's input, or gives a clip the fade; it is
// undone by putting the tracks back as they were (SequenceEditCommandBase).
using System;
using System.Collections.Generic;
using System.Linq;
using Braveren.TaltaNia;
using Braveren.TaltaNia.Commands.Sequence;

namespace EngineStandIn
{
    /// <summary>
    /// A copy of clips of a movie: per track, from the first track that had one, the clips as they
    /// were, their times counted from the start of the earliest.
    /// </summary>
    [Serializable]
    public class SequenceClipboard : IClipboardObject
    {
        public uint FirstTrack;
        public List<List<SequenceClipState>> Tracks;

        /// <summary>
        /// A copy of the selected clips of the tracks, the first of which is the movie's track of
        /// the index (null: none is selected).
        /// </summary>
        internal static SequenceClipboard Copy(IEnumerable<StandInTrack> tracks, uint firstTrack)
        {
            List<List<StandInClip>> selected = tracks.Select(t => t.Clips.Where(c => c.Selected).ToList()).ToList();
            if (!selected.Any(t => t.Count > 0))
                return null;
            MTime start = selected.SelectMany(t => t).Min(c => (double)c.RecIn);
            while (selected[selected.Count - 1].Count == 0)
                selected.RemoveAt(selected.Count - 1);
            return new SequenceClipboard
            {
                FirstTrack = firstTrack,
                Tracks = selected.Select(t => t.Select(c =>
                {
                    SequenceClipState state = SequenceClipState.Of(c);
                    state.RecIn = c.RecIn - start;
                    state.Selected = false;
                    state.TrimIn = state.TrimOut = TrimType.None;
                    return state;
                }).ToList()).ToList(),
            };
        }

        /// <summary>
        /// From the start of the earliest clip to the end of the latest.
        /// </summary>
        internal double Length
        {
            get { return Tracks.SelectMany(t => t).Max(c => (double)(c.RecIn + c.Duration)); }
        }

        /// <summary>
        /// New clips of the document (new ids) like the copied ones of the track, selected.
        /// </summary>
        internal List<StandInClip> NewClips(SequenceDocument document, int track)
        {
            return Tracks[track].Select(c => c.ToClip(document, document.NewId())).Select(c =>
            {
                c.Selected = true;
                c.ClipExtras = c.ClipExtras.Renumbered(() => document.NewId().Number);
                return c;
            }).ToList();
        }
    }

    /// <summary>
    /// A copy of a clip's fade in or fade out (its length).
    /// </summary>
    [Serializable]
    public class FadeClipboard : IClipboardObject
    {
        public TransitionType Type;
        public MTime Length;

        /// <summary>
        /// A copy of the fade (null: the clip has none).
        /// </summary>
        internal static FadeClipboard Copy(TransitionType type, MTime length)
        {
            return length > 0 ? new FadeClipboard { Type = type, Length = length } : null;
        }
    }

    /// <summary>
    /// What the pastes share: what is pasted, where, and putting copies of clips onto tracks.
    /// </summary>
    [Serializable]
    public abstract class PasteCommandBase : SequenceEditCommandBase
    {
        protected IClipboardObject Copied { get; private set; }
        protected MTime At { get; private set; }

        public IClipboardObject Clipboard { set { Copied = value; } }
        public MTime Position { set { At = value; } }

        protected SequenceClipboard Clips { get { return Copied as SequenceClipboard; } }
        protected FadeClipboard Fade { get { return Copied as FadeClipboard; } }

        protected bool CanPaste
        {
            get { return (Clips != null || Fade != null) && At.IsAssigned && At >= 0; }
        }

        /// <summary>
        /// Whether the copied clips' tracks, from the first track on, are there and not protected.
        /// </summary>
        protected bool Fits(StandInSequence sequence, uint firstTrack)
        {
            return firstTrack + Clips.Tracks.Count <= sequence.Tracks.Count
                && !sequence.Tracks.Skip((int)firstTrack).Take(Clips.Tracks.Count).Any(t => t.Protected);
        }

        /// <summary>
        /// Puts copies of the copied clips onto the tracks from the first track on, at the position;
        /// they become the selection. With a ripple edit what lies at and after the position on
        /// those tracks moves later by the pasted length (a clip across the position is sliced);
        /// otherwise the copies take the place of what lies under them.
        /// </summary>
        protected IEnumerable<ID> PasteClips(StandInSequence sequence, uint firstTrack)
        {
            foreach (StandInClip clip in sequence.Tracks.SelectMany(t => t.Clips))
                clip.Selected = false;
            double length = Clips.Length;
            List<StandInClip> pasted = new List<StandInClip>();
            for (int i = 0; i < Clips.Tracks.Count; i++)
            {
                StandInTrack track = sequence.Tracks[(int)firstTrack + i];
                List<StandInClip> copies = Clips.NewClips(sequence.Document, i);
                if (Ripples)
                {
                    foreach (StandInClip clip in track.Clips.Where(c => c.RecIn < At && End(c) > At).ToList())
                        Split(track, clip, At);
                    foreach (StandInClip later in track.Clips.Where(c => c.RecIn >= At))
                        later.RecIn = later.RecIn + length;
                }
                foreach (StandInClip copy in copies)
                {
                    copy.RecIn = At + copy.RecIn;
                    if (!Ripples)
                        Cut(track, copy.RecIn, End(copy), false);
                }
                track.Clips.AddRange(copies);
                Sort(track);
                pasted.AddRange(copies);
            }
            Focus(sequence, pasted.OrderBy(c => (double)c.RecIn).First());
            return AllTracks(sequence);
        }

        /// <summary>
        /// Gives the clips the copied fade, as far as each holds it.
        /// </summary>
        protected IEnumerable<ID> PasteFade(IEnumerable<StandInClip> clips)
        {
            List<StandInClip> faded = clips.ToList();
            foreach (StandInClip clip in faded)
                SetFade(clip, Fade.Type, Fade.Length);
            return faded.Select(c => c.ObjectId);
        }

        /// <summary>
        /// The clip of the track that lies at the position (null: none does).
        /// </summary>
        protected StandInClip ClipAt(StandInTrack track)
        {
            return track.Clips.FirstOrDefault(c => c.RecIn <= At && End(c) > At);
        }

        public static void Register()
        {
            Register(typeof(PasteToSequenceCommand), typeof(PasteToTrackPositionCommand), typeof(PasteToStorylineCommand));
            Register(typeof(PasteToMontageInputCommand));
        }
    }

    /// <summary>
    /// Pastes into the movie at a time: copied clips onto the tracks they were copied from, a
    /// copied fade onto the selected clips.
    /// </summary>
    [Serializable]
    public class PasteToSequenceCommand : PasteCommandBase, IPasteToSequenceCommand
    {
        public override Type CommandType { get { return typeof(IPasteToSequenceCommand); } }

        protected override bool CanEdit(StandInSequence sequence)
        {
            return CanPaste && (Clips != null ? Fits(sequence, Clips.FirstTrack) : Selected(sequence).Any());
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            return Clips != null ? PasteClips(sequence, Clips.FirstTrack) : PasteFade(Selected(sequence));
        }
    }

    /// <summary>
    /// Pastes onto a track at a time: copied clips from that track on, a copied fade onto the clip
    /// that lies there.
    /// </summary>
    [Serializable]
    public class PasteToTrackPositionCommand : PasteCommandBase, IPasteToTrackPositionCommand
    {
        private uint _trackIndex;

        public override Type CommandType { get { return typeof(IPasteToTrackPositionCommand); } }

        public uint TrackIndex { set { _trackIndex = value; } }

        protected override bool CanEdit(StandInSequence sequence)
        {
            return CanPaste && (Clips != null ? Fits(sequence, _trackIndex)
                : _trackIndex < sequence.Tracks.Count && !sequence.Tracks[(int)_trackIndex].Protected && ClipAt(sequence.Tracks[(int)_trackIndex]) != null);
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            return Clips != null ? PasteClips(sequence, _trackIndex) : PasteFade(new[] { ClipAt(sequence.Tracks[(int)_trackIndex]) });
        }
    }

    /// <summary>
    /// Pastes into the storyline at a time: copied clips, one after the other in their order, as
    /// items at the items' border at or after the time (the items after them move later); a
    /// copied fade onto the item that lies there.
    /// </summary>
    [Serializable]
    public class PasteToStorylineCommand : PasteCommandBase, IPasteToStorylineCommand
    {
        public override Type CommandType { get { return typeof(IPasteToStorylineCommand); } }

        protected override bool CanEdit(StandInSequence sequence)
        {
            return CanPaste && sequence.Tracks.Count > 0 && !StoryTrack(sequence).Protected && (Clips != null || ClipAt(StoryTrack(sequence)) != null);
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            StandInTrack track = StoryTrack(sequence);
            if (Clips == null)
                return PasteFade(new[] { ClipAt(track) });
            foreach (StandInClip clip in sequence.Tracks.SelectMany(t => t.Clips))
                clip.Selected = false;
            int index = track.Clips.Count(c => c.RecIn < At);
            MTime position = index < track.Clips.Count ? track.Clips[index].RecIn : track.Clips.Count == 0 ? MTime.Zero : End(track.Clips[index - 1]);
            List<StandInClip> copies = Enumerable.Range(0, Clips.Tracks.Count).SelectMany(i => Clips.NewClips(sequence.Document, i)).OrderBy(c => (double)c.RecIn).ToList();
            SetEditMode(SequenceEditMode.Ripple);
            IEnumerable<ID> changed = InsertClips(track, position, copies).ToList();
            Focus(sequence, copies[0]);
            return changed.Concat(AllTracks(sequence));
        }
    }

    /// <summary>
    /// Pastes the earliest copied clip into an input (drop zone) of a montage: the clip at the
    /// index of the track. The input plays the clip's media from its mark in for its length, as
    /// one set from the library does (MontageSetInputCommand), and keeps its filters.
    /// </summary>
    [Serializable]
    public class PasteToMontageInputCommand : PasteCommandBase, IPasteToMontageInputCommand
    {
        private uint _trackIndex;
        private uint _clipIndex;
        private uint _dropZoneIndex;

        public override Type CommandType { get { return typeof(IPasteToMontageInputCommand); } }

        public uint TrackIndex { set { _trackIndex = value; } }
        public uint ClipIndex { set { _clipIndex = value; } }
        public uint DropZoneIndex { set { _dropZoneIndex = value; } }

        private SequenceClipState Copied
        {
            get { return Clips == null ? null : Clips.Tracks.SelectMany(t => t).OrderBy(c => (double)c.RecIn).FirstOrDefault(); }
        }

        protected override bool CanEdit(StandInSequence sequence)
        {
            MontageClip montage = Clip(sequence, _trackIndex, _clipIndex) as MontageClip;
            SequenceClipState copied = Copied;
            return montage != null && !sequence.Tracks[(int)_trackIndex].Protected && _dropZoneIndex < montage.State.Inputs.Count
                && copied != null && copied.Content == null && MontageSetInputCommand.Media(copied.MediaGuid) != null;
        }

        protected override IEnumerable<ID> Edit(StandInSequence sequence)
        {
            MontageClip montage = (MontageClip)Clip(sequence, _trackIndex, _clipIndex);
            SequenceClipState copied = Copied;
            MontageSetInputCommand.Fill(montage.State.Inputs[(int)_dropZoneIndex], copied.MediaGuid, copied.MarkIn, copied.Duration);
            return new[] { montage.ObjectId };
        }
    }
}
