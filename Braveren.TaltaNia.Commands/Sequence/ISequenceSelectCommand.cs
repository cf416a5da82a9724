using Braveren.AppFramework;

namespace Braveren.TaltaNia.Commands.Sequence
{
  // Command to set the sequence selection
  public interface ISequenceSelectCommand: ISequenceEditCommand, ICommand
  {
    /// <summary>
    /// Nearly every member is write-only, so callers set values and cannot read them back.
    /// </summary>
    bool bSelectAfter { set; }

    // Set the selection region
    void SetRegion(uint startTrack, uint endTrack, MTime start, MTime end, 
      SelectionType selectionType, bool includeStartEnd);
  }
}
