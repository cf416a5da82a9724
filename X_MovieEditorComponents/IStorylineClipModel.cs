/*
 * Sequence clip model extended with a storyline model, a gap flag and a storyline clip index.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
  internal interface IStorylineClipModel : ISequenceClipModel
  {
    IStorylineModelInternal StorylineModel { get; set; }
    bool IsGap { get; }
    uint StorylineClipIndex { get; set; }
  }
}
