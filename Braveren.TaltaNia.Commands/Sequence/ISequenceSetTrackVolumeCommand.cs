/*
 * Setters pair a track index with a double volume value for that track.
 */
using Braveren.AppFramework;

using Braveren.TaltaNia.Commands.Sequence;

namespace Braveren.TaltaNia.Commands.Sequence
{
  public interface ISequenceSetTrackVolumeCommand: ISequenceEditCommand, ICommand
  {
    uint TrackIndex { set; }
    double Volume { set; }
  }
}
