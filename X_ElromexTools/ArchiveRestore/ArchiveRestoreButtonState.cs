namespace Braveren.NGStudio.ElromexTools.ArchiveRestore
{
    /// <summary>
    /// The three states of the archive/restore dialog's one button.
    /// </summary>
    public enum ArchiveRestoreButtonState
    {
        Start,
        Cancel,
        Ok
    }
}
