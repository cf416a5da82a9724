/*
 * Setters give a source track index, a target index, and a flag to copy instead of move.
 */
using Braveren.AppFramework;

namespace Braveren.TaltaNia.Commands.Sequence
{
  public interface ISequenceMoveCopyTracksCommand: ISequenceEditCommand, ICommand
  {
    bool Copy { set; }
    uint TargetIndex { set; }
    uint TrackIndex { set; }
  }
}
