using System.Windows;
using System.Windows.Input;
using Braveren.AppFramework;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
    /// <summary>
    /// What a mouse mode of the title player works through: the titler adapter, the player's
    /// cursor, and the commands it creates and executes.
    /// </summary>
    public interface IModeManger
    {
        IIMGAdapterModel Adapter { get; }
        Cursor Cursor { get; set; }
        ICommandSequence CommandSequence { get; }
        T CreateTitleCommand<T>() where T : class, ITitleCommand;
    }

    /// <summary>
    /// A mouse mode of the title player: it gets the mouse and keyboard input while the mouse is
    /// over the object it was made for (ID) with the feedback it was made for.
    /// </summary>
    public interface IMode
    {
        int ID { get; }
        MouseFeedbackTypes MouseFeedBackType { get; }
        void OnMouseDown(Point MousePoint, int ClickCount);
        void OnMouseMove(Point MousePoint);
        void OnMouseUp(Point MousePoint);
        void OnKeyDown(Key Key, Key SystemKey, ModifierKeys Modifiers);
        void OnTextCompositionInput(string Text);
        void Exit();
    }

    /// <summary>Selecting and moving layers.</summary>
    public interface ISelectionMode : IMode
    {
    }

    /// <summary>Editing the text of a text layer.</summary>
    public interface ITextMode : IMode
    {
    }

    /// <summary>Drawing a new shape layer.</summary>
    public interface IShapeMode : IMode
    {
    }

    /// <summary>Resizing or rotating the selection by one of its handles.</summary>
    public interface IHandleMode : IMode
    {
    }

    /// <summary>
    /// What a point of the player control is turned into: scale, its fraction of the inlay
    /// (0 to 1 from the top left), or world, the scene coordinates (-0.5 to 0.5 from the centre,
    /// y up).
    /// </summary>
    public enum NormalizeTypes
    {
        scale,
        world
    }

    /// <summary>
    /// Where dropped layers go relative to the layer they are dropped on.
    /// </summary>
    public enum AddLayerLocation
    {
        Above,
        Below,
        Onto
    }
}
