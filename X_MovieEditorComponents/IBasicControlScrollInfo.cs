/*
 * Visible time window of a control, given as start and span, plus an auto scroll value.
 */
using System.Windows;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
  public interface IBasicControlScrollInfo
  {
    double AutoScroll { get; set; }
    double VisibleStartTime { get; set; }
    double VisibleTimespan { get; set; }
  }
}
