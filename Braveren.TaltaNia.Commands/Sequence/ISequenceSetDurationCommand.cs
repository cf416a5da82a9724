/*
 * A single write-only setter supplies the new sequence duration as an MTime.
 */
using Braveren.AppFramework;
using Braveren.TaltaNia.Commands.Sequence;

namespace Braveren.TaltaNia.Commands.Sequence
{
  public interface ISequenceSetDurationCommand: ISequenceEditCommand, ICommand
  {
    MTime Duration { set; }
  }

}
