/*
 * Offers a HorizontalNavigatorView for a MediaLibraryModel, including subclasses such as
 * ContextNavLibraryModel, only when the hint config is one of three exact strings. Any other
 * model, a non-string config or a different string is a mismatch.
 */
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
	public class HorizontalNavigatorViewFactory : IViewFactory
	{
		#region IViewFactory Members

		public IView Create(IModel model, MvViewHint hint)
		{
			// Ignores both model and hint and returns a new view on each call.
			return new HorizontalNavigatorView();
		}

		public MvRanking GetRanking(IModel model, MvViewHint hint)
		{
			if (model is MediaLibraryModel)
			{
				string hintConfig = hint.config as string;
				if (hintConfig != null)
				{
					switch (hintConfig)
					{
						case "NavigatorView NoMoveView":
						case "NavigatorView":
						case "horizontal":
							return MvRanking.GoodMatch;
					}
				}
			}

			return MvRanking.MisMatch;
		}

		#endregion
	}
}
