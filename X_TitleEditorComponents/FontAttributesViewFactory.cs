/*
 * Ranks a perfect match only for FontAttributesModel, and builds a FontAttributesView for whatever
 * model Create receives.
 */
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
    public class FontAttributesViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            return new FontAttributesView(model);
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {   
            return (model is FontAttributesModel)
                ? MvRanking.PerfectMatch
                : MvRanking.MisMatch;
        }
    }
}
