/*
 * A single setter supplies the MTime for this trim snap monitor command.
 */
using Braveren.AppFramework;

namespace Braveren.TaltaNia.Commands.Sequence
{
  public interface ISequenceTrimSnapMonitorCommand: ISequenceEditCommand, ICommand
  {
    MTime Time { set; }
  }
}
