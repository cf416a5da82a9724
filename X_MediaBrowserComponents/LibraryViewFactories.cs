/*
 * Two view factories, each reporting through GetRanking how well it suits a model and hint, and
 * building its view through Create. One wraps a FullSizeLibraryControl in a full-size library
 * view, the other makes a relink-missing-media view.
 */
using System.Windows.Controls;
using Braveren.TaltaNia.AssetDb;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
	/// <summary>
	/// Rendering a FullSizeLibraryView
	/// </summary>
	public class FullSizeLibraryViewFactory : IViewFactory
	{
		public IView Create(IModel model, MvViewHint hint)
		{
			return new FullSizeLibraryView(model);
		}

		public MvRanking GetRanking(IModel model, MvViewHint hint)
		{
			// A rich library model is a good match only when the hint carries no config; every
			// other case is a mismatch.
			if (model is IRichLibraryModel && hint.config == null)
				return MvRanking.GoodMatch;
			return MvRanking.MisMatch;
		}
	}
	internal class FullSizeLibraryView : RichLibraryView
	{
		public override string ViewName
		{
			get { return "FullSizeLibraryView"; }
		}

		public FullSizeLibraryView(IModel model)
			: base(model, new FullSizeLibraryControl())
		{
		}
	}


	/// <summary>
	/// Rendering a Relink Missing Media View
	/// </summary>
	public class RelinkMissingMediaViewFactory : IViewFactory
	{
		public IView Create(IModel model, MvViewHint hint)
		{
			return new RelinkMissingMediaView();
		}

		public MvRanking GetRanking(IModel model, MvViewHint hint)
		{
			// IsAssignableFrom accepts RelinkMissingMediaModel and any subclass of it, while
			// Create ignores the model.
			if (typeof(RelinkMissingMediaModel).IsAssignableFrom(model.GetType()))
				return MvRanking.GoodMatch;
			else
				return MvRanking.MisMatch;
		}
	}  

}
