/*
 * Builds a ColumnTextFieldView for the model-view lookup, ranking any IBrowserColumnModel as a
 * partial match and every other model as a mismatch.
 */
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
	public class ColumnTextFieldViewFactory : IViewFactory
	{
		#region IViewFactory Members

		public IView Create(IModel model, MvViewHint hint)
		{
			return new ColumnTextFieldView();
		}

		public MvRanking GetRanking(IModel model, MvViewHint hint)
		{
			if (model is IBrowserColumnModel)
			{
				return MvRanking.PartialMatch;
			}

			return MvRanking.MisMatch;
		}

		#endregion
	}
}
