/*
 * Shifts the selection by time and by a signed track offset, optionally copying, with frame
 * snapping.
 */
using Braveren.AppFramework;

namespace Braveren.TaltaNia.Commands.Sequence
{
  public interface ISequenceMoveSelectedCommand: ISequenceEditCommand, ICommand
  {
    MTime TimeShift { set; }
    int TrackShift { set; }
    bool Copy { set; }
    int SnapFrames { set; } 
  }
}
