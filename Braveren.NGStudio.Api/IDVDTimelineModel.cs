namespace Braveren.NGStudio.Api
{
    /// <summary>
    /// Timeline of the DVD editor.
    /// </summary>
    public interface IDVDTimelineModel : ITimelineModel
    {
    }
}
