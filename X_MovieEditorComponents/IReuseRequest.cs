/*
 * Carries two clip indexes: the clip index and a search clip index.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
  public interface IReuseRequest
  {
    uint ClipIndex { get; }
    uint SearchClipIndex { get; }
  }
}
