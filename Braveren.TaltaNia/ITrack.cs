/*
 * Declares a read-only view of one track's clips, addressed by a UInt32 clip index. Nearly every
 * member takes clipIndex and returns one property of that clip, such as timing, fades, speed,
 * keyframes, formatter or a clipboard copy. Indexes come from ids through GetClipIndex and
 * GetClipEntryIndex, from a time span through GetRange, or from the trim selection. Those indexes
 * then feed the per-clip getters. Track-wide data comes from Effects, GetMinMax and GetGaps.
 */
using System;
using System.Collections.Generic;
using Braveren.AppFramework;

namespace Braveren.TaltaNia
{
    public interface ITrack : IObjectSnapshot, IQueryInterface
    {
        UInt32 GetClipCount();

        ID GetVolumeID();

        ID GetClipEntryId(UInt32 clipIndex);

        /// <summary>
        /// Takes a plain UInt32 entry id, while GetClipEntryId returns an ID, so the pair does not
        /// round-trip by type alone.
        /// </summary>
        UInt32 GetClipEntryIndex(UInt32 clipEntryId);

        ID GetClipId(UInt32 clipIndex);

        IBaseClip GetClip(UInt32 clipIndex);

        MTime GetRecIn(UInt32 clipIndex);

        ISuggestions GetSuggestions(UInt32 clipIndex);

        MTime GetDuration(UInt32 clipIndex);

        MTime GetMarkIn(UInt32 clipIndex);

        MTime GetMarkOut(UInt32 clipIndex);

        bool IsSelected(UInt32 clipIndex);

        bool HasFadeIn(UInt32 clipIndex);

        bool HasFadeOut(UInt32 clipIndex);

        MTime GetRecFadeIn(UInt32 clipIndex);

        MTime GetRecFadeOut(UInt32 clipIndex);

        MTime GetOverlapIn(UInt32 clipIndex);

        MTime GetOverlapOut(UInt32 clipIndex);

        MTime GetClipIn(UInt32 clipIndex);

        MTime GetClipOut(UInt32 clipIndex);

        MTime GetPhysIn(UInt32 clipIndex);

        MTime GetPhysOut(UInt32 clipIndex);

        Int32 GetZOrder(UInt32 clipIndex);

        ID GetAudioPannerId(UInt32 clipIndex);

        ID GetVideoFormatterId(UInt32 clipIndex);

        ID GetFadeInId(UInt32 clipIndex);

        ID GetFadeOutId(UInt32 clipIndex);

        ITransition GetFadeIn(UInt32 clipIndex);

        ITransition GetFadeOut(UInt32 clipIndex);

        TrimType GetTrimType(UInt32 clipIndex, TrimPosition position);

        /// <summary>
        /// Effects covers the track as a whole, while GetClipEffects gives the collection of a
        /// single clip.
        /// </summary>
        IEffectCollection Effects
        {
            get;
        }

        IEffectCollection GetClipEffects(UInt32 clipIndex);

        UInt32 GetClipIndex(ID id);

        /// <summary>
        /// Fills startClipIndex and endClipIndex for the span from startTime to endTime. The
        /// Boolean result says whether this worked, so check it before using the out values.
        /// </summary>
        Boolean GetRange(MTime startTime, MTime endTime, out UInt32 startClipIndex, out UInt32 endClipIndex);

        Boolean GetMinMax(out MTime startTime, out MTime endTime);

        Boolean IsRippleTrim(UInt32 clipIndex);

        Boolean IsOverwriteTrim(UInt32 clipIndex);

        /// <summary>
        /// Gives the trim selection as an in and an out clip index, each with its own TrimType, and
        /// reports success as a Boolean.
        /// </summary>
        Boolean Trim_GetSelection(out UInt32 uIn, out TrimType TypeIn, out UInt32 uOut, out TrimType TypeOut);

        SpeedMode GetSpeedMode(UInt32 clipIndex);

        double GetSpeedValue(UInt32 clipIndex);

        SpeedOptions GetSpeedOptions(UInt32 clipIndex);

        IFaderKeyFrameList GetFaderKeys(UInt32 clipIndex);

        IPannerKeyFrameList GetPannerKeys(UInt32 clipIndex);

        IList<ITrackSection> GetClipRangeInfo(UInt32 clipIndex);

        IList<ITrackSection> GetFreezeSections(UInt32 clipIndex);

        IList<ITrackSection> GetGaps();

        ID GetFormatter(UInt32 clipIndex);

        IOperatorProperty GetFormatterCustomProperty(UInt32 clipIndex);

        FormatterScalerModes GetFormatterScalerMode(UInt32 clipIndex);

        FormatterAlphaModes GetFormatterAlphaMode(UInt32 clipIndex);

        IClipboardObject GetFadeInClipboard(UInt32 clipIndex);

        IClipboardObject GetFadeOutClipboard(UInt32 clipIndex);

        IClipboardObject GetEffectsClipboard(UInt32 clipIndex);
    }
}
