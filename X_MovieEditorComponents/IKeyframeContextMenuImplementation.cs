/*
 * Keyframe add and delete operations, each taking a testOnly flag and returning a bool.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
  public interface IKeyframeContextMenuImplementation
  {
    bool AddKeyframe(bool testOnly);
    bool DeleteKeyframe(bool testOnly);
    bool DeleteAllKeyframes(bool testOnly);
  }
}
