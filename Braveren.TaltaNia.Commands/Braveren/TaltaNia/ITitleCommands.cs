using System;
using System.Collections.Generic;

using Braveren.AppFramework;
using Braveren.TaltaNia.Commands.Sequence;

namespace Braveren.TaltaNia
{
    // The title commands that the title editor executes and that IEditCommands.cs does not hold.

    /// <summary>
    /// Where the selected objects are aligned to, within their group bounding box.
    /// </summary>
    public enum AlignTypes
    {
        Left,
        Center,
        Right,
        Top,
        Middle,
        Bottom
    }

    /// <summary>
    /// Command to add a detail (face, edge or shadow) to the look of the selected objects.
    /// </summary>
    public interface IAddDetailTitleCommand : ITitleCommand, ICommand
    {
        DetailTypes DetailType { set; }
    }

    /// <summary>
    /// Command to add a motion (an operator of the motion library) to objects.
    /// </summary>
    public interface IAddMotionTitleCommand : ITitleCommand, ICommand
    {
        /// <summary>
        /// Objects to add the motion to; null means the selected objects.
        /// </summary>
        IList<Int32> ObjectIds { set; }
        OperatorId Operator { set; }
        string MotionName { set; }
    }

    /// <summary>
    /// Command to move, resize or rotate the selected objects by the handle the mouse took.
    /// </summary>
    public interface IAdjustObjectTitleCommand : ITitleCommand, ICommand
    {
        HandleTypes HandleType { set; }
        double CurrentX { set; }
        double CurrentY { set; }
        /// <summary>
        /// Keeps the aspect ratio (Shift held).
        /// </summary>
        bool Shift { set; }
        bool AltMode { set; }
    }

    /// <summary>
    /// Command to align objects within their group bounding box.
    /// </summary>
    public interface IAlignObjectsTitleCommand : ITitleCommand, ICommand
    {
        /// <summary>
        /// Objects to align; null means the selected objects.
        /// </summary>
        IList<Int32> ObjectIds { set; }
        AlignTypes AlignType { set; }
    }

    /// <summary>
    /// Command to fill the face detail of an object with an image or video.
    /// </summary>
    public interface IApplyImageToFaceDetailTitleCommand : ITitleCommand, ICommand
    {
        Int32 ObjectId { set; }
        string MediaPath { set; }
        Int32 PixelWidth { set; }
        Int32 PixelHeight { set; }
        bool AddInsertInfo(RecordInsertInfo info);
        bool AddInsertInfo(SceneInsertInfo info);
    }

    /// <summary>
    /// Command to apply a look (an operator of the look library) to objects.
    /// </summary>
    public interface IApplyLookTitleCommand : ITitleCommand, ICommand
    {
        /// <summary>
        /// Objects to apply the look to; null means the selected objects.
        /// </summary>
        IList<Int32> ObjectIds { set; }
        OperatorId Operator { set; }
    }

    /// <summary>
    /// Command to clear the selection of the title.
    /// </summary>
    public interface IClearObjectSelectionTitleCommand : ITitleCommand, ICommand
    {
    }

    /// <summary>
    /// Command to make a disc menu button of the selected objects.
    /// </summary>
    public interface ICreateDVDButtonFromSelectionTitleCommand : ITitleCommand, ICommand
    {
        DVDButtonType ButtonType { set; }
    }

    /// <summary>
    /// Command to create the layers of a disc menu button from a library button.
    /// </summary>
    public interface ICreateDVDButtonLayersTitleCommand : ITitleCommand, ICommand
    {
        Int32 PositionX { set; }
        Int32 PositionY { set; }
        bool AddInsertInfo(RecordInsertInfo info);
    }

    /// <summary>
    /// Command to create media (picture or video) layers.
    /// </summary>
    public interface ICreateMediaLayersTitleCommand : ITitleCommand, ICommand
    {
        List<IMediaLayerParameters> MediaLayersParameters { set; }
    }

    /// <summary>
    /// Command to create a shape layer.
    /// </summary>
    public interface ICreateShapeLayerTitleCommand : ITitleCommand, ICommand
    {
        ShapeTypes ShapeType { set; }
        string LayerName { set; }
        Int32 LookId { set; }
        Int32 PositionX { set; }
        Int32 PositionY { set; }
        Int32 Width { set; }
        Int32 Height { set; }
    }

    /// <summary>
    /// Command to create shape layers filled with media.
    /// </summary>
    public interface ICreateShapeLayersWithMediaTitleCommand : ITitleCommand, ICommand
    {
        ShapeTypes ShapeType { set; }
        string LayerName { set; }
        double PositionX { set; }
        double PositionY { set; }
        List<IShapeLayerMediaParameters> ShapeLayersMediaParameters { set; }
        bool AddInsertInfo(RecordInsertInfo info);
        bool AddInsertInfo(SceneInsertInfo info);
    }

    /// <summary>
    /// Command to create a text layer at a position of the scene.
    /// </summary>
    public interface ICreateTextLayerTitleCommand : ITitleCommand, ICommand
    {
        string InitialText { set; }
        Int32 FontId { set; }
        Int32 LookId { set; }
        double PositionX { set; }
        double PositionY { set; }
        TextAlignTypes TextAlignType { set; }
        TextFlowTypes TextFlowType { set; }
    }

    /// <summary>
    /// Command to remove the background of the title.
    /// </summary>
    public interface IDeleteBackgroundTitleCommand : ITitleCommand, ICommand
    {
    }

    /// <summary>
    /// Command to delete a detail from the look of the selected objects.
    /// </summary>
    public interface IDeleteDetailTitleCommand : ITitleCommand, ICommand
    {
        Int32 DetailId { set; }
    }

    /// <summary>
    /// Command to delete the selected objects.
    /// </summary>
    public interface IDestroyObjectsTitleCommand : ITitleCommand, ICommand
    {
    }

    /// <summary>
    /// Command to start editing the text of the text layer under the cursor.
    /// </summary>
    public interface IEditTextLayerTextTitleCommand : ITitleCommand, ICommand
    {
    }

    /// <summary>
    /// Command to group objects into a new group layer.
    /// </summary>
    public interface IGroupObjectsTitleCommand : ITitleCommand, ICommand
    {
        /// <summary>
        /// Objects to group; null means the selected objects.
        /// </summary>
        IList<Int32> ObjectIds { set; }
        string TranslatedGroupLayerNamePrefix { set; }
        bool SelectGroupObject { set; }
    }

    /// <summary>
    /// Command to insert text at the cursor of the text layer being edited.
    /// </summary>
    public interface IInsertStringIntoTextLayerTitleCommand : ITitleCommand, ICommand
    {
        string Text { set; }
        bool DeleteSelected { set; }
    }

    /// <summary>
    /// Command to remove the audio of the title's background.
    /// </summary>
    public interface IRemoveBackgroundAudioTitleCommand : ITitleCommand, ICommand
    {
    }

    /// <summary>
    /// Command to turn the selected disc menu buttons back into plain layers.
    /// </summary>
    public interface IRemoveDVDButtonFromSelectionTitleCommand : ITitleCommand, ICommand
    {
    }

    /// <summary>
    /// Command to select the line at the cursor of the text layer being edited.
    /// </summary>
    public interface ISelectTextLayerLineTitleCommand : ITitleCommand, ICommand
    {
    }

    /// <summary>
    /// Command to select the word at the cursor of the text layer being edited.
    /// </summary>
    public interface ISelectTextLayerWordTitleCommand : ITitleCommand, ICommand
    {
    }
}
