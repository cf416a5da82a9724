/*
 * A single setter takes the index of the track to use as the story track.
 */
using Braveren.AppFramework;

namespace Braveren.TaltaNia.Commands.Sequence
{
  public interface ISequenceSetStoryTrackCommand: ISequenceEditCommand, ICommand
  {
    uint TrackIndex { set; }
  }
}
