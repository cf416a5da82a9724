/*
 * A factory ranks itself for a view id, recognises its own controls and creates new ones. The
 * register collects factories through Register and matches or creates controls by view id.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
  public interface IClipControlFactory
  {
    AppFramework.WPF.MvRanking GetRanking(string viewId);
    bool IsControlMatchViewId(
      object control, string viewId);
    ITimelineClipControl Create();
  }

  public interface IClipControlRegister : AppFramework.IPublicInterface
  {
    void Register(IClipControlFactory factory);

    bool IsControlMatchViewId(object control, string viewId);
    ITimelineClipControl CreateControl(string viewId);



  }
}
