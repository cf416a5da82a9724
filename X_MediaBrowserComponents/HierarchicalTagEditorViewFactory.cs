/*
 * Creates tag editor views for a HierarchicalTagEditorModel. A hint config equal to the string
 * "add" produces an AddNewTagView; any other hint produces a configured HierarchicalTagEditorView.
 * GetRanking reports a good match only for that model type.
 */
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    public class HierarchicalTagEditorViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            var token = hint.config as string;
            if (!string.IsNullOrEmpty(token) && token == "add")
            {
                return new AddNewTagView();
            }
            else
            {
                var view = new HierarchicalTagEditorView();
                // The result is ignored, so a hint without a TagEditorViewConfigHint leaves the
                // default texts in place.
                view.Configure(hint);
                return view;
            }
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            var dataModel = model as HierarchicalTagEditorModel;
            if (dataModel != null)
            {
                return MvRanking.GoodMatch;
            }
            else
            {
                return MvRanking.MisMatch;
            }
        }
    }
}
