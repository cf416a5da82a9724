/*
 * Builds GroupTreeViews for GroupTreeModel instances, which rank as a good match. The hint's
 * config is passed to the view as CustomFilterUiHints, and a config of any other type arrives as
 * null.
 */
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
	public class GroupTreeViewFactory : IViewFactory
	{
		#region IViewFactory Members

		public IView Create(IModel model, MvViewHint hint)
		{
			GroupTreeView view = new GroupTreeView(model);
			CustomFilterUiHints config = hint.config as CustomFilterUiHints;
			view.Configure(config);
			return view;
		}

		public MvRanking GetRanking(IModel model, MvViewHint hint)
		{
			if (model is GroupTreeModel)
			{
				return MvRanking.GoodMatch;
			}

			return MvRanking.MisMatch;
		}

		#endregion
	}
}
