namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// A control that shows one clip of a track in a timeline view (timeline, storyline,
    /// navigator). IClipControlRegister creates them for a view id.
    /// </summary>
    public interface ITimelineClipControl : IBasicControlInfo, IBasicClipRenderInfo
    {
    }
}
