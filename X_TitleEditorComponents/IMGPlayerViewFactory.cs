/*
 * A view factory that treats title and DVD player models as good matches and builds the matching
 * player view.
 */
using Braveren.AppFramework.WPF;


namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
	public class IMGPlayerViewFactory : IViewFactory
	{
		public IView Create(IModel model, MvViewHint hint)
		{
			// Any model that is not a DVDPlayerModel, including one GetRanking rejects, gets a
			// TitlePlayerView.
			if (model is DVDPlayerModel)
				return new DVDPlayerView(model);
			else
				return new TitlePlayerView(model);
		}


		public MvRanking GetRanking(IModel model, MvViewHint hint)
		{
			if (typeof(TitlePlayerModel).IsAssignableFrom(model.GetType()))
			{
				return MvRanking.GoodMatch;
			}

			if (typeof(DVDPlayerModel).IsAssignableFrom(model.GetType()))
			{
				return MvRanking.GoodMatch;
			}

			return MvRanking.MisMatch;
		}
	}
}
