using Braveren.AppFramework;

namespace Braveren.TaltaNia.Commands.Sequence
{
  /// <summary>
  /// Trims the track at TrackIndex, in the mode TrimType gives, by TrimTime.
  /// </summary>
  public interface ISequenceTrimCommand: ISequenceEditCommand, ICommand
  {
    // Slip, Slide, Ripple, Roll
    TrimType TrimType { set; }

    // Time shift
    MTime TrimTime { set; }

    /// <summary>
    /// Time the trim is applied around, separate from the shift amount TrimTime.
    /// </summary>
    MTime TrimFocus { set; }
    
    // Currently used to toggle xfade vs mix on incoming edit on Ripple
    bool bFade { set; }

    // Track to trim
    uint TrackIndex { set; }

    // Trim Position
    TrimPosition TrimPosition { set; }

    // Snap Factor
    int SnapFrames { set; }
  }
}
