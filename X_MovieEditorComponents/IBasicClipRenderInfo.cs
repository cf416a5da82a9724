/*
 * Rendering contract for clip controls. It chooses a detail level from a width, optionally for a
 * given clip and track, and draws a clip as a block, a simple shape or in full into a drawing
 * context. It also carries the sequence model and track structure used for drawing.
 */
using System.Windows;
using System.Windows.Media;

using Braveren.AppFramework;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
  public interface IBasicClipRenderInfo 
  {

    ViewDetail GetViewDetail(double w);
    ViewDetail GetViewDetailOverride(double w, uint clipIndex, ITrack track );
    void RenderSimple(DrawingContext dc, Rect rect, ITrack track, uint clipIndex, bool isSelected);
    void RenderBlock(DrawingContext dc, Rect rect, ObjectType blockType, bool isSelected);
    void RenderFull(DrawingContext dc, Rect rect, uint clipIndex);

    SequenceModel SequenceModel { get; set; }
    Braveren.NGStudio.Api.ITrackViewStructure TrackStructure { get; set;}

  }
}
