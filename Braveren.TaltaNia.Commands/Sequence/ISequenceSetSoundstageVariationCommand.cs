/*
 * Setters supply a variation's ID and name, organization and selection-cookie strings, and an
 * MTime duration.
 */
using System;
using Braveren.AppFramework;
using Braveren.TaltaNia.Commands.Sequence;

namespace Braveren.TaltaNia.Commands.Sequence
{
  public interface ISequenceSetSoundstageVariationCommand : ISequenceEditCommand, ICommand
  {
    ID VariationId { set; }
    String VariationName { set; }
    String Organization { set; }
    String SelectionCookie { set; }
    MTime Duration { set; }
  }

}
