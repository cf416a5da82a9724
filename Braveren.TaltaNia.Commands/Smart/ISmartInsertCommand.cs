using Braveren.AppFramework;
using Braveren.TaltaNia.Commands.Sequence;

namespace Braveren.TaltaNia.Commands.Smart
{
  /// <summary>
  /// Inserts record, ID and scene items at InsertIndex in the smart collection.
  /// </summary>
  public interface ISmartInsertCommand : ISmartEditCommand, ICommand
  {
    // IDInsertInfo[] used for shows and one day references
    RecordInsertInfo[] InsertInfos { set; }
    /// <summary>
    /// Items inserted by ID reference.
    /// </summary>
    IDInsertInfo[] IDInsertInfos { set; }

    // Array of SceneInsertInfo
    SceneInsertInfo[] SceneInsertInfos { set; }
    uint InsertIndex { set; }
  }
}
