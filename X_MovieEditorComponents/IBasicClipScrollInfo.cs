/*
 * Visible time window of a clip view, given as start and span, plus a scrubber time.
 */
using System.Windows;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
  public interface IBasicClipScrollInfo
  {

    double VisibleStartTime { get; set; }
    double VisibleTimespan { get; set; }
    double ScrubberTime { get; set; }


  }
}
