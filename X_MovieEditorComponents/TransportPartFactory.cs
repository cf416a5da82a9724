/*
 * View factory for the trim editor transport view. GetRanking claims a perfect match only for a
 * preview model whose hint config names a supported view. Create maps that config string to a new
 * view and returns null for anything else.
 */
using System.Collections.Generic;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	public class TransportPartFactory : IViewFactory
	{
		private static readonly List<string> SupportedViews = new List<string>()
		{
			"TrimEditorTransport",
		};

		public IView Create(IModel model, MvViewHint hint)
		{
			switch (hint.config as string)
			{
				case "TrimEditorTransport":
					return new TrimEditorTransportView();
			}
			return null;
		}

        public MvRanking GetRanking(IModel model, MvViewHint hint)
		{
			if ((model is IGenericPreviewModel) && SupportedViews.Contains(hint.config as string))
			{
				return MvRanking.PerfectMatch;
			}
			return MvRanking.MisMatch;
		}
	}
}
