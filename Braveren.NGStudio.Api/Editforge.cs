/*
 * Lists the kinds of edit action and the edit actions themselves, numbered implicitly after their
 * first members.
 */
using Braveren.AppFramework;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.Api
{
    /// <summary>
    /// Values count up from zero: simulateIt 0, doIt 1, cancel 2.
    /// </summary>
    public enum EditActionType
    {
        simulateIt = 0,
        doIt,
        cancel
    };

    public enum EditActions
    {
        /// <summary>
        /// SetVideoFormat is zero, so it is also the value of an unset EditActions.
        /// </summary>
        SetVideoFormat = 0,
        // Clip Commands
        clipInsert = 1,
        /// <summary>
        /// Each member after clipInsert is one more than the one before, so clipMove is 2 and
        /// clipDelete 10; inserting a member in the middle shifts every later value, which matters
        /// wherever these numbers are stored or passed.
        /// </summary>
        clipMove,
        clipSelect,
        clearClipSelection,
        clipTrim,
        clipTrimNextMonitorPosition,
        clipRouting,
        setTrimPoint,
        clearTrimPoints,
        clipDelete,
        // Track Commands
        trackEffectsPaste,
        trackMove,
        trackInsert,
        trackDelete,
        trackEditName,
        trackIsProtectedToggle,
        trackProtectAll,
        trackSourceSet,
        trackLevel,
        trackMetadataStore,
        // Montage Commands
        selectAllClips,
        slice,
        disband,
        effectAdd,
        effectDelete,
        clipAdjust,
        clipAdjustFade,
        clipTransitionDuration,
        clipSetFormatter,
        doNothing,
        rangeSet,
        rangeClear,
        rangeMove,
        rangeCopy,
        rangeDelete,
        rangeDeleteGaps,
        setMainTrack,
        SetStoryTrack,
        volumeKeyFrame,
        volumeKeyFrameAdjust,
        panKeyFrame,
        clipSpeedDelete,
        dropDVDButtonOnClip,
        clipSetDuration,
        clipApplySpeedEffect,
        clipSetSpeed,
        clipSetSpeedMode,
        clipSetSpeedOptions,
        selectionCopy,
        selectionCut,
        selectionPasteToMovie,
        selectionPasteToTrack,
        selectionPaste,
        copyTransition,
        rippleTransition,
        removeTransition,
        insertTransition,
       copyAllEffects,
        cutAllEffects,
        deleteAllEffects,
        deleteAllCorrections,
        findMedia,
        SetFocus,
        PasteInputToMontage,
        SetMasterVolume,
        ModifyMarker,
        StorylineAddFilter,
        StorylineSelectionSet,
        StorylineSelectionMove,
        StorylineSourceInsert,
        StorylineCut,
        StorylineCopy,
        StorylinePaste,
        /// <summary>
        /// DetachAudio, the last member, is 74; appending after it keeps every earlier value
        /// unchanged.
        /// </summary>
        DetachAudio
    }

   
}
