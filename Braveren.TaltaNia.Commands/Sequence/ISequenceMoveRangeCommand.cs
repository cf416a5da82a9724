/*
 * Setters give a time shift for the range and a copy flag.
 */
using Braveren.AppFramework;

namespace Braveren.TaltaNia.Commands.Sequence
{
  public interface ISequenceMoveRangeCommand: ISequenceEditCommand, ICommand
  {
    bool Copy { set; }
    MTime TimeShift { set; }
  }

}
