using Braveren.AppFramework;

namespace Braveren.TaltaNia.Commands.Sequence
{
  /// <summary>
  /// Edits volume keyframes on one clip. Action chooses the operation, and Volume is normalized.
  /// </summary>
  public interface ISequenceVolumeKeyframeCommand: ISequenceEditCommand, ICommand
  {
    // Track index to modify 
    uint TrackIndex { set; }

    // Clip index within the track
    uint ObjectIndex { set; }

    // Position within the clip
    MTime Position { set; }

    // Volume index normalized [0,1]
    double Volume { set; }

    // Shift volume by this amount
    MTime Shift { set; }

    // Snap volume
    bool SnapVolume { set; }

    // Action to apply to the clip volume at the keyframe
    SequenceVolumeKeyframeAction Action { set; }
  }
}
