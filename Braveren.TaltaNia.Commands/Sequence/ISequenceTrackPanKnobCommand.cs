using Braveren.AppFramework;

namespace Braveren.TaltaNia.Commands.Sequence
{
  /// <summary>
  /// Pan settings for one clip. XPos and YPos run from -1 to 1, and LFE from 0 to 1.
  /// </summary>
  public interface ISequenceTrackPanKnobCommand: ISequenceEditCommand, ICommand
  {
    // Track index to modify 
    uint TrackIndex { set; }

    // Clip index within the track
    uint ObjectIndex { set; }

    // Position within the clip
    MTime Position { set; }

    // Snap range
    MTime SnapRange { set; }

    // XPosition [-1,1]
    double XPos { set; }

    // YPosition [-1,1]
    double YPos { set; }

    // LFE value [0,1]
    double LFE { set; }

    // Focus position [0, track['automation/focus'].channels]
    uint Focus { set; }

    // divides the volume when the two balance knobs are used
    bool bBalance { set; }

    // add a keyframe regardless of value                                  
    bool bForceKeyframe { set; }
  }            
}
