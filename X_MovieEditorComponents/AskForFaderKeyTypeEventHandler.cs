/*
 * Callback type that gets a position by reference, which the handler may move, and a snap time,
 * and returns a key frame list action.
 */
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
  public delegate ViewKeyFrameListAction AskForFaderKeyTypeEventHandler(ref MTime position, MTime snap);
}
