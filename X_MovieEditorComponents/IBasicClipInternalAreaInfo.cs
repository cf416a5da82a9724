/*
 * Hit tests on regions inside a clip, each taking a mouse event, plus a flag for being over a
 * transition.
 */
using System.Windows.Input;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
  public interface IBasicClipInternalAreaInfo
  {
    bool IsMouseInAdjustFadeRegion(MouseEventArgs e);
    bool IsMouseInFadeTrimPointSelectionArea(MouseEventArgs e);
    bool IsMouseOverTransitionArea(MouseEventArgs e);
    bool IsOverTransition { get; }
  }
}
