/*
 * Error kinds for edit actions; only a locked track error, value 0.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
  public enum EditActionErrorTypes
  {
    LockedTrackError = 0
  }
}
