/*
 * Setters configure insertion at a grid index with category and format flags; three AddInsertInfo
 * overloads take different insert-info kinds and return bool.
 */
using Braveren.AppFramework;

namespace Braveren.TaltaNia.Commands.Sequence
{
    public interface IStorylineSourceInsertCommand: ISequenceEditCommand, ICommand
  {
    uint InsertGridIndex { set; }
    SourceCategories Categories { set; }
    bool ReplaceExistingClip { set; }
    bool DeduceFormatFromFirstClip { set; }
    bool Is3DEnable { set; }
    bool AddInsertInfo(RecordInsertInfo info);
    bool AddInsertInfo(IDInsertInfo info);
    bool AddInsertInfo(SceneInsertInfo info);
  }

}
