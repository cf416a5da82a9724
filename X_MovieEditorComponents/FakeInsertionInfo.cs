/*
 * Mutable pair of a storyline index and a size value.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
  internal struct FakeInsertionInfo
  {
    public uint StorylineIndex;
    public double Size;
  }
}
