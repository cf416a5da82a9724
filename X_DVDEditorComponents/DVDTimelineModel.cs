using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents;

namespace Braveren.NGStudio.EditorComponents.DVDEditorComponents
{
    /// <summary>
    /// The DVD editor's timeline: the movie editor's timeline over the movie of the DVD project's
    /// bucket; the DVD editor marks it with TimelineFeatures.IsDVD.
    /// </summary>
    public class DVDTimelineModel : TimelineModel, IDVDTimelineModel
    {
    }

    /// <summary>
    /// Builds the timeline view of the DVD editor's timeline.
    /// </summary>
    public class DVDTimelineViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            return new TimelineView { Model = model };
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            return model is DVDTimelineModel ? MvRanking.PerfectMatch : MvRanking.MisMatch;
        }
    }
}
