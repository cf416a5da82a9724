using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

namespace MovieEditorNS
{
	/// <summary>
	/// Creates the movie editor's view for a movie editor model.
	/// </summary>
	public class MovieEditorViewFactory : IViewFactory
	{
		public IView Create(IModel model, MvViewHint hint)
		{
			return new MovieEditorView();
		}

		public MvRanking GetRanking(IModel model, MvViewHint hint)
		{
			// Only an exact type match ranks: the DVD editor's model, a subclass, has its own view.
			if (typeof(MovieEditorModel) == model.GetType())
			{
				return MvRanking.GoodMatch;
			}
			return MvRanking.MisMatch;
		}
	}
}
