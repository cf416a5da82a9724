/*
 * Exposes two direction setters, a boolean and an integer, whose names differ only in case.
 */
using Braveren.AppFramework;

namespace Braveren.TaltaNia.Commands.Sequence
{
  public interface ISequenceNextMonitorPositionCommand: ISequenceEditCommand, ICommand
  {
    bool Direction { set; }
    int direction { set; }
  }
}
