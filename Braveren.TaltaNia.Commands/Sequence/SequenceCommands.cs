using System;

using Braveren.AppFramework;

using Braveren.TaltaNia;
using Braveren.TaltaNia.Commands;

namespace Braveren.TaltaNia.Commands.Sequence
{
    /// <summary>
    /// Command to paste to a Montage Track
    /// </summary>
    public interface IPasteToMontageInputCommand : ISequenceEditCommand, ICommand
    {
        /// <summary>
        /// Clipboard to paste to sequence from
        /// </summary>
        IClipboardObject Clipboard { set; }

        /// <summary>
        /// track index of track to paste to
        /// </summary>
        UInt32 TrackIndex { set; }

        /// <summary>
        /// Clip in montage to paste to
        /// </summary>
        UInt32 ClipIndex { set; }

        /// <summary>
        /// Drop zone index to paste to
        /// </summary>
        UInt32 DropZoneIndex { set; }
    }

    /// <summary>
    /// Command to paste to a Sequence
    /// </summary>
    public interface IPasteToSequenceCommand : ISequenceEditCommand, ICommand
    {
        /// <summary>
        /// Clipboard to paste to sequence from
        /// </summary>
        IClipboardObject Clipboard { set; }

        /// <summary>
        /// Time to paste at
        /// </summary>
        MTime Position { set; }
    }

    /// <summary>
    /// Command to paste to a Storyline
    /// </summary>
    public interface IPasteToStorylineCommand : ISequenceEditCommand, ICommand
    {
        /// <summary>
        /// Clipboard to paste to sequence from
        /// </summary>
        IClipboardObject Clipboard { set; }

        /// <summary>
        /// Time to paste at
        /// </summary>
        MTime Position { set; }
    }

    /// <summary>
    /// Command to paste to track at a time position
    /// </summary>
    public interface IPasteToTrackPositionCommand : ISequenceEditCommand, ICommand
    {
        /// <summary>
        /// Clipboard to paste to sequence from
        /// </summary>
        IClipboardObject Clipboard { set; }

        /// <summary>
        /// Time to paste at
        /// </summary>
        MTime Position { set; }

        /// <summary>
        /// Track index to paste at position
        /// </summary>
        UInt32 TrackIndex { set; }
    }

    /// <summary>
    /// Command to paste single object or group of objects with identical track type at time position on track
    /// </summary>
    public interface IPasteTrackEffectsCommand : ISequenceEditCommand, ICommand
    {
        /// <summary>
        /// Clipboard to paste from
        /// </summary>
        IClipboardObject Clipboard { set; }

        /// <summary>
        /// Track to edit in sequence
        /// </summary>
        UInt32 TrackIndex { set; }
    }

    /// <summary>
    /// Command to add a track to a sequence.
    /// </summary>
    public interface ISequenceAddNarratorTrackCommand : ISequenceEditCommand, ICommand
    {
        /// <summary>
        /// Name the narrator track.
        /// </summary>
        string TrackName { set; }
    }

    /// <summary>
    /// Command to extend or shorten the length of a clip
    /// </summary>
    public interface ISequenceAdjustCommand : ISequenceEditCommand, ICommand
    {
        /// <summary>
        /// The track whose current clip is to be adjusted
        /// </summary>
        UInt32 TrackIndex { set; }

        /// <summary>
        /// The sequence time of the clip to be adjusted
        /// </summary>
        MTime Position { set; }

        /// <summary>
        /// The signed number of frames by which to adjust an end of the clip
        /// </summary>
        MTime Shift { set; }

        /// <summary>
        /// The number of frames on which to snap
        /// </summary>
        Int32 SnapFrames { set; }

        /// <summary>
        /// True to adjust both the head and tail of the clip
        /// </summary>
        bool TrimBoth { set; }
    }

    /// <summary>
    /// Command to extend or shorten the length of the current transition by adjusting the end point 
    /// between the two adjacent clips.
    /// </summary>
    public interface ISequenceAdjustFadeCommand : ISequenceEditCommand, ICommand
    {
        /// <summary>
        /// The track whose current transition is to be adjusted
        /// </summary>
        UInt32 TrackIndex { set; }

        /// <summary>
        /// The sequence time of the transition to be adjusted
        /// </summary>
        MTime Position { set; }

        /// <summary>
        /// The signed number of frames by which to adjust an end of the transition
        /// </summary>
        MTime Shift { set; }

        /// <summary>
        /// The number of frames on which to snap
        /// </summary>
        Int32 SnapFrames { set; }
    }

    /// <summary>
    /// Command to clear trim points
    /// </summary>
    public interface ISequenceClearTrimPointsCommand : ISequenceEditCommand, ICommand
    {
        /// <summary>
        /// Track Index to clear trim points on
        /// </summary>
        UInt32 TrackIndex { set; }
    }

    /// <summary>
    /// The command to delete a video, audio, or event track, and everything on it.
    /// </summary>
    public interface ISequenceDeleteTracksCommand : ISequenceEditCommand, ICommand
    {
        /// <summary>
        /// Index of track to delete
        /// </summary>
        void AddTrackIndex(UInt32 index);
    } // interface ISequenceDeleteTracksCommand


    /// <summary>
    /// Defines the base command for sequence editing.
    /// </summary>
    /// <remarks>
    /// This interface supports CLS rules.
    /// </remarks>
    public interface ISequenceEditCommand
    {
        /// <summary>
        /// Assiciate the sequence being edit with this command
        /// </summary>
        /// <returns> true on success, false on failure </returns>
        bool SetSequence(ID id);

        /// <summary>
        /// Edit mode that defines, style, source sync, and track sync.
        ///</summary> 
        void SetEditMode(SequenceEditMode editMode);

    } // interface ISequenceEditCommand

    /// <summary>
    ///  Command used to perform an insert of a video or audio clip
    ///  at a specified position in a sequence
    /// </summary>
    public interface ISequenceInsertCommand : ISequenceEditCommand, ICommand
    {
        /// <summary>
        /// Single time at which to perform the insert
        /// </summary>
        MTime Position { set; }

        /// <summary>
        ///  Specify the index of the track on which to insert 
        /// </summary>
        UInt32 TrackIndex { set; }

        /// <summary>
        /// Create a new active track on which to insert if true
        /// </summary>
        bool InsertNewTrack { set; }

        /// <summary>
        /// The name of the new track to create
        /// </summary>
        string NewTrackName { set; }

        /// <summary>
        /// Perform a replace command if set to true
        /// </summary>
        bool ReplaceExistingClip { set; }

        /// <summary>
        /// The number of frames on which to snap
        /// </summary>
        Int32 SnapFrames { set; }

        /// <summary>
        /// The push/ripple of a clip will perform a trim to correct the clip volume and duration
        /// values if set to true.
        /// NOTE: Will return fail on occurrence of having to perform a corrective round.
        /// </summary>
        bool AutoSnapFirstClip { set; }

        /// <summary>
        /// Returns true if the clip needs to be added to the 3D input pool
        /// </summary>
        bool Is3DEnable { set; }

        /// <summary>
        /// The categories of the storylineTrackEvent to which this command should apply.
        /// </summary>
        SourceCategories Categories { set; }

        /// <summary>
        /// Deduces the format of the sequence from the first clip inserted, regardless
        /// of whether the sequence is empty or not.
        /// </summary>
        bool DeduceFormatFromFirstClip { set; }

        /// <summary>
        ///  For poorly formed clips, need extra information to get 
        ///  required number of video fields correct 
        /// </summary>
        bool AddInsertInfo(RecordInsertInfo info);

        /// <summary>
        /// For poorly formed clips, need extra information to get 
        /// required number of video fields correct 
        /// </summary>
        bool AddInsertInfo(IDInsertInfo info);

        /// <summary>
        /// For Scene clip, need additional scene information if
        /// inserting a subset of the clip (hide-clip-parts cases)
        /// </summary>
        bool AddInsertInfo(SceneInsertInfo info);
    } // interface ISequenceInsertCommand

    /// <summary>
    ///  Command used to retrieve extra information after a ISequenceInsertCommand has executed on a sequence
    /// </summary>
    public interface ISequenceInsertCommandInfo : ICommandInfo
    {
        /// <summary>
        /// Array of the AssetIds of the clips actually inserted on the sequence.
        /// </summary>
        ID[] InsertedClips { get; }
    } // interface ISequenceInsertCommandInfo

    /// <summary>
    /// Command used to perform an insert of a narration at a specified position in a sequence
    /// </summary>
    public interface ISequenceInsertNarrationCommand : ISequenceEditCommand, ICommand
    {
        /// <summary>
        /// Starting sequence time to perform the insert
        /// </summary>
        MTime Position { set; }


        /// <summary>
        /// True if the narration should be inserted on a new track
        /// </summary>
        bool InsertNewTrack { set; }

        /// <summary>
        /// The name of the new track to create
        /// </summary>
        string NewTrackName { set; }

        /// <summary>
        /// Perform a replace command if set to true
        /// </summary>
        bool ReplaceExistingClip { set; }

        /// <summary>
        /// The number of frames on which to snap
        /// </summary>
        Int32 SnapFrames { set; }

        /// <summary>
        ///  For poorly formed narration clips, need extra information to get 
        ///  required number of video fields correct 
        /// </summary>
        bool AddInsertInfo(RecordInsertInfo info);
    } // interface ISequenceInsertNarrationCommand

    ///
    /// \brief Command to add a track to a sequence.
    ///
    public interface ISequenceInsertTrackCommand : ISequenceEditCommand, ICommand
    {
        /// <summary>
        /// The name of the new track.
        ///</summary> 
        string TrackName { set; }

        /// <summary>
        /// The index of where to insert the track. -1 means at the end of the list.
        ///</summary> 
        UInt32 Index { set; }

        /// <summary>
        /// The level of the new track.
        ///</summary> 
        UInt32 Level { set; }

    } // interface ISequenceInsertTrackCommand

    /// <summary>
    /// Command to insert a transition.
    /// </summary>
    /// <remarks>
    /// This command inserts a transition. The way that transition inserts work,
    /// is that it will take the material under the incoming transition, and insert
    /// it to the left. Then the new transition will be inserted.
    /// 
    /// NOTE: This command is very similar to ISequenceInsertCommand. This command was
    /// created to support a smaller set of options.
    /// </remarks>
    public interface ISequenceInsertTransitionCommand : ISequenceEditCommand, ICommand
    {
        /// <summary>
        /// Start time at which to perform the insert
        /// </summary>
        MTime Position { set; }

        /// <summary>
        ///  Specify the index of the track on which to insert 
        /// </summary>
        UInt32 TrackIndex { set; }

        /// <summary>
        /// The object model ID for the transition to insert
        /// </summary>
        Guid DbRecordGuid { set; }

        /// <summary>
        /// Default duration. The duration set will be the minimum of the default 
        /// duration and either the duration of the incoming or outgoing clip.
        /// </summary>
        MTime DefaultDuration { set; }

        /// <summary>
        /// The number of frames on which to snap
        /// </summary>
        Int32 SnapFrames { set; }

        /// <summary>
        /// If this is set to true, the transition IN/OUT points are changed to OUT/IN to shift the holding bar to the left
        /// This will cause flanking durations to be taken form the end of the preceeding clip and the beginning 
        /// of the following clip
        /// </summary>
        bool SwitchInOut { set; }

        /// <summary>
        /// ImageLib Option ID for the transition being inserted
        ///</summary>
        Int32 PresetID { set; }

        /// <summary>
        /// Whether the transition being inserted is dynamic
        ///</summary>
        bool IsDynamic { set; }

        /// <summary>
        /// Check if selection of transition section contains more than one transition function
        ///</summary>
        bool CheckSelection { set; }

    } // interface ISequenceInsertTransitionCommand

}// namespace Braveren.TaltaNia.Commands.Sequence
