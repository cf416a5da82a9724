/*
 * A view factory that offers a StorylineView, ranking it a perfect match for
 * IStorylineModelInternal models and a mismatch for any other model.
 */
using System.Windows;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    class StorylineViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            // The model and hint are ignored, and no model is passed to the new view here.
            return new StorylineView();
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            if (model is IStorylineModelInternal)
            {
                return MvRanking.PerfectMatch;
            }

            return MvRanking.MisMatch;
        }
    }
}
