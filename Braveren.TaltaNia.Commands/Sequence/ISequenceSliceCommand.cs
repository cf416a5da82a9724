using Braveren.AppFramework;

namespace Braveren.TaltaNia.Commands.Sequence
{
  // Command to slice the media in the current selection
  public interface ISequenceSliceCommand: ISequenceEditCommand, ICommand
  {
    // Convenience method to set the slice position
    void SetPosition(MTime position);

    /// <summary>
    /// Names the track to slice; SetPosition gives the time.
    /// </summary>
    uint TrackIndex { set; }
  }
}
