using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.Api
{
    /// <summary>
    /// Model of the navigator strip above the timeline: it shows the whole movie and the range
    /// visible in the timeline. Times are in msec, like those of ITimelineModel.
    /// </summary>
    public interface INavigatorModel : IModel
    {
        ITimelineModel TimelineModel { set; }
        bool IsEditorMode { set; }
        double NavigatorStartTime { set; }
        double NavigatorTimespan { set; }

        void ZoomEntireMovie(bool immediate);
    }
}
