/*
 * Bit flags for panel rendering; the combined value sets both bits (3).
 */
using System;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
  [Flags]
  public enum GenericPanelRenderLogic
  {
    RenderBlocking = 1,
    FullControl = 2,
    RenderBlockingAndFullControl = RenderBlocking | FullControl
  }
}
