/*
 * A Smart collection edit that takes an array of object indices to delete.
 */
using Braveren.AppFramework;

namespace Braveren.TaltaNia.Commands.Smart
{
  public interface ISmartDeleteCommand: ISmartEditCommand, ICommand
  {
    uint[] ObjectIndices { set; }
  }

}
