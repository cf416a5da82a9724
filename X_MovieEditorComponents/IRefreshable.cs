/*
 * Anything whose view can be refreshed through one parameterless call.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
  public interface IRefreshable
  {
    void RefreshView();
  }
}
