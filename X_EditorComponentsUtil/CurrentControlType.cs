namespace Braveren.NGStudio.EditorComponents.Util
{
    /// <summary>
    /// What a TimeControl shows: the time only, an editor of all its fields, or a free text edit.
    /// </summary>
    public enum CurrentControlType
    {
        ViewMode,
        FullEditMode,
        FreeEditMode
    }
}
