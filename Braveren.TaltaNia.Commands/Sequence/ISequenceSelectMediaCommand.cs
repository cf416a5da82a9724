/*
 * Setters identify media by its Guid and give a start time and an end time within it.
 */
using System;
using Braveren.AppFramework;
using Braveren.TaltaNia.Commands.Sequence;

namespace Braveren.TaltaNia.Commands.Sequence
{
  public interface ISequenceSelectMediaCommand: ISequenceEditCommand, ICommand
  {
    Guid MediaGuid { set; }
    MTime MediaStart { set; }
    MTime MediaEnd { set; }
  }
}
