using System;

using System.Collections.Generic;

using Braveren.AppFramework;


using Braveren.TaltaNia.Commands;
using Braveren.TaltaNia.Commands.MediaClipCollection;
using Braveren.TaltaNia.Commands.Sequence;

namespace Braveren.TaltaNia
{
    //IModifyEffectCommand
    /// <summary>
    /// This is the interface for the command to modify effect on clip in sequence.
    /// </summary>
    public interface IModifyEffectCommand : ICommand
    {
        /// <summary>
        /// The ID for the clip effect list object to modify effect on. This object must be obtained through the Object Model. 
        /// </summary>
        ID EffectListId { set; }

        /// <summary>
        /// The effect state, true : effect active; false : effect inactive 
        /// </summary>
        bool Active { set; }

        /// <summary>
        /// The position of the effect in the clip effect list to modify. 
        /// Only allowed if the effect list is of type EffectListType.Effect. 
        /// </summary>
        int Position { set; }

    } // interface IModifyEffectCommand

    //IModifyEffectSceneCommand
    /// <summary>
    /// The command to modify effect on scene in media clip collection during Source Settings.
    /// </summary>
    public interface IModifyEffectSceneCommand : IActivateClipEffectCommand,  ICommand
    {
        /// <summary>
        /// Scene index of the scene in which Effect will be modified
        /// </summary>
        UInt32 SceneIdx { set; }

    }

    //IMontageClearInputCommand
    /// <summary>
    /// This is the interface for clearing input montage editing.
    /// </summary>
    public interface IMontageClearInputCommand : ICommand
    {
        /// <summary>
        /// The ID for the montage object to clear input. This object must be obtained through the Object Model. 
        /// </summary>
        ID TargetObjectId { set; }
        /// <summary>
        /// The input to clear 
        /// </summary>
        Int32 InputId { set; }
    } // interface IMontageClearInputCommand

    //IMontageMuteAudioInputCommand
    /// <summary>
    /// This is the interface for the montage object mute audio input command.
    /// </summary>
    public interface IMontageMuteAudioInputCommand : ICommand
    {

        /// <summary>
        /// The ID for the montage object to enable/disable. This object must be obtained through the Object Model. 
        /// </summary>
        ID TargetObjectId { set; }
        /// <summary>
        /// A specified input
        /// </summary>
        Int32 InputId { set; }
        /// <summary>
        /// True for enable/false for disable. 
        /// </summary>
        bool Mute { set; }

    } // interface IMontageMuteAudioInputCommand

    //IMontagePrepareForEditingCommand
    /// <summary>
    /// This is the interface for preparing a montage for editing.
    /// </summary>
    public interface IMontagePrepareForEditingCommand : ICommand
    {
        /// <summary>
        /// The ID for the montage object to prepare for editing. This object must be obtained through the Object Model.
        ///  </summary>
        ID TargetObjectId { set; }

    } // interface IMontagePrepareForEditingCommand

    //IMontageSetFiltersInputCommand
    /// <summary>
    /// This is the interface for setting filters input montage editing.
    /// </summary>
    public interface IMontageSetFiltersInputCommand : ICommand
    {
        /// <summary>
        /// The ID for the montage object to set filters for input. This object must be 
        /// obtained through the Object Model. 
        /// </summary>
        ID TargetObjectId { set; }
        /// <summary>
        /// A specified input
        /// </summary>
        Int32 InputId { set; }
        /// <summary>
        /// Property of the Filter
        /// </summary>
        System.Collections.Generic.IList<IOperatorProperty> FilterProperties { set; }
    } // interface IMontageSetFiltersInputCommand

    //IMontageSetInputCommand
    /// <summary>
    /// This is the interface for setting input montage editing.
    /// </summary>
    public interface IMontageSetInputCommand : ICommand
    {
        /// <summary>
        /// The ID for the montage object to set input. This object must be obtained through the Object Model. 
        /// </summary>
        ID TargetObjectId { set; }
        /// <summary>
        /// A specified input
        /// </summary>
        Int32 InputId { set; }

        /// <summary>
        /// For poorly formed clips, need extra information to get 
        /// required number of video fields correct 
        /// If either field is negative, the clips video is incorrect.
        /// </summary>
        bool SetInsertInfo(RecordInsertInfo info);

        /// <summary>
        ///  For Scene clip, need additional scene information if
        ///  inserting a subset of the clip (hide-clip-parts cases)
        /// </summary>
        bool SetInsertInfo(SceneInsertInfo info);

    } // interface IMontageSetInputCommand

    /// <summary>
    /// This is the interface for setting sections montage editing.
    /// </summary>
    public interface IMontageSetSectionsCommand : ICommand
    {
        /// <summary>
        /// The ID for the montage object to set sections. This object must be obtained through the Object Model. 
        /// </summary>
        ID TargetObjectId { set; }
        /// <summary>
        /// Input times 
        /// </summary>
        MTime[] Times { set; }
        /// <summary>
        /// Mark in time 
        /// </summary>
        MTime MarkIn { set; }
        /// <summary>
        /// Mark out time 
        /// </summary>
        MTime MarkOut { set; }

    } // interface IMontageSetSectionsCommand

    //IMontageShiftInputCommand
    /// <summary>
    /// This is the interface for shifting input montage editing.
    /// </summary>
    public interface IMontageShiftInputCommand : ICommand
    {

        /// <summary>
        /// The ID for the montage object to shift input. This object must be obtained through the Object Model. 
        /// </summary>
        ID TargetObjectId { set; }
        /// <summary>
        /// A specified input
        /// </summary>
        Int32 InputId { set; }
        /// <summary>
        /// Time to shift 
        /// </summary>
        MTime TimeShift { set; }

    } // interface IMontageShiftInputCommand


    ///IMoveClipEffectCommand
    /// <summary>
    /// The command to move second-level Effect in the second-level Effect List. 
    /// </summary>
    public interface IMoveClipEffectCommand : ICommand
    {
        /// <summary>
        /// ID of the clip reference for which the Effect List is to be affected. 
        /// This object must be obtained through the Object Model.
        /// </summary>
        ID SourceId { set; }

        /// <summary>
        /// Indicates the type of Effect List to modify 
        /// </summary>
        EffectUsage ListType { set; }

        /// <summary>
        /// If true, indicates that this command is being called from a parent command,
        /// and should not modify the clip.
        /// </summary>
        bool SubCommand { set; }

        /// <summary>
        /// The position of the effect to be moved. 
        /// </summary>
        Int32 Position { set; }
        
        /// <summary>
        /// The new position of the effect. 
        /// </summary>
        Int32 TargetPosition { set; }

    } // interface IMoveClipEffectCommand


    //IMoveClipSceneCommand
    /// <summary>
    /// The command to move scene on media clip collection object during Source Settings.
    /// </summary>
    public interface IMoveClipSceneCommand : ICommand
    {
        /// <summary>
        /// clipId of clip to move scene of.  Must be obtained through the Object Model
        /// </summary>
        ID SourceId { set; }
        /// <summary>
        /// Scene Index 
        /// </summary>

        uint SceneIdx { set; }
        /// <summary>
        /// New Scene start time
        /// </summary>

        MTime NewSceneStart { set; }

    } // interface IMoveClipSceneCommand


    //IMoveEffectCommand 
    /// <summary>
    /// The command to move Effect in the Effect List. 
    /// </summary>
    public interface IMoveEffectCommand : ICommand
    {
        /// <summary>
        /// The ID of the effect list object to modify effect on. This object must be obtained through the Object Model.
        /// </summary>
        ID EffectListId { set; }
        /// <summary>
        /// The position of the effect to be moved. 
        /// </summary>
        Int32 Position { set; }
        /// <summary>
        /// The new position of the effect. 
        /// </summary>
        Int32 TargetPosition { set; }

    } // interface IMoveEffectCommand

    //IMoveEffectSceneCommand
    /// <summary>
    /// The command to Move Effect in an effect list for a scene in media clip collection during Source Settings.
    /// </summary>
    public interface IMoveEffectSceneCommand : IMoveClipEffectCommand, ICommand
    {
        /// <summary>
        /// Scene Index of the Scene in which Effect will be moved.
        /// </summary>
        UInt32 SceneIdx { set; }

    }

    //IMoveObjectTitleCommand
    /// <summary>
    /// Command to move an object in a title by a specified number of pixels.
    /// </summary>
    public interface IMoveObjectTitleCommand : ITitleCommand, ICommand
    {
        /// <summary>
        /// Pixels to move
        /// </summary>
        int NumberOfPixels { set; }
        /// <summary>
        /// Direction to move
        /// </summary>
        MoveDirection Direction { set; }
    } // interface IMoveObjectTitleCommand


    //IMoveTextLayerCursorTitleCommand
    /// <summary>
    /// Command to move the cursor in the Text Layer while editing.
    /// </summary>
    public interface IMoveTextLayerCursorTitleCommand : ITitleCommand, ICommand
    {
        /// <summary>
        /// Type of cursor movement to execute
        /// </summary>
        CursorMoveTypes CursorMoveType { set; }
        /// <summary>
        /// Whether to tell the Text Layer to do a selection
        /// </summary>
        bool DoSelect { set; }
    } // interface IMoveTextLayerCursorTitleCommand

    // IMoveTrackEffectCommand
    /// <summary>
    /// The command to move track effect on a sequence clip.
    /// </summary>
    public interface IMoveTrackEffectCommand : ISequenceEditCommand, ITrackEffectBaseCommand, ICommand
    {
        /// <summary>
        /// The position of the effect to be moved. 
        /// </summary>
        Int32 Position { set; }
        
        /// <summary>
        /// The new position of the effect. 
        /// </summary>
        Int32 TargetPosition { set; }
    } // interface IMoveTrackEffectCommand


    //IOrderObjectTitleCommand
    /// <summary>
    /// Command to change the order of objects in a title.
    /// </summary>
    public interface IOrderObjectTitleCommand : ITitleCommand, ICommand
    {
        /// <summary>
        /// Objects to reorder
        /// </summary>
        System.Collections.Generic.IList<Int32> ObjectIds { set; }
        /// <summary>
        /// Object intended to place objects after
        /// </summary>
        Int32 AfterObjectId { set; }
        /// <summary>
        /// Ordering type
        /// </summary>
        OrderTypes OrderType { set; }

    } // interface IOrderObjectTitleCommand


    //IPasteXMLDataTitleCommand
    /// <summary>
    /// Command to paste incoming data as objects in the current title instance.
    /// </summary>
    public interface IPasteXMLDataTitleCommand : ITitleCommand, ICommand
    {

        /// <summary>
        ///  XML data
        /// </summary>
        string XMLData { set; }
    } // interface IPasteXMLDataTitleCommand

    //IPositionCommandInfo
    /// <summary>
    /// Position Command Info interface
    /// </summary>
    public interface IPositionCommandInfo : ICommandInfo
    {

        /// <summary>
        /// Command position.
        /// </summary>
        MTime Position { get; }
    }

    //IPositionObjectsTitleCommand
    /// <summary>
    /// Command to position objects within their group bounding box.
    /// </summary>
    public interface IPositionObjectsTitleCommand : ITitleCommand, ICommand
    {
        /// <summary>
        ///  Object ids 
        /// </summary>
        System.Collections.Generic.IList<Int32> ObjectIds { set; }
        /// <summary>
        /// Position
        /// </summary>
        HandleTypes Position { set; }
    } // interface IPositionObjectsTitleCommand


    //IPrepareTitleCommand
    /// <summary>
    /// The Command to prepare a title with a video format and duration.
    /// </summary>
    public interface IPrepareTitleCommand : ICommand
    {
        /// <summary>
        /// The ID for the the title to modify
        /// </summary> 
        bool SetObject(ID id);

        /// <summary>
        /// The new title Video Format 
        /// </summary>
        VideoFormat VideoFormat { set; }

        /// <summary>
        /// The new duration for the title and any static content 
        /// </summary>
        MTime Duration { set; }

    } //IPrepareTitleCommand

    //IReconnectObjectTitleCommand
    /// <summary>
    /// Command to reconnect objects to a new parent.
    /// </summary>
    public interface IReconnectObjectTitleCommand : ITitleCommand, ICommand
    {
        /// <summary>
        /// Objects to reconnect
        /// </summary>
        System.Collections.Generic.IList<Int32> ObjectIds { set; }
        /// <summary>
        /// place objects after objectId in zOrder
        /// </summary>
        Int32 AfterObjectId { set; }
        /// <summary>
        /// Target parent objectId
        /// </summary>
        Int32 NewParentId { set; }
    } // interface IReconnectObjectTitleCommand


    //IRegroupObjectsTitleCommand
    /// <summary>
    /// Command to regroup objects back to the group object.
    /// </summary>
    public interface IRegroupObjectsTitleCommand : ITitleCommand, ICommand
    {
        /// <summary>
        ///  selectGroupObject
        /// </summary>
        bool SelectGroupObject { set; }
    }

    //IRehideClipScenesCommand
    /// <summary>
    /// Rehide clip scenes.
    /// </summary>
    public interface IRehideClipScenesCommand : ICommand
    {
        /// <summary>
        /// Source Id
        /// </summary>
        ID SourceId { set; }
    }

    //IReorderDetailTitleCommand
    /// <summary>
    /// Command to reorder Title Layer Details. 
    /// </summary>
    public interface IReorderDetailTitleCommand : ITitleCommand, ICommand
    {
        /// <summary>
        /// DetailId of detail to reorder
        /// </summary>
        Int32 DetailId { set; }
        /// <summary>
        ///  LookId for details to reorder
        /// </summary>
        Int32 LookId { set; }
        /// <summary>
        ///  DetailId of detail to insert reordering detail after or -1 to
        ///  insert detail at the beginning of look
        /// </summary>
        Int32 InsertAfterDetailId { set; }
    } // interface IReorderDetailTitleCommand


    //IReplaceObjectTitleCommand
    /// <summary>
    /// Command to replace an object in a title.
    /// </summary>
    public interface IReplaceObjectTitleCommand : ITitleCommand, ICommand
    {
        /// <summary>
        /// Object to replace
        /// </summary>
        Int32 OldObjectId { set; }
        /// <summary>
        ///  Object to replace with
        /// </summary>
        Int32 NewObjectId { set; }
    } // interface IReplaceObjectTitleCommand

    //IResetAllClipEffectCommand
    /// <summary>
    ///  The command to reset all Effects in an Effect List. 
    /// </summary>
    public interface IResetAllClipEffectCommand : ICommand
    {
        /// <summary>
        /// Id of the clip to reset the effect for. 
        /// </summary>
        ID SourceId { set; }
        /// <summary>
        /// Indicates the Effect List type 
        /// </summary>
        EffectUsage ListType { set; }
        /// <summary>
        /// If true, indicates that this command is being called from a parent command,
        /// and should not modify the clip.
        /// </summary>
        bool SubCommand { set; }
    } // interface IResetAllClipEffectCommand


    //IResetSourceCorrectionsCommand
    /// <summary>
    /// Two SetSourceAttributeCommand commands - Move and Resize.  Both are allowed one instance only.
    /// Use ObjectModel.Project.UniqueIds to obtain Ids for Move and Resize.
    /// </summary>
    public interface IResetSourceCorrectionsCommand : ICommand
    {

        /// <summary>
        /// clipId of clip to reset source corrections on.  Must be obtained through the Object Model
        /// </summary>
        ID SourceId { set; }
    } // interface IResetSourceCorrectionsCommand

    ///IRoutingCommand 
    /// <summary>
    /// The command to set clip routing
    /// </summary>
    public interface IRoutingCommand : ISequenceEditCommand, ICommand
    {
        /// <summary>
        /// TrackIndex of track
        /// </summary>
        UInt32 TrackIndex { set; }
        /// <summary>
        /// ClipIndex of clip
        /// </summary>
        UInt32 ClipIndex { set; }
        /// <summary>
        /// The categories of the storylineTrackEvent to which this command should apply.
        /// </summary>
        SourceCategories Categories { set; }

    } // interface IRoutingCommand

    //ISaveLookTitleCommand
    /// <summary>
    /// Command to save a look to an XML file.
    /// </summary>
    public interface ISaveLookTitleCommand : ITitleCommand, ICommand
    {
        /// <summary>
        /// Look to save.
        /// </summary>
        Int32 LookId { set; }
        /// <summary>
        /// Base file name to save look with.
        /// </summary>
        string FileName { set; }
    } // interface ISaveLookTitleCommand

    //ISelectObjectsTitleCommand
    /// <summary>
    /// Command to change the selection state of objects in the title.
    /// </summary>
    public interface ISelectObjectsTitleCommand : ITitleCommand, ICommand
    {
        /// <summary>
        /// Objects to select
        /// </summary>
        System.Collections.Generic.IList<Int32> ObjectIds { set; }
        /// <summary>
        ///  toggle state of object selection
        /// </summary>
        bool Toggle { set; }
    } // interface ISelectObjectsTitleCommand


    //ISelectRegionTitleCommand
    /// <summary>
    /// Command to select the objects in the selection region rectangle.
    /// </summary>
    public interface ISelectRegionTitleCommand : ITitleCommand, ICommand
    {
        /// <summary>
        /// Left, in pixels, of the selection rectangle.
        /// </summary>
        double Left { set; }
        /// <summary>
        /// Top, in pixels, of the selection rectangle.
        /// </summary>
        double Top { set; }
        /// <summary>
        /// Width, in pixels, of the selection rectangle.
        /// </summary>
        double Width { set; }
        /// <summary>
        /// Height, in pixels, of the selection rectangle.
        /// </summary>
        double Height { set; }
        /// <summary>
        /// The toggle state of the object selection.
        /// </summary>
        bool Toggle { set; }
    } // interface ISelectRegionTitleCommand

    //ISelectTextLayerTextTitleCommand
    /// <summary>
    /// Command to select text in the Text Layer.  This command takes start and length as parameters.
    /// </summary>
    public interface ISelectTextLayerTextTitleCommand : ITitleCommand, ICommand
    {
        /// <summary>
        /// Start of the selection, in characters.
        /// </summary>
        Int32 SelectStart { set; }
        /// <summary>
        /// Number of characters to select.  A number of zero unselects all characters.
        /// </summary>
        Int32 SelectCount { set; }
    } // interface ISelectTextLayerTextTitleCommand


    //ISequenceSelectionSetDurationCommand
    /// <summary>
    /// A command that changes the duration of the transitions in a selection.
    /// </summary>
    public interface ISequenceSelectionSetDurationCommand : ISequenceEditCommand, ICommand
    {
        /// <summary>
        /// Sets the new durations for the transitions in the selection.
        /// </summary>
        void SetDuration(MTime duration);
    }

    // ISequenceSetTransitionCommand
    /// <summary>
    /// Command to create a new transition.
    /// </summary>
    public interface ISequenceSetTransitionCommand : ISequenceEditCommand, ICommand
    {
        /// <summary>
        /// object index
        /// </summary>
        UInt32 TrackIndex { set; }

        /// <summary>
        /// object index
        /// </summary>
        UInt32 ObjectIndex { set; }

        /// <summary>
        /// Default duration. The duration set will be minimum of this parameter, 
        /// the duration that can fit in between the outpoint of the outgoing media 
        /// and inpoint of the incoming media, and maximum duration allowed.
        /// </summary>
        MTime DefaultDuration { set; }

        /// <summary>
        /// Transition type.
        /// </summary>
        TransitionType Type { set; }

        /// <summary>
        /// Object model guid for the engine component of the transition.
        /// If this guid is null the default video transition will be used.
        /// 
        /// NOTE: MTSTransitionEng is an Braveren internally used class. Customers
        /// may define their own transition engine components, it is not necessary
        /// to reference the Braveren class directly. 
        /// </summary>
        Guid EngGuid { set; }

        /// <summary>
        /// Object model guid for the fx component of the transition.
        /// If this guid is null the default video transition will be used.
        /// 
        /// NOTE: ITransitionEffect is an Braveren internally used class. Customers
        /// may define their own transition FX components, it is not necessary
        /// to reference the Braveren class directly. Customers define their own 
        /// transition engine components. 
        /// </summary>
        Guid FxGuid { set; }

        /// <summary>
        /// Object model guid for thr UI for the transition.
        /// If this guid is null no UI will be provide for modifying the transition.
        /// </summary>
        Guid UiGuid { set; }

        /// <summary>
        /// Object model Option for the preset
        /// </summary>
        Int32 PresetID { set; }
    }

    // ISequenceTrackPanningBalanceCommand
    /// <summary>
    /// Multichannel audio pan/balance command
    /// Used to set the pan/balance for the entire transition.
    /// </summary>
    public interface ISequenceTrackPanningBalanceCommand : ISequenceEditCommand, ICommand
    {
        /// <summary>
        ///  track index
        /// </summary>
        UInt32 TrackIndex
        {
            // UInt32 has no -1 sentinel, so every value names a real track index starting at 0.
            set;
        }

        /// <summary>
        /// object index
        /// </summary>
        UInt32 ObjectIndex
        {
            // Together with TrackIndex this picks one track event. Both values are needed before
            // the command can find its target.
            set;
        }

        /// <summary>
        /// time within sequence
        /// </summary>
        MTime Position
        {
            // This is a sequence time, not an offset inside the clip, and it picks which point the
            // balance applies to.
            set;
        }

        /// <summary>
        /// 0.0 &lt; balance &lt; 1.0
        /// </summary>
        double Balance
        {
            // The documented range is exclusive at both ends, so 0.0 and 1.0 themselves fall
            // outside it. The property is write-only, so the command gives no way to read back the
            // value it was given.
            set;
        }
    } // interface ISequenceTrackPanningBalanceCommand

    // ISequenceTrackPanningDeleteAllCommand
    /// <summary>
    /// Multichannel Track Panning Delete All command
    /// Remove all panning from the track.
    /// </summary>
    public interface ISequenceTrackPanningDeleteAllCommand : ISequenceEditCommand, ICommand
    {

        /// <summary>
        /// track on which the transition pans
        /// </summary>
        UInt32 TrackIndex
        {
            // Unsigned, so a negative or "all tracks" value cannot be expressed here. Each command
            // deletes panning from one track only.
            set;
        }

        /// <summary>
        /// object index
        /// </summary>
        UInt32 ObjectIndex
        {
            // Together with TrackIndex this names the event whose whole panning is removed. Unlike
            // the single-point delete, this command takes no Position.
            set;
        }
    } // interface ISequenceTrackPanningDeleteAllCommand

    // ISequenceTrackPanningDeleteCommand
    /// <summary>
    /// Multichannel Track Panning Delete command
    /// Deletes the Panning Point on the track point at the positon specified.
    /// </summary>

    public interface ISequenceTrackPanningDeleteCommand : ISequenceEditCommand, ICommand
    {

        /// <summary>
        /// track on which the transition delete the pan
        /// </summary>
        UInt32 TrackIndex
        {
            // Unsigned track index, counted from 0.
            set;
        }

        /// <summary>
        /// track event index
        /// </summary>
        UInt32 ObjectIndex
        {
            // Together with TrackIndex this names the track event that holds the panning point.
            set;
        }

        /// <summary>
        /// Point to be deleted
        /// </summary>
        MTime Position
        {
            // Only the point at this sequence time is removed, so the time has to match an
            // existing point for the delete to find it.
            set;
        }

    } // interface ISequenceTrackPanningDeleteCommand

    // ISequenceTrackPanningRevertToSteteoCommand
    /// <summary>
    /// Multichannel Track Panning Revert To Steteo command
    /// Remove all panning except Stereo from the track.
    /// </summary>
    public interface ISequenceTrackPanningRevertToSteteoCommand : ISequenceEditCommand, ICommand
    {

        /// <summary>
        /// track on which the transition pans
        /// </summary>
        UInt32 TrackIndex
        {
            // Unsigned track index, counted from 0. Per the summary, the stereo panning on this
            // track is kept and all other panning is removed.
            set;
        }

        /// <summary>
        /// object index
        /// </summary>
        UInt32 ObjectIndex
        {
            // Together with TrackIndex this names the track event to revert.
            set;
        }
    } // interface ISequenceTrackPanningRevertToSteteoCommand

    // ISequenceTrackPanningSetCommand
    /// <summary>
    /// Multichannel audio pan/Balance command
    /// Sets the pan/balance for the point on the transition that you specify.
    /// </summary>
    public interface ISequenceTrackPanningSetCommand : ISequenceEditCommand, ICommand
    {

        /// <summary>
        /// track index
        /// </summary>
        UInt32 TrackIndex
        {
            // Unsigned track index, counted from 0. It is set in the same way as on the other
            // panning commands, so the same track/object pair can be reused across them.
            set;
        }

        /// <summary>
        /// Track object Index
        /// </summary>
        UInt32 ObjectIndex
        {
            // Together with TrackIndex this names the event that holds the panning point.
            set;
        }

        /// <summary>
        /// Position
        /// </summary>
        MTime Position
        {
            // The sequence time of the point that the X, Y, LFE and Focus values are written to.
            set;
        }

        /// <summary>
        /// Value for object panning on X-Y plane relative to origin and vol
        /// X Position (valid to 1.0 (right max from origin) to -1.0 (Left max from origin))
        /// Valid if RelPosition is TRUE only .
        /// </summary>
        double XPos
        {
            // The documented range runs from -1.0 (full left) through 0.0 (the origin) to 1.0
            // (full right).
            set;
        }

        /// <summary>
        /// Value for object panning on X-Y plane relative to origin and vol
        /// Y Position (Valid to 1.0 (Front max from origin) to -1.0 (Rear max from origin))
        /// Valid if RelPosition is TRUE only .
        /// </summary>
        double YPos
        {
            // The documented range runs from -1.0 (full rear) through 0.0 (the origin) to 1.0
            // (full front).
            set;
        }

        /// <summary>
        /// Amount of LFE
        /// </summary>
        double LFE
        {
            // A double with no range stated in this contract, so the command's implementation
            // decides which values are valid.
            set;
        }

        /// <summary>
        /// Focus
        /// </summary>
        uint Focus
        {
            // Unsigned, so a negative focus cannot be passed. Any upper bound is left to the
            // implementation.
            set;
        }

    } // interface ISequenceTrackPanningSetCommand

    //ISetBackgroundAudioFadeDurationTitleCommand
    /// <summary>
    /// Command to set the fade in/out durations for the Background Audio Track and Layer in a title.
    /// </summary>
    public interface ISetBackgroundAudioFadeDurationTitleCommand : ITitleCommand, ICommand
    {
        /// <summary>
        /// Duration for both the fade in and fade out.  DEFAULT = 0
        /// Not Undoable
        /// </summary>
        double Duration { set; }
    } // interface ISetBackgroundAudioFadeDurationTitleCommand

    //ISetBackgroundAudioTitleCommand
    /// <summary>
    /// Command to set the audio for the Background Audio Track and Layer in a Title.
    /// </summary>
    public interface ISetBackgroundAudioTitleCommand : ITitleCommand, ICommand
    {
        /// <summary>
        /// StartTime 
        /// </summary>
        double StartTime { set; }
        /// <summary>
        /// EndTime 
        /// </summary>
        double EndTime { set; }
        /// <summary>
        /// For poorly formed clips, need extra information to get 
        /// required number of audio channels correct.
        /// </summary>
        bool AddInsertInfo(RecordInsertInfo info);

        /// <summary>
        /// For poorly formed clips, need extra information to get 
        /// required number of audio channels correct.
        /// </summary>
        bool AddInsertInfo(IDInsertInfo info);

        /// <summary>
        /// For Scene clip, need additional scene information if inserting a subset
        /// of the clip (hide-clip-parts cases)
        /// </summary>
        bool AddInsertInfo(SceneInsertInfo info);
    } // interface ISetBackgroundAudioTitleCommand

    //ISetBackgroundFitModeTitleCommand
    /// <summary>
    /// Command to set the video Fit Mode for the foreground Video Asset on the Background Video Track and Layer in a title.
    /// </summary>
    public interface ISetBackgroundFitModeTitleCommand : ITitleCommand, ICommand
    {
        /// <summary>
        ///  One of the BackgroundFitModeTypes
        /// </summary>
        BackgroundFitModeTypes BackgroundFitModeType { set; }
    } // interface ISetBackgroundFitModeTitleCommand

    //ISetBackgroundLumaKeyerTitleCommand
    /// <summary>
    /// Command to set whether or not to use LumaKeyer on the geometry background.
    /// </summary>
    public interface ISetBackgroundLumaKeyerTitleCommand : ITitleCommand, ICommand
    {
        /// <summary>
        /// True if the LumaKeyer should be applied to the geometry background
        /// </summary>
        bool UseLumaKeyer { set; }
    } // interface ISetBackgroundLumaKeyerTitleCommand

    //ISetBackgroundOpacityTitleCommand
    /// <summary>
    /// Command to set the opacity for the Background Video Track and Layer in a title.
    /// </summary>
    public interface ISetBackgroundOpacityTitleCommand : ITitleCommand, ICommand
    {
        /// <summary>
        /// 0.0 - 1.0,  DEFAULT = 1.0
        /// Not Undoable
        /// </summary>
        double Opacity { set; }
    } // interface ISetBackgroundOpacityTitleCommand

    //ISetBackgroundVideoMarkInTitleCommand
    /// <summary>
    /// Command to set the Mark In time for the source video media on the Background Video Track and Layer in a title.
    /// </summary>
    public interface ISetBackgroundVideoMarkInTitleCommand : ITitleCommand, ICommand
    {
        /// <summary>
        /// Mark In time in seconds
        /// </summary>
        double MarkIn { set; }
    } // interface ISetBackgroundVideoMarkInTitleCommand

    //ISetBackgroundWithColorTitleCommand
    /// <summary>
    /// Command to put a solid color on the Background Video Track and Layer.
    /// </summary>
    public interface ISetBackgroundWithColorTitleCommand : ITitleCommand, ICommand
    {
        /// <summary>
        /// Solid color brush
        /// </summary>
        ISolidColorBrushParameterValue Color { set; }
    } // interface ISetBackgroundWithColorTitleCommand

    //ISetBackgroundWithGradientTitleCommand
    /// <summary>
    /// Command to put a linear gradient on the Background Video Track and Layer.
    /// </summary>
    public interface ISetBackgroundWithGradientTitleCommand : ITitleCommand, ICommand
    {
        /// <summary>
        /// Linear gradien
        /// </summary>
        ILinearGradientBrushParameterValue Gradient { set; }
    } // interface ISetBackgroundWithGradientTitleCommand

    //ISetBackgroundWithMediaTitleCommand
    /// <summary>
    /// Command to put video media on the Background Video Track and Layer.
    /// </summary>
    public interface ISetBackgroundWithMediaTitleCommand : ITitleCommand, ICommand
    {
        /// <summary>
        ///  Media path of video to set.
        /// </summary>
        string MediaPath { set; }
        /// <summary>
        /// Media pixel width
        /// </summary>
        Int32 PixelWidth { set; }
        /// <summary>
        /// Media pixel height
        /// </summary>
        Int32 PixelHeight { set; }
        /// <summary>
        ///  Opacity
        /// </summary>
        double Opacity { set; }
        /// <summary>
        /// For poorly formed clips, need extra information to get 
        /// required number of video fields correct 
        /// </summary>
        bool AddInsertInfo(RecordInsertInfo info);

        /// <summary>
        ///  For Scene clip, need additional scene information if inserting a subset
        ///  of the clip (hide-clip-parts cases)
        /// </summary>
        bool AddInsertInfo(SceneInsertInfo info);
    } // interface ISetBackgroundWithMediaTitleCommand


    //ISetBoolParameterSceneCommand
    /// <summary>
    /// Command to set a bool on an parameter of an object for a scene - illegal for a still media clip
    /// </summary>
    public interface ISetBoolParameterSceneCommand : ITitleCommand, ICommand
    {
        /// <summary>
        /// Object id
        /// </summary>
        Int32 ObjectId { set; }
        /// <summary>
        ///  Parameter name
        /// </summary>
        string ParameterName { set; }
        /// <summary>
        /// Parameter value
        /// </summary>
        bool ParameterValue { set; }

        /// <summary>
        /// If true, allow object to be applied to a 0 duration 'detail instruction' detail.
        /// </summary>
        bool ForceSceneChange { set; }
    } // interface ISetBoolParameterSceneCommand


    //ISetDVDButtonAsAutoPlayFromSelectionTitleCommand
    /// <summary>
    /// Command to change a selection to a DVD Auto Play Button
    /// </summary>
    public interface ISetDVDButtonAsAutoPlayFromSelectionTitleCommand : ITitleCommand, ICommand
    {
        /// <summary>
        /// True if the button should be changed to an Auto Play Button.  If false, set it to the default button type.
        /// </summary>
        bool IsAutoPlay { set; }
    } // interface ISetDVDButtonAsAutoPlayFromSelectionTitleCommand


    //ISetDVDButtonAsDefaultFromSelectionTitleCommand
    /// <summary>
    /// Command to change a selection to a DVD default button.
    /// </summary>
    public interface ISetDVDButtonAsDefaultFromSelectionTitleCommand : ITitleCommand, ICommand
    {
        /// <summary>
        /// True if the button is set as the default, false if it should not be the default
        /// </summary>
        bool IsDefault { set; }
    } // interface ISetDVDButtonAsDefaultFromSelectionTitleCommand

    //ISetDVDButtonColorsTitleCommand
    /// <summary>
    /// Command to change the DVD button highlight Colors.
    /// </summary>
    public interface ISetDVDButtonColorsTitleCommand : ITitleCommand, ICommand
    {

        /// <summary>
        /// Solid Color brush of the normal button
        /// </summary>
        ISolidColorBrushParameterValue NormalColor { set; }

        /// <summary>
        /// Solid Color brush of the active button
        /// </summary>
        ISolidColorBrushParameterValue ActiveColor { set; }

        /// <summary>
        /// Solid Color brush of the selected button
        /// </summary>
        ISolidColorBrushParameterValue SelectedColor { set; }
    } // interface ISetDVDButtonColorsTitleCommand

    //ISetDVDButtonHighlightFromSelectionTitleCommand
    /// <summary>
    /// Command to change a selection to a DVD button highlight
    /// </summary>
    public interface ISetDVDButtonHighlightFromSelectionTitleCommand : ITitleCommand, ICommand
    {
        /// <summary>
        /// Button highlight type
        /// </summary>
        DVDButtonHighlightType ButtonHighlight { set; }
    } // interface ISetDVDButtonHighlightFromSelectionTitleCommand

    //ISetDVDButtonStillThumbnailFromSelectionTitleCommand
    /// <summary>
    /// Command to change a selection to a DVD still thumbnail
    /// </summary>
    public interface ISetDVDButtonStillThumbnailFromSelectionTitleCommand : ITitleCommand, ICommand
    {
        /// <summary>
        /// True if the button should be changed to a DVD still thumbnail
        /// </summary>
        bool IsStill { set; }
    } // interface ISetDVDButtonStillThumbnailFromSelectionTitleCommand

    //ISetDVDButtonTypeFromSelectionTitleCommand
    /// <summary>
    /// Command to change a selection to type of DVD Menu Button
    /// </summary>
    public interface ISetDVDButtonTypeFromSelectionTitleCommand : ITitleCommand, ICommand
    {
        /// <summary>
        /// Type of DVD Menu Button
        /// </summary>
        DVDButtonType ButtonType { set; }
    } // interface ISetDVDButtonTypeFromSelectionTitleCommand


    //ISetDoubleParameterSceneCommand
    /// <summary>
    /// Command to set a double on a parameter of an object for a scene - illegal for a still media clip
    /// </summary>
    public interface ISetDoubleParameterSceneCommand : ITitleCommand, ICommand
    {
        /// <summary>
        /// Object id
        /// </summary>
        Int32 ObjectId { set; }
        /// <summary>
        ///  Parameter name
        /// </summary>
        string ParameterName { set; }
        /// <summary>
        /// Parameter value
        /// </summary>
        double ParameterValue { set; }

        /// <summary>
        /// If true, allow object to be applied to a 0 duration 'detail instruction' detail.
        /// </summary>
        bool ForceSceneChange { set; }
    } // interface ISetDoubleParameterSceneCommand
    //ISetDurationTitleCommand
    /// <summary>
    /// Command to change the default duration of a title in seconds.
    /// </summary>
    public interface ISetDurationTitleCommand : ITitleCommand, ICommand
    {
        /// <summary>
        /// Seconds to set duration
        /// </summary>
        double Duration { set; }
    } // interface ISetDurationTitleCommand

    //ISetFillVideoMarkInTitleCommand
    /// <summary>
    /// Command to set the Mark In time for the source video media on the Fill Video Detail in a title.
    /// </summary>
    public interface ISetFillVideoMarkInTitleCommand : ITitleCommand, ICommand
    {
        /// <summary>
        /// Fill Video DinstructionId
        /// </summary>
        Int32 DetailId { set; }
        /// <summary>
        /// Mark In time in seconds.
        /// </summary>
        double MarkIn { set; }
    } // interface ISetFillVideoMarkInTitleCommand

    /// <summary>
    /// Command for setting format modes
    /// 
    ///  NOTE: Since there are several ways to define a clip, all modes are
    ///  passed on the command.  Be sure to set the desired mode on each call.
    /// </summary>
    public interface ISetFormatterModesCommand : ISequenceEditCommand, ICommand
    {
        /// <summary>
        /// TrackIndex of track to modify - Used with ClipIndex property
        /// </summary>
        UInt32 TrackIndex { set; }

        /// <summary>
        /// ClipIndex of clip to modify - Used with TrackIndex property
        /// </summary>
        UInt32 ClipIndex { set; }

        /// <summary>
        /// List of TrackEvent indices to modify - Used with ClipIndices property
        /// Typically used when there is more than one clip selected
        /// </summary>
        System.Collections.Generic.IList<uint> TrackIndices { set; }

        /// <summary>
        /// List of clip indices to modify - Used with TrackIndices property
        /// Typically used when there is more than one clip selected
        /// </summary>
        System.Collections.Generic.IList<uint> ClipIndices { set; }

        /// <summary>
        /// Scaler mode
        /// </summary>
        FormatterScalerModes ScalerMode { set; }
        /// <summary>
        /// Alpha mode
        /// </summary>
        FormatterAlphaModes AlphaMode { set; }
    } // ISetFormatterModesCommand


    //ISetLayerTimesTitleCommand
    /// <summary>
    /// Command to apply the ILayerTimeChange LayerTimeChanges array to objects in a Title Template.  This command uses the LayerTimeChanges array 
    /// rather than using the timing parameters so that the proper start and end time adjustments are passed for all layers in a multiple selection.
    /// </summary>
    public interface ISetLayerTimesTitleCommand : ITitleCommand, ICommand
    {
        /// <summary>
        /// Object Id of the object being changed.
        /// </summary>
        Int32 ObjectId { set; }
        /// <summary>
        /// DeltaTime for the action.
        /// </summary>
        double DeltaTime { set; }
        /// <summary>
        /// StartTime of ObjectId.
        /// </summary>
        double StartTime { set; }
        /// <summary>
        /// EndTime of ObjectId.
        /// </summary>
        double EndTime { set; }
        /// <summary>
        /// BodyMotionDuration of ObjectId.
        /// </summary>
        double BodyMotionDuration { set; }
        /// <summary>
        /// OpenMotionStartTime of ObjectId.
        /// </summary>
        double OpenMotionStartTime { set; }
        /// <summary>
        /// OpenMotionDuration of ObjectId.
        /// </summary>
        double OpenMotionDuration { set; }
        /// <summary>
        /// CloseMotionStartTime of ObjectId.
        /// </summary>
        double CloseMotionStartTime { set; }
        /// <summary>
        /// CloseMotionDuration of ObjectId.
        /// </summary>
        double CloseMotionDuration { set; }
        /// <summary>
        /// List of Layer Time Changes to apply
        /// </summary>
        System.Collections.Generic.IList<ILayerTimeChange> LayerTimeChanges { set; }
    } // interface ISetLayerTimesTitleCommand


    //ISetObjectVisibilityTitleCommand
    /// <summary>
    /// Command to set the Object Visibility for an object in a title.
    /// </summary>
    public interface ISetObjectVisibilityTitleCommand : ITitleCommand, ICommand
    {
        /// <summary>
        /// Object Id to modify.
        /// </summary>
        Int32 ObjectId { set; }
        /// <summary>
        /// Visibility state
        /// </summary>
        bool IsVisible { set; }
    } // interface ISetObjectVisibilityTitleCommand


    //ISetParameterTitleCommand
    /// <summary>
    /// Command to set a parameter of an object for a scene - illegal for a still media clip
    /// </summary>
    public interface ISetParameterTitleCommand : ITitleCommand, ICommand
    {
        /// <summary>
        /// Object id
        /// </summary>
        Int32 ObjectId { set; }
        /// <summary>
        /// Parameter name
        /// </summary>
        string ParameterName { set; }

        /// <summary>
        ///  Parameter value
        /// </summary>
        string ParameterValue { set; }

        /// <summary>
        /// If true, allow object to be applied to a 0 duration 'detail instruction' detail.
        /// </summary>
        bool ForceSceneChange { set; }
    } // interface ISetParameterTitleCommand


    //ISetRotateTitleCommand
    /// <summary>
    /// Command to set the rotation angle in degree for an object in a title.
    /// </summary>
    public interface ISetRotateTitleCommand : ITitleCommand, ICommand
    {
        /// <summary>
        /// Rotation Angle in Degree about X Axis
        /// </summary>
        double RotateX { set; }
        /// <summary>
        /// Rotation Angle in Degree about Y Axis
        /// </summary>
        double RotateY { set; }
    } // interface ISetRotateTitleCommand


    //ISetSequenceTitleDurationTitleCommand
    /// <summary>
    /// Command to set sequence title duration for an object in a title.
    /// </summary>
    public interface ISetSequenceTitleDurationTitleCommand : ISequenceEditCommand, ICommand
    {
        /// <summary>
        /// The ID title object reference.
        /// </summary> 
        ID TitleObjId { set; }

        /// <summary>
        /// The instance id of the sequence title.
        /// </summary> 
        Int32 InstanceId { set; }

        /// <summary>
        /// The duration for the sequence title.
        /// </summary> 
        MTime Duration { set; }

    } // interface ISetSequenceTitleDurationTitleCommand


    //ISetSoundstageVariationCommand
    /// <summary>
    /// The Command to set the variation requested for the Edit Soundstage Room.
    /// </summary>
    public interface ISetSoundstageVariationCommand : ICommand
    {
        /// <summary>
        /// Id of the variation
        /// </summary>
        ID VariationId { set; }

        /// <summary>
        /// Name of the variation
        /// </summary>
        string VariationName { set; }

        /// <summary>
        /// Organization of the variation
        /// </summary>
        string Organization { set; }

        /// <summary>
        /// Selection cookie of the variation
        /// </summary>
        string SelectionCookie { set; }

        /// <summary>
        /// Default duration of the variation
        /// </summary>
        MTime DefaultDuration { set; }
    } // interface ISetSoundstageVariationCommand
    //ISetTextLayerAlignmentCommand
    /// <summary>
    /// Command to set the Text Alignment in the Text Layer.
    /// </summary>
    public interface ISetTextLayerAlignmentCommand : ITitleCommand, ICommand
    {
        /// <summary>
        /// Alignment Type to set
        /// </summary>
        TextAlignTypes AlignmentType { set; }
    } // interface ISetTextLayerAlignmentCommand

    //ISetTextLayerFlowCommand
    /// <summary>
    /// Command to set the Flow Direction in the Text Layer.
    /// </summary>
    public interface ISetTextLayerFlowCommand : ITitleCommand, ICommand
    {
        /// <summary>
        /// Flow Type to set
        /// </summary>
        TextFlowTypes FlowType { set; }
    } // interface ISetTextLayerFlowCommand

    ///ISetTextLayerFontTitleCommand 
    /// <summary>
    /// Command to modify the Font Style for the text in the Text Layer.
    /// </summary>
    public interface ISetTextLayerFontTitleCommand : ITitleCommand, ICommand
    {
        /// <summary>
        /// Font Face name to set on the text
        /// </summary>
        string FontFamily { set; }

        /// <summary>
        /// Font size to set on the text
        /// </summary>
        Int32 FontSize { set; }

        /// <summary>
        ///  Whether to grow the font size relative from its current size or to make it a percentage of the text pixel height.
        ///  If set to true, it will try to grow the font size by its increment distance
        /// </summary>
        bool FontSizeGrowRelative { set; }

        /// <summary>
        /// Whether to shrink the font size relative from its current size or to make it a percentage of the text pixel height.
        /// If set to true, it will try to shrink the font size by its increment distance
        /// </summary>
        bool FontSizeShrinkRelative { set; }

        /// <summary>
        /// Whether to make the font italic or not on the text
        /// </summary>
        bool IsItalic { set; }

        /// <summary>
        /// Whether to make the font bold or not on the text
        /// </summary>
        bool IsBold { set; }

        /// <summary>
        /// Whether to underline the text
        /// </summary>
        bool IsUnderline { set; }

        /// <summary>
        /// Whether to strikeout he text
        /// </summary>
        bool IsStrikeout { set; }
    } // interface ISetTextLayerFontTitleCommand

    //MoveDirection
    /// <summary>
    /// Direction to move the selected object(s).
    /// </summary>
    public enum MoveDirection
    {
        ///<summary>
        /// Move Left
        ///</summary>
        Left,
        ///<summary>
        /// Move Up
        ///</summary>
        Up,
        ///<summary>
        /// Move Right
        ///</summary>
        Right,
        ///<summary>
        /// Move Down
        ///</summary>
        Down,
    };

    //MotionTypes
    /// <summary>
    /// Motion scheme selected
    /// </summary>
    public enum MotionTypes
    {
        ///<summary>
        /// No motion.
        ///</summary>
        None = 0x0,
        ///<summary>
        /// Enter
        ///</summary>
        Enter = 0x1,
        ///<summary>
        /// Emphasis
        ///</summary>
        Emphasis = 0x2,
        ///<summary>
        /// Exit
        ///</summary>
        Exit = 0x4,
    };


   

    //OrderTypes
    /// <summary>
    /// Command ordering type
    /// </summary>
    public enum OrderTypes
    {
        ///<summary>
        /// BackBringForward.
        ///</summary>
        BringForward,
        ///<summary>
        /// BringToFront.
        ///</summary>
        BringToFront,
        ///<summary>
        /// SendBackward.
        ///</summary>

        SendBackward,
        ///<summary>
        /// SendToBack.
        ///</summary>
        SendToBack,
    };

    /// <summary>
    /// Interface for issuing a UpdateFillImageDetailTitleCommand object command.
    /// </summary>
    public interface IUpdateFillImageDetailTitleCommand : ITitleCommand, ICommand
    {
        /// <summary>
        /// Detail id to update
        /// </summary>
        Int32 DetailId { set; }
        /// <summary>
        /// New color value
        /// </summary>
        IImageParameterValue Image { set; }
        /// <summary>
        ///  For poorly formed clips, need extra information to get 
        ///  required number of video fields correct 
        /// </summary>
        bool AddInsertInfo(RecordInsertInfo info);

        /// <summary>
        /// For Scene clip, need additional scene information if
        /// inserting a subset of the clip (hide-clip-parts cases)
        /// </summary>
        bool AddInsertInfo(SceneInsertInfo info);
    }

    /// <summary>
    /// This structure describes data in a track
    /// </summary>
    [Serializable]
    public struct RegionTrackInfo
    {
        /// <summary>
        /// The id for the trackevent
        /// </summary>
        public MTime start;
        /// <summary>
        /// The end of the trackevent
        /// </summary>
        public MTime end;
        /// <summary>
        /// The Id for the track
        /// </summary>
        public ID TrackID;
    }

    /// <summary>
    /// ShapeType enum
    /// </summary>
    public enum ShapeTypes
    {
        /// <summary> Circle </summary>
        Circle = 0,

        /// <summary> Square </summary>
        Square,

        /// <summary> Ellipse </summary>
        Ellipse,

        /// <summary> Rectangle </summary>
        Rectangle,

        /// <summary> Triangle </summary>
        Triangle,

        /// <summary> HPill </summary>
        HPill,

        /// <summary> VPill </summary>
        VPill
    }
    //
    //for software speed
    //
    internal enum SpeedAnchorPosition
    {
        /// <summary>
        /// The default value of this enum is None, so a field of this type that was never assigned
        /// reads as "no anchor" rather than as the clip start.
        /// </summary>
        None = 0x0,
        /// <summary>
        /// ClipStart (0x1) and ClipEnd (0x2) set different bits, so these two values are the only
        /// ones that can be told apart with a bit mask.
        /// </summary>
        ClipStart = 0x1,
        /// <summary>
        /// Changing this value to anything other than 0x2 would stop ClipCenter from equalling
        /// ClipStart | ClipEnd.
        /// </summary>
        ClipEnd = 0x2,
        /// <summary>
        /// ClipCenter is 0x3, which equals ClipStart | ClipEnd (0x1 | 0x2), so the values are not
        /// independent flags. A test such as (value &amp; ClipStart) != 0 is also true for
        /// ClipCenter; compare the values with == instead.
        /// </summary>
        ClipCenter = 0x3
    };

    /// <summary>
    /// Interface for changing start and end time of layers in title.   
    /// </summary>
    public interface ILayerTimeChange : IPublicInterface
    {
        /// <summary>
        /// object's ID
        /// </summary> 
        Int32 ObjectId { get; set; }

        /// <summary>
        /// object's new start time
        /// </summary> 
        double StartTime { get; set; }

        /// <summary>
        /// object's new end time
        /// </summary> 
        double EndTime { get; set; }

        /// <summary>
        /// does this object have an intro scheme
        /// </summary> 
        bool HasOpenMotion { get; set; }
        /// <summary>
        /// intro scheme start time
        /// </summary> 
        double OpenMotionStartTime { get; set; }

        /// <summary>
        /// does this object have an Emphasis scheme
        /// </summary> 
        bool HasBodyMotion { get; set; }
        /// <summary>
        /// Emphasis scheme start time
        /// </summary> 
        double BodyMotionStartTime { get; set; }

        /// <summary>
        /// does this object have an outro scheme
        /// </summary> 
        bool HasCloseMotion { get; set; }
        /// <summary>
        /// outro scheme start time
        /// </summary> 
        double CloseMotionStartTime { get; set; }
    }

    /// <summary>
    /// Interface for media layer parameters.
    /// </summary>
    public interface IMediaLayerParameters : IPublicInterface
    {
        /// <summary>
        /// Media file name.
        /// </summary>
        string MediaFileName { get; set; }
        /// <summary>
        /// position x.
        /// </summary>
        double PositionX { get; set; }
        /// <summary>
        ///  position y.
        /// </summary>
        double PositionY { get; set; }
        /// <summary>
        /// width
        /// </summary>
        double Width { get; set; }
        /// <summary>
        ///  height.
        /// </summary>
        double Height { get; set; }
    }
    /// <summary>
    /// Interface for shape layer media parameters.
    /// </summary>
    public interface IShapeLayerMediaParameters : IPublicInterface
    {
        /// <summary>
        /// Media file name.
        /// </summary>
        string MediaFileName { get; set; }
    }

    /// <summary>
    /// The command to set media clip source soundstage routing from command line.
    /// </summary>
    public interface ISourceSetRoutingCommand : ICommand
    {
        /// <summary>
        /// The id of the media clip.  Obtained through Object Manager.
        /// </summary>
        ID SourceId { set; }

        /// <summary>
        /// Video routing
        /// </summary>
        Int32 RoutingVideo { set; }

        /// <summary>
        /// Audio routing
        /// </summary>
        Int32 RoutingAudio { set; }
    }

    /// <summary>
    /// The command to set media clip source volume from command line.
    /// </summary>
    public interface ISourceSetVolumeCommand : ICommand
    {
        /// <summary>
        /// The id of the media clip.  Obtained through Object Manager.
        /// </summary>
        ID SourceId { set; }

        /// <summary>
        /// Audio volume
        /// </summary>
        double Volume { set; }
    }

    /// <summary>
    /// The command to set media clip source In/Out times from command line.
    /// </summary>
    public interface ISourceSetClipInOutCommand : ICommand
    {
        /// <summary>
        /// The id of the media clip.  Obtained through Object Manager.
        /// </summary>
        ID SourceId { set; }

        /// <summary>
        /// Mark in time.
        /// </summary>
        MTime ClipIn { set; }

        /// <summary>
        /// Mark out time.
        /// </summary>
        MTime ClipOut { set; }
    }

    /// <summary>
    /// The command to space objects in a title along an axis.
    /// </summary>
    public interface ISpaceObjectsTitleCommand : ITitleCommand, ICommand
    {
        /// <summary>
        /// Objects to space
        /// </summary>
        System.Collections.Generic.IList<Int32> ObjectIds { set; }

        /// <summary>
        /// Direction to space
        /// </summary>
        csGeometryAxes Direction { set; }
    }

    /// <summary>
    /// Geometry axes
    /// </summary>
    public enum csGeometryAxes : int
    {
        /// <summary> None </summary>
        csGeometryAxis_None = 0,
        /// <summary> Axis - X </summary>
        csGeometryAxis_X = 0x00000001,
        /// <summary> Axis - Y </summary>
        csGeometryAxis_Y = 0x00000002,
        /// <summary> Axis - Z </summary>
        csGeometryAxis_Z = 0x00000004
    }

    /// <summary>
    ///  Command base-class for all commands that execute on title objects as a source
    /// </summary>
    public interface ITitleCommand : ICommand
    {
        /// <summary>
        /// Title source
        /// </summary>
        ID SourceId { set; }
        /// <summary>
        /// Which title stack instance to execute the operation on (default is 0).
        /// </summary>
        Int32 InstanceId { set; }
    }

    /// <summary>
    /// Command to show or hide the source clip scenes.
    /// </summary>
    public interface IToggleHiddenClipScenesCommand : ICommand
    {
        /// <summary>
        /// Source Id
        /// </summary>
        ID SourceId { set; }

        /// <summary>
        /// Intention of command - either show or hide all hidden scenes
        /// </summary>
        bool HideScenes { set; }
    }

    /// <summary>
    ///  The base command for track effects. 
    /// </summary>
    /// <remarks>
    /// This interface supports CLS rules.
    /// </remarks>
    public interface ITrackEffectBaseCommand
    {
        /// <summary>
        /// TrackIndex of track 
        /// </summary>
        UInt32 TrackIndex { set; }

        /// <summary>
        /// ClipIndex of clip  
        /// </summary>
        UInt32 ClipIndex { set; }

        /// <summary>
        /// If true, indicates that this command is being called from a parent command,
        /// and should not modify the track.
        /// </summary>
        bool SubCommand { set; }
    };

    //UngroupObjectsTitleCommand
    /// <summary>
    ///  Command to ungroup objects in a title.
    /// </summary>
    public interface IUngroupObjectsTitleCommand : ITitleCommand, ICommand
    {
        /// <summary>
        ///  Wether to select the results of the ungrouping or not
        /// </summary>
        bool SelectUngroupedObjects { set; }
    }

    //UpdateDoubleDetailTitleCommand 
    /// <summary>
    /// Command to update a double on a detail either on a title layer or a title template object.
    /// </summary>
    public interface IUpdateDoubleDetailTitleCommand : ITitleCommand, ICommand
    {
        /// <summary>
        /// Detail id to update
        /// </summary>
        Int32 DetailId { set; }
        /// <summary>
        /// Parameter name
        /// </summary>
        string ParameterName { set; }
        /// <summary>
        /// New double value
        /// </summary>
        double ParameterValue { set; }
    }

    /// <summary>
    /// Interface for issuing a UpdateFillColorDetailTitleCommand object command.
    /// </summary>
    public interface IUpdateFillColorDetailTitleCommand : ITitleCommand, ICommand
    {
        /// <summary>
        /// Detail id to update
        /// </summary>
        Int32 DetailId { set; }
        /// <summary>
        /// New color value
        /// </summary>
        ISolidColorBrushParameterValue Color { set; }
    }

    /// <summary>
    /// Interface for issuing a UpdateFillGradientDetailTitleCommand object command.
    /// </summary>
    public interface IUpdateFillGradientDetailTitleCommand : ITitleCommand, ICommand
    {
        /// <summary>
        /// Detail id to update
        /// </summary>
        Int32 DetailId { set; }
        /// <summary>
        /// New gradient value
        /// </summary>
        ILinearGradientBrushParameterValue Gradient { set; }
    }

} // namespace Braveren.TaltaNia
