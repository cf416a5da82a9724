using Braveren.AppFramework;

using Braveren.TaltaNia;
using Braveren.TaltaNia.Commands;
using Braveren.TaltaNia.Commands.Sequence;

namespace Braveren.TaltaNia.Commands.MediaClipCollection
{
    //IMediaClipCollectionCmd
    /// <summary>
    /// Base interface for MediaClipCollection Commands
    /// </summary>
    public interface IMediaClipCollectionCmd : ICommand
    {
        /// <summary>
        /// ID of the MediaClipCollection to apply command to.
        /// </summary>
        ID MediaClipCollectionId { set; }

    } // interface IMediaClipCollectionCmd

    //
    // For use by MCC inventory editor for setting scene edits
    //
    /// <summary>
    /// Command to add a scene to MediaClipCollection during Source Settings
    /// </summary>
    public interface IMCCAddSceneCmd : IMediaClipCollectionCmd,  ICommand
    {
        /// <summary>
        /// Time (absolute) where to insert mark for scene start 
        ///</summary>
        MTime Position { set; }

    } // interface IMCCAddSceneCmd

    /// <summary>
    /// Command to show, or hide, the specified scene in a MediaClipCollection during Source Settings.
    /// </summary>
    public interface IMCCHideSceneCmd : IMediaClipCollectionCmd,  ICommand
    {
        /// <summary>
        /// Existing scene start time that user wants to hide or show
        /// </summary>
        MTime SceneStart { set; }

        /// <summary>
        /// TRUE to hide the scene.  FALSE to Show the scene
        /// </summary>
        bool Hide { set; }

    } // interface IMCCHideSceneCmd

    /// <summary>
    /// Command to move scene to new start position in Media Clip Collection during Source Settings
    /// </summary>
    public interface IMCCMoveSceneCmd : IMediaClipCollectionCmd,  ICommand
    {
        /// <summary>
        /// Existing scene start
        /// </summary>
        MTime OldSceneStart { set; }
        /// <summary>
        /// new scene start
        /// </summary>
        MTime NewSceneStart { set; }

    } // interface IMCCMoveSceneCmd

    /// <summary>
    /// Command to remove a scene from a media clip Collection during Source Settings
    /// </summary>
    public interface IMCCRemoveSceneCmd :IMediaClipCollectionCmd, ICommand
    {
        /// <summary>
        /// start time of scene to inspect
        /// </summary>
        MTime SceneStart { set; }

        /// <summary>
        ///  TRUE - Keep Left, remove the scene -> End of Video. FALSE - Keep Right, remove the scene -> start of Video
        /// </summary>
        bool KeepLeft  { set; }

    } // interface IMCCRemoveSceneCmd

    //MediaClipCollectionCommand
    /// <summary>
    /// Base command for MediaClipCollection object commands
    /// </summary>
    public interface IMediaClipCollectionCommand : ICommand
    {
        /// <summary>
        /// ID of the MediaClipCollection to apply command to
        ///</summary>
        ID MediaClipCollectionId { set; }

    } // interface IMediaClipCollectionCommand



    /// <summary>
    /// Command to add a scene to MediaClipCollection object - intended for Source Settings
    /// </summary>
    public interface ISceneAddCommand : IMediaClipCollectionCommand,  ICommand
    {
        /// <summary>
        /// Time (absolute) where to insert mark for SceneStart 
        ///</summary>
        MTime SceneStart { set; }

    } // interface ISceneAddCommand

    /// <summary>
    /// Command to hide or show a scene within a MediaClipCollection. Intended for Source Settings.
    /// </summary>
    public interface ISceneHideCommand : IMediaClipCollectionCommand,  ICommand
    {
        /// <summary>
        /// Existing scene start time that user wants to hide or show
        /// </summary>
        MTime SceneStart { set; }

        /// <summary>
        /// TRUE to hide the scene.  FALSE to Show the scene
        /// </summary>
        bool Hide { set; }

    } // interface ISceneHideCommand

    /// <summary>
    /// Command to adjust the start, or end point of a scene within a MediaClipCollection.
    /// Intended for Source Settings.
    /// </summary>
    public interface ISceneMoveStartCommand : IMediaClipCollectionCommand,  ICommand
    {
        /// <summary>
        /// Existing scene start
        /// </summary>
        MTime OldSceneStart { set; }
        /// <summary>
        /// new scene start
        /// </summary>
        MTime NewSceneStart { set; }

    } // interface ISceneMoveStartCommand

    /// <summary>
    /// Command to remove a scene from a MediaClipCollection.
    /// Intended for Source Settings.
    /// </summary>
    public interface ISceneRemoveCommand : IMediaClipCollectionCommand, ICommand
    {
        /// <summary>
        /// Start time of scene to inspect
        /// </summary>
        MTime SceneStart { set; }

        /// <summary>
        ///  TRUE - Keep Left, remove the scene -> End of Video. FALSE - Keep Right, remove the scene -> start of Video
        /// </summary>
        bool KeepLeft  { set; }

    } // interface ISceneRemoveCommand

}//namespace Braveren.TaltaNia.Commands.MediaClipCollection
