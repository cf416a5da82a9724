/*
 * A single setter identifies, by Guid, the template record to apply.
 */
using System;
using Braveren.AppFramework;

namespace Braveren.TaltaNia.Commands.Sequence
{
  public interface ISlideshowApplyTemplateCommand : ISequenceEditCommand, ICommand
  {
    Guid TemplateRecordGuid { set; }
  }
}
