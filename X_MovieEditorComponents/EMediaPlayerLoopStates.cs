namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Values of the transport model's LoopState.
    /// </summary>
    public enum EMediaPlayerLoopStates
    {
        OFF = 0
    }
}
