/*
 * View factory that creates a ClipEditorImgView, ranking itself a perfect match for a
 * ClipEditorImgModel and a mismatch for any other model.
 */
using Braveren.AppFramework.WPF;

namespace MediaEditor
{
    public class ClipEditorImgViewFactory : IViewFactory
    {
        #region IViewFactory Members

        public IView Create(IModel model, MvViewHint hint)
        {
            return new ClipEditorImgView();
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            // The check uses the runtime type, so derived models also match; a null model throws
            // at GetType.
            if (!typeof(ClipEditorImgModel).IsAssignableFrom(model.GetType()))
            {
                return MvRanking.MisMatch;
            }
            return MvRanking.PerfectMatch;
        }

        #endregion
    }
}
