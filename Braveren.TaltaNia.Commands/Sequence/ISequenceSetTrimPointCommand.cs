using Braveren.AppFramework;

namespace Braveren.TaltaNia.Commands.Sequence
{
  /// <summary>
  /// Command that places a trim point, with options for fading and for trimming both sides.
  /// </summary>
  public interface ISequenceSetTrimPointCommand: ISequenceEditCommand, ICommand
  {
    // Trim point position.
    MTime Position { set; }

    // Cycle trim options if true
    bool Cycle { set; }

    // Index of the track being trimmed
    uint TrackIndex { set; }

    // Toggle trim fade functionality
    bool bFade { set; }

    // Toggle trim both functionality which toggles both in/out trim points to the specific position
    bool bBoth { set; }

    // Type of trim return in the select type
    TrimSelectType SelectType { set; }
  }
}
