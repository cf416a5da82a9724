using System;
using System.Collections.Generic;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// A timeline sequence. Track accessors take a track index from 0 to GetTrackCount() - 1.
    /// </summary>
    public interface ISequence : IBaseClip, IObjectSnapshot, IQueryInterface
    {
        uint GetTrackCount();
        /// <summary>
        /// The main track and the story track are identified by index, and they may be the same
        /// track.
        /// </summary>
        uint GetMainTrackIndex();
        uint GetStoryTrackIndex();
        ID GetTrackId(uint trackIndex);
        /// <summary>
        /// Maps between track indexes and entry ids. Entry ids identify a track independently of
        /// its position.
        /// </summary>
        uint GetTrackIndex(uint trackEntryId);
        uint GetTrackEntryId(uint trackIndex);
        ITrack GetTrack(uint trackIndex);
        IClipboardObject GetTrackEffectsClipboard(uint trackIndex);
        SourceCategories GetTrackAllowedSourceCategories(uint trackIndex);
        SourceCategories GetTrackSourceCategories(uint trackIndex);
        /// <summary>
        /// Nesting depth of a track under its parent track.
        /// </summary>
        uint GetTrackSubLevel(uint trackIndex);
        string GetTrackName(uint trackIndex);
        bool IsTrackProtected(uint trackIndex);
        bool IsTrackCollapsed(uint trackIndex);
        double GetTrackLevel(uint trackIndex);
        bool IsTrackNarrator(uint trackIndex);
        string GetTrackLanguage(uint trackIndex);

        IClipboardObject Clipboard { get; }
        IClipboardObject StorylineClipboard { get; }

        /// <summary>
        /// The overall time extent of the sequence.
        /// </summary>
        void GetMinMax(out MTime min, out MTime max);
        /// <summary>
        /// Returns false when nothing has focus. The out indexes are not meaningful in that case.
        /// </summary>
        bool GetFocus(out uint trackIndex, out uint clipIndex);
        bool GetTrackAndIndex(ID id, out uint trackIndex, out uint clipIndex);
        /// <summary>
        /// Gives the inclusive clip index range on one track that overlaps the time span.
        /// </summary>
        bool GetRange(uint trackIndex, MTime startTime, MTime endTime, out uint startClipIndex, out uint endClipIndex);
        bool GetActiveRange(out MTime start, out MTime end);
        bool GetSelectedRange(out MTime start, out MTime end);

        /// <summary>
        /// Retrieves the state of the ripple trim. If a ripple trim is currently being executed, true is returned
        /// and the ripple trim position information is filled in.
        /// </summary>
        /// <param name="trackindex">Track index of ripple trim</param>
        /// <param name="clipIndex">Clip index of ripple trim</param>
        /// <param name="trimType">Type of trim</param>
        /// <param name="trimPosition">Position of trim</param>
        /// <returns>True if trim is in progress, false otherwise</returns>
        bool GetTrimFocus(out uint trackindex, out uint clipIndex, out TrimType trimType, out TrimPosition trimPosition);
        /// <summary>
        /// Retrieve all the information about the current trimming focus in the sequence.  
        /// Focus information about both trim sides is populated if two-sided trimming is 
        /// active.
        /// </summary>
        /// <param name="trackindex">Track index of the focus point</param>
        /// <param name="clipIndexPrime">Clip Index of the left-hand trim clip</param>
        /// <param name="clipIndexSecond">Clip Index of the right-hand trim clip</param>
        /// <param name="trimTypePrime">Type of left-hand trim</param>
        /// <param name="trimTypeSecond">Type of right-hand trim</param>
        /// <param name="trimPositionPrime">Location of left-hand trim</param>
        /// <param name="trimPositionSecond">Location of right-hand trim</param>
        /// <returns>True if trim info successfully populated, false otherwise (such as if trim is inactive)</returns>
        bool GetTrimFocusInfo(out uint trackindex, out uint clipIndexPrime, out uint clipIndexSecond, out TrimType trimTypePrime, out TrimType trimTypeSecond, out TrimPosition trimPositionPrime, out TrimPosition trimPositionSecond);

        /// <summary>
        /// Time position of the current trim focus.
        /// </summary>
        MTime GetTrimFocusPosition();
        /// <summary>
        /// Retrieves time and node ID to use for updating trim monitors during trim.
        /// </summary>
        /// <param name="timePrime">Time to use for primary (incoming) trim clip</param>
        /// <param name="idPrime">Node ID of primary (incoming) trim clip</param>
        /// <param name="timeSecond">Time to use for secondary (outgoing) trim clip</param>
        /// <param name="idSecond">Node ID of secondary (outgoing) trim clip</param>
        /// <returns>True if successful, false if this information cannot be found</returns>
        bool GetTrimMonitorPositions(out MTime timePrime, out ID idPrime, out MTime timeSecond, out ID idSecond);

        /// <summary>
        /// Compares the trim state against a saved version or the current content. See the
        /// parameter notes below.
        /// </summary>
        bool GetTrimmedAmounts(
            // Supply the document version for a saved sequence that you are comparing to the current untrimmed sequence.
            // For this calculation to be valid, the current untrimmed sequence must be the same as the one that was trimmed
            // after saving.  Use this feature at your own risk...
            // A value of 0 indicates that the comparison should be done with the current document conten. In this case, you
            // can supply the document identifier of the segment with which the clip to be checked originated from the current
            // document content. This comparison is safe and will yield correct results independent of the op chain, etc.
            uint referenceDocVersion,
            // If you supply 0, then this method will try to find this as an immediate child node (effect parent shortcut).
            ID objectIdCompare,
            // All values returned are in milliseconds and can be negative if the trim edit has taken over the limits of the children.
            // This information covers both the while op (fades) and the clips used as inputs into the chain, if any.
            out MTime trimIn, out MTime trimFadeIn, out MTime trimOut, out MTime trimFadeOut, out MTime trimRecIn, out MTime trimRecOut);

        bool IsTrimMode();
        bool Selection_IsActive();
        /// <summary>
        /// Returns a numeric identifier of the requested kind for an object.
        /// </summary>
        uint GetNodeIdentifier(ID obj, IdentifierType eType);

        /// <summary>
        /// Returns a keyframe list with timecodes to which clips can be moved and get magnetically attached.
        /// These are determined by the sequence type. One time based sequences might not have any magnetic points,
        /// whereas sequences that indirectly place clips on a shared time line are likely to have some.
        /// </summary>
        /// <param name="type">Specifies the types of magnetic to retrieve</param>
        IKeyFrameList GetMagneticPoints(MagneticPointType type);

        /// <summary>
        /// Return the storyline itmes as defined in IStoryItem
        /// </summary>
        /// <param name="bIgnoreSelection">If set to true, selection will not be taken into account</param>
        /// <returns>List of all storyline items</returns>
        IList<IStoryItem> GetStorylineItems(bool bIgnoreSelection);

        /// <summary>
        /// This method queries the transition type to wrap around the transition selected by the user.
        /// 
        /// This method will query the sequence core for the type of transition to wrap around the user selected
        /// transition. The user selects the transition to edit or makes a selection while in future selection mode.
        /// The sequence core then calls this callback to get the transition that should be wrapped around the
        /// selected transition.
        /// 
        /// The transition passed into the callback represents the default transition. This transition has been
        /// set as the next transition in the chain if pInNextNO is not NULL.
        /// 
        /// The application should return:
        /// 
        /// NULL          - no transition. This removes the user selected transition and replaces this with a cut.
        /// pInTransition - the default transition. This keeps the user selected transition.
        /// 
        /// Any other transition returned will replace the user selected transition. This means if the user selects
        /// a fade transition and in this callback he returns a dissolve transition the resulting selected transition
        /// shall be a dissolve.
        /// 
        /// The sequence core will ensure that no loops are created because of transition wrapping.
        /// </summary>
        /// <param name="token">Set up with the parameters of the transition requested. See TransitionTokenDescriptor for details on parameters provided in this request.</param>
        /// <param name="trackIndex">Specifies the track on which the transition resides. If the transition is a storyline transition this is ignored.</param>
        /// <param name="MTRecIn">Specifies the record in of the transition to replace by the - Sequencer Editor - editor</param>
        /// <param name="MTDuration">Specifies the duration of the transition to replace by the - Sequencer Editor - editor</param>
        /// <param name="mode">For the A/B view this contains the editmode to query the default transition</param>
        /// <param name="bStaticBehaviour">For the A/B view this contains the static behaviour to query the default transition</param>
        /// <param name="snap">For the A/B view this contains the snap to query the default transition</param>
        /// <returns>The returned value describes which transition to use instead of the default transition as described in the remarks section above. There is no need to create a transition token in this callback. The core will wrap it around later if necessary.</returns>
        ITransitionToken QueryTransition(ITransitionToken token, uint trackIndex, MTime MTRecIn, MTime MTDuration, SequenceEditMode mode, bool bStaticBehaviour, uint snap);

        // Convenience/utility methods for performing operations on tracks
        MTime SnapToMagnetic(MTime position, int snapFrames);
        /// <summary>
        /// Finds the nearest gap, or non-gap, on the chosen track, searching forward or backward
        /// from the position.
        /// </summary>
        MTime SnapToGap(MTime position, TrackSelector track, bool forwards);
        MTime SnapToNonGap(MTime position, TrackSelector track, bool forwards);
    }
}
