using Braveren.TaltaNia;

namespace Braveren.NGStudio.Api
{
    /// <summary>
    /// The movie editor: a sequence edited on a timeline.
    /// </summary>
    public interface IMovieEditorModel : IEditorModel
    {
        ITimelineModel TimelineModel { get; }
        ISequence Sequence { get; }
    }
}
