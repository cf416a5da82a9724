using Braveren.AppFramework;

namespace Braveren.TaltaNia.Commands.Sequence
{
  // A command encapsulating the functionality of the track knob
  public interface ISequenceTrackKnobCommand: ISequenceEditCommand, ICommand
  {
    /// <summary>
    /// TrackIndex and ObjectIndex pick the clip; Position is the time inside it.
    /// </summary>
    uint TrackIndex { set; }
    uint ObjectIndex { set; }
    MTime Position { set; }
    MTime SnapRange { set; }
    double Volume { set; }
    /// <summary>
    /// When set, the knob change is stored as a keyframe at Position.
    /// </summary>
    bool bAddKeyframe { set; }
  }
}
