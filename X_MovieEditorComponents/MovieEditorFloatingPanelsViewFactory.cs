/*
 * Creates a SurroundPanelView for models implementing ISurroundPanelModel and ranks them
 * GoodMatch. For any other model, Create returns null and GetRanking returns MisMatch.
 */
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	public class MovieEditorFloatingPanelsViewFactory : IViewFactory
	{
		public IView Create(IModel model, MvViewHint hint)
		{
			if(model is ISurroundPanelModel)
			{
				return new SurroundPanelView();
			}
			return null;
		}

		public MvRanking GetRanking(IModel model, MvViewHint hint)
		{
			if(model is ISurroundPanelModel)
			{
				return MvRanking.GoodMatch;
			}
			return MvRanking.MisMatch;
		}
	}
}
