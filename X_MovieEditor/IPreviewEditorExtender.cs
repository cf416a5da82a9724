namespace MovieEditorNS
{
    /// <summary>
    /// Marks an editor view that lays out the movie editor's previews: the source and timeline
    /// tabs (TabItemDataView) in a main and a second tab control, sized by a GridLayoutProfile.
    /// The movie editor's and the DVD editor's views implement it.
    /// </summary>
    public interface IPreviewEditorExtender
    {
    }
}
