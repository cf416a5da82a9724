/*
 * A single setter gives the index of the track to make the main track.
 */
using Braveren.AppFramework;

namespace Braveren.TaltaNia.Commands.Sequence
{
  public interface ISequenceSetMainTrackCommand: ISequenceEditCommand, ICommand
  {
    uint TrackIndex { set; }
  }

}
