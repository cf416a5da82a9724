/*
 * Supplies the view for burn-image models: it always creates a BurnImageView, ranked a good match
 * only when the model is a BurnImageModel or derives from one.
 */
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Export.Settings.PresetFormat;

namespace Braveren.NGStudio.EditorComponents.Export.BurnImage
{
	public class BurnImageViewFactory : IViewFactory
	{
		#region IViewFactory Members

		public IView Create(IModel model, MvViewHint hint)
		{
			return new BurnImageView();
		}

		public MvRanking GetRanking(IModel model, MvViewHint hint)
		{
			if (!(typeof(BurnImageModel).IsAssignableFrom(model.GetType())))
			{
				return MvRanking.MisMatch;
			}
			return MvRanking.GoodMatch;
		}

		#endregion
	}
}
