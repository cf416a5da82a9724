/*
 * Creates an ElasticTagEditorView set up from the view hint, and ranks itself a good match for
 * TagEditorModel instances and a mismatch for any other model.
 */
using Braveren.AppFramework.WPF;
using System.Windows;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
	public class ElasticTagEditorViewFactory : IViewFactory
	{
        public IView Create(IModel model, MvViewHint hint)
        {
            var view = new ElasticTagEditorView();
            // Only the hint configures the view; the model argument is not passed to it.
            view.Configure(hint);
            return view;
        }

		public MvRanking GetRanking(IModel model, MvViewHint hint)
		{
			// Claims only TagEditorModel instances.
			var dataModel = model as TagEditorModel;
			if (dataModel != null)
			{
				return MvRanking.GoodMatch;
			}

			return MvRanking.MisMatch;
		}
	}
}
