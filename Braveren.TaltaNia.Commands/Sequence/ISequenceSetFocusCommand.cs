/*
 * Setters locate the clip that receives focus by track index and clip index.
 */
using Braveren.AppFramework;

namespace Braveren.TaltaNia.Commands.Sequence
{
  public interface ISequenceSetFocusCommand: ISequenceEditCommand, ICommand
  {
    uint TrackIndex { set; }
    uint ClipIndex { set; }
  }
}
