using System;
using System.Collections.Generic;
using System.IO;
using Braveren.AppFramework;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Questions about the clips of a sequence that the timeline's controls and menus ask, answered
    /// from the sequence, its tracks and the clips' own interfaces.
    /// </summary>
    public static class SequenceHelper
    {
        /// <summary>
        /// Lists every selected clip of the sequence as pairs of track and clip index. False when
        /// there is no sequence or nothing is selected.
        /// </summary>
        public static bool CreateSelectedLists(ISequence sequence, out IList<uint> trackIndexes, out IList<uint> clipIndexes)
        {
            trackIndexes = new List<uint>();
            clipIndexes = new List<uint>();
            if (sequence == null)
                return false;

            for (uint t = 0; t < sequence.GetTrackCount(); t++)
            {
                ITrack track = sequence.GetTrack(t);
                if (track == null)
                    continue;
                for (uint c = 0; c < track.GetClipCount(); c++)
                {
                    if (track.IsSelected(c))
                    {
                        trackIndexes.Add(t);
                        clipIndexes.Add(c);
                    }
                }
            }
            return clipIndexes.Count > 0;
        }

        public static uint GetSelectedClipsCount(ISequence sequence)
        {
            IList<uint> trackIndexes, clipIndexes;
            CreateSelectedLists(sequence, out trackIndexes, out clipIndexes);
            return (uint)clipIndexes.Count;
        }

        /// <summary>
        /// The clip of the track that lies at the time, if any.
        /// </summary>
        public static bool GetClipIndexFromTime(double time, ISequence sequence, uint trackIndex, out uint clipIndex)
        {
            clipIndex = 0;
            ITrack track = sequence != null ? sequence.GetTrack(trackIndex) : null;
            if (track == null)
                return false;
            for (uint c = 0; c < track.GetClipCount(); c++)
            {
                double recIn = track.GetRecIn(c);
                if (time >= recIn && time < recIn + track.GetDuration(c))
                {
                    clipIndex = c;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A time on the timeline as a time on the clip, counted from the clip's start.
        /// </summary>
        public static MTime TimelineTimeToClipTime(MTime time, ITrack track, uint clipIndex)
        {
            return time - track.GetRecIn(clipIndex);
        }

        /// <summary>
        /// Where the clip's material starts in its media (its mark-in).
        /// </summary>
        public static MTime GetSceneOffset(ITrack track, uint clipIndex)
        {
            return track.GetMarkIn(clipIndex);
        }

        public static IPannerKeyFrameList GetPannerKeyFrameList(ISequence sequence, uint trackIndex, uint clipIndex)
        {
            ITrack track = sequence != null ? sequence.GetTrack(trackIndex) : null;
            return track != null ? track.GetPannerKeys(clipIndex) : null;
        }

        public static string GetClipDbCaption(IBaseClip clip)
        {
            return clip != null ? clip.Name : string.Empty;
        }

        public static string GetClipMediaFullFilename(IBaseClip clip)
        {
            IMediaExtern media = clip != null ? clip.As<IMediaExtern>() : null;
            if (media == null)
                return string.Empty;
            IMediaObject mediaObject = media.GetMediaObject(SourceCategories.Video) ?? media.GetMediaObject(SourceCategories.Audio);
            return mediaObject != null ? mediaObject.TargetPath : string.Empty;
        }

        public static string GetClipMediaFilename(IBaseClip clip)
        {
            string fullName = GetClipMediaFullFilename(clip);
            return string.IsNullOrEmpty(fullName) ? fullName : Path.GetFileName(fullName);
        }

        /// <summary>
        /// The media library's id of the clip's media, or Guid.Empty for clips without media.
        /// </summary>
        public static Guid GetClipMediaGuid(ITrack track, uint clipIndex)
        {
            IBaseClip clip = track != null ? track.GetClip(clipIndex) : null;
            IMediaExtern media = clip != null ? clip.As<IMediaExtern>() : null;
            return media != null ? media.MediaGuid : Guid.Empty;
        }

        /// <summary>
        /// The media library's id of the effect's operator record, or Guid.Empty.
        /// </summary>
        public static Guid GetEffectGuid(IEffect effect)
        {
            IOperatorProperty property = effect != null ? effect.GetProperty(effect.Categories) : null;
            return GetOperatorRecordGuid(property);
        }

        /// <summary>
        /// The media library's id of the transition's operator record, or Guid.Empty.
        /// </summary>
        public static Guid GetTransitionGuid(ITransition transition)
        {
            IAccessProperty access = transition != null ? transition.As<IAccessProperty>() : null;
            IOperatorProperty property = access != null ? access.GetProperty(SourceCategories.Video) : null;
            return GetOperatorRecordGuid(property);
        }

        /// <summary>
        /// The library record of an operator, found by its engine, operator and UI ids (the key
        /// the effect watcher files operators under).
        /// </summary>
        private static Guid GetOperatorRecordGuid(IOperatorProperty property)
        {
            Guid recordGuid = Guid.Empty;
            IAssetDbQuery query = PublicInterface.Get<IAssetDbQuery>();
            if (property != null && query != null)
                query.FindRecord(new DbFxRecordKeyPattern(property.ID.Engine, property.ID.Operator, property.ID.UI), out recordGuid);
            return recordGuid;
        }

        /// <summary>
        /// The clip's kind as a plain name ("Video", "Audio", "Still", ...).
        /// </summary>
        public static string GetClipType(ITrack track, uint clipIndex)
        {
            IBaseClip clip = track != null ? track.GetClip(clipIndex) : null;
            return clip != null ? clip.ObjectType.ToString() : string.Empty;
        }

        public static bool IsClipActiveTrackVideoOn(ITrack track, uint clipIndex)
        {
            return (GetClipCategories(track, clipIndex) & SourceCategories.Video) != 0;
        }

        public static bool IsClipActiveTrackAudioOn(ITrack track, uint clipIndex)
        {
            return (GetClipCategories(track, clipIndex) & SourceCategories.Audio) != 0;
        }

        private static SourceCategories GetClipCategories(ITrack track, uint clipIndex)
        {
            IBaseClip clip = track != null ? track.GetClip(clipIndex) : null;
            ICategories categories = clip != null ? clip.As<ICategories>() : null;
            return categories != null ? categories.Categories : SourceCategories.None;
        }

        public static FormatterAlphaModes GetClipCurrentFormatterAlphaMode(ITrack track, uint clipIndex)
        {
            return track.GetFormatterAlphaMode(clipIndex);
        }

        public static FormatterScalerModes GetClipCurrentFormatterScalerModes(ITrack track, uint clipIndex)
        {
            return track.GetFormatterScalerMode(clipIndex);
        }

        public static bool IsClipFitAspectChecked(ITrack track, uint clipIndex)
        {
            return GetClipCurrentFormatterScalerModes(track, clipIndex) == FormatterScalerModes.FitAspect;
        }

        public static bool IsClipFitAspectCropChecked(ITrack track, uint clipIndex)
        {
            return GetClipCurrentFormatterScalerModes(track, clipIndex) == FormatterScalerModes.FitAspectCrop;
        }

        public static bool IsClipAlphaKeepChecked(ITrack track, uint clipIndex)
        {
            return GetClipCurrentFormatterAlphaMode(track, clipIndex) == FormatterAlphaModes.Keep;
        }

        public static bool IsClipAlphaGenerateChecked(ITrack track, uint clipIndex)
        {
            return GetClipCurrentFormatterAlphaMode(track, clipIndex) == FormatterAlphaModes.Generate;
        }

        public static bool IsClipAlphaRemoveChecked(ITrack track, uint clipIndex)
        {
            return GetClipCurrentFormatterAlphaMode(track, clipIndex) == FormatterAlphaModes.Remove;
        }

        public static bool IsClipEffectAssigned(ITrack track, uint clipIndex)
        {
            IEffectCollection effects = track != null ? track.GetClipEffects(clipIndex) : null;
            return effects != null && effects.Count > 0;
        }

        public static bool IsClipCorrectionsAssigned(IBaseClip clip)
        {
            ICorrections corrections = clip != null ? clip.As<ICorrections>() : null;
            return corrections != null && corrections.HasCorrection;
        }
    }
}
