/*
 * Makes the soundstage editor's view and claims only SoundstageEditorModel instances, so other
 * models are left to other view factories.
 */
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.Editors.SoundstageEditor
{
    public class SoundstageEditorViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            return new SoundstageEditorView();
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            return (model is SoundstageEditorModel) ? MvRanking.PerfectMatch : MvRanking.MisMatch;
        }
    }
}
