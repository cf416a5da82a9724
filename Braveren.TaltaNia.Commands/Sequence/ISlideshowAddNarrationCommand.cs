/*
 * Setters give a position and a duration, plus the RecordInsertInfo that describes the narration
 * audio.
 */
using Braveren.AppFramework;

namespace Braveren.TaltaNia.Commands.Sequence
{
  public interface ISlideshowAddNarrationCommand : ISequenceEditCommand, ICommand
  {
    MTime Position { set; }
    MTime Duration { set; }
    RecordInsertInfo AudioInfo { set; }
  }
}
