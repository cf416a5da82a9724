/*
 * Write-only setters pick a track by index and supply its new name, flags, categories and metadata
 * for this sequence edit.
 */
using Braveren.AppFramework;

namespace Braveren.TaltaNia.Commands.Sequence
{
  public interface ISequenceModifyTrackCommand: ISequenceEditCommand, ICommand
  {
    uint TrackIndex { set; }
    string TrackName { set; }
    bool Collapse { set; }
    bool Protect { set; }
    SourceCategories Categories { set; }
    string Metadata { set; }
    bool Toggle { set; }	
  }
}
