/*
 * Setters locate an object by track and object index, and give the transition type and its
 * duration.
 */
using Braveren.AppFramework;

namespace Braveren.TaltaNia.Commands.Sequence
{
  public interface ISequenceSetTransitionDurationCommand: ISequenceEditCommand, ICommand
  {
    uint TrackIndex { set; }
    uint ObjectIndex { set; }
    MTime Duration { set; }
    TransitionType Type { set; }
  }

}
