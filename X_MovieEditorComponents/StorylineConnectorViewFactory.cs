/*
 * Ranks a perfect match for any model implementing IStorylineConnectorModel and a mismatch for all
 * others. Create ignores its arguments and returns a new view on every call.
 */
using Braveren.NGStudio.Api;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
  public class StorylineConnectorViewFactory : IViewFactory
  {
    #region IViewFactory Members

    public IView Create(IModel model, MvViewHint hint)
    {
      return new StorylineConnectorView();
    }

    public MvRanking GetRanking(IModel model, MvViewHint hint)
    {
      if (!(model is IStorylineConnectorModel))
      {
        return MvRanking.MisMatch;
      }
      else
      {
        return MvRanking.PerfectMatch;
      }
    }

    #endregion
  }
}
