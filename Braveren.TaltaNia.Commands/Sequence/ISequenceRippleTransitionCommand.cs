/*
 * Setters pick a clip by track and clip index, and give the transition type to apply to it.
 */
using Braveren.AppFramework;

namespace Braveren.TaltaNia.Commands.Sequence
{
  public interface ISequenceRippleTransitionCommand : ISequenceEditCommand, ICommand
  {
    uint TrackIndex { set; }
    uint ClipIndex { set; }
    TransitionType Type { set; }
  }
}
