using Braveren.AppFramework;

namespace Braveren.TaltaNia.Commands.Sequence
{
  // Command to set the sequence play range
  public interface ISequenceSetRangeCommand: ISequenceEditCommand, ICommand
  {
    // Set the beginning of the range
    MTime Start { set; }

    // Set the end of the range
    MTime End { set; }

    // Set the snap range factor
    int SnapFrames { set; }
  }
}
