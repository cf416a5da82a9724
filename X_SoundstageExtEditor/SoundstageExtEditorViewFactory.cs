/*
 * Supplies the view for the soundstage editor model: only SoundstageExtEditorModel ranks as a
 * perfect match, and Create always returns a new view regardless of model or hint.
 */
using Braveren.AppFramework.WPF;


namespace Braveren.NGStudio.Editors.SoundstageExtEditor
{
    public class SoundstageExtEditorViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            return new SoundstageExtEditorView();
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            return (model is SoundstageExtEditorModel) ? MvRanking.PerfectMatch : MvRanking.MisMatch;
        }
    }
}
