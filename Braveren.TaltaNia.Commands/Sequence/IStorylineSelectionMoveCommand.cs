/*
 * Setters give a destination grid index and whether to copy instead of move.
 */
using Braveren.AppFramework;
using Braveren.TaltaNia.Commands.Sequence;

namespace Braveren.TaltaNia.Commands.Sequence
{
  public interface IStorylineSelectionMoveCommand : ISequenceEditCommand, ICommand
  {
    uint DestGridIndex { set; }
    bool Copy { set; }
  }
}
