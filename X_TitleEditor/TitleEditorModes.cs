namespace TitleEditorNS
{
    /// <summary>
    /// What the title editor edits: a title, or a disc menu.
    /// </summary>
    public enum TitleEditorModes
    {
        Title,
        Menu
    }
}
