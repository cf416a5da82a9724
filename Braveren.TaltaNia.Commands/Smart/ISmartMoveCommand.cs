/*
 * Setters give an array of object indices and a signed position shift for them.
 */
using Braveren.AppFramework;

namespace Braveren.TaltaNia.Commands.Smart
{
  public interface ISmartMoveCommand : ISmartEditCommand, ICommand
  {
    uint[] ObjectIndices { set; }
    int PositionShift { set; }
  }
}
