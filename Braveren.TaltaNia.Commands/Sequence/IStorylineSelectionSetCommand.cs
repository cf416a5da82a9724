/*
 * Setters bound a selection by start and end grid index, with a SelectionType.
 */
using Braveren.AppFramework;

namespace Braveren.TaltaNia.Commands.Sequence
{
  public interface IStorylineSelectionSetCommand: ISequenceEditCommand, ICommand
  {
    uint StartGridIndex { set; }
    uint EndGridIndex { set; }
    SelectionType SelectType { set; }	
  }
}
