/*
 * Adds a storyline clip index and a gap flag to a reuse request.
 */
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public interface IStorylineReuseRequest : IReuseRequest
    {
        uint StorylineClipIndex { get;}

        bool IsGap { get; }
    }
}
