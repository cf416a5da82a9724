/*
 * Makes a TitleEditorView for any model it is asked for, but ranks only a TitleEditorModel as a
 * perfect match.
 */
using Braveren.AppFramework.WPF;

namespace TitleEditorNS
{
    public class TitleEditorViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            return new TitleEditorView();
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            return (model is TitleEditorModel) ? MvRanking.PerfectMatch : MvRanking.MisMatch;
        }
    }
}
