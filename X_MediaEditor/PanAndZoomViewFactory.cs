/*
 * View factory that creates a PanAndZoomView, ranking itself a perfect match for a PanAndZoomModel
 * or any subclass and a mismatch for every other model type.
 */
using Braveren.AppFramework.WPF;

namespace MediaEditor
{
    /// <summary>
    /// Factory to create view for the <see cref="PanAndZoomModel">model</see>.
    /// </summary>
    public class PanAndZoomViewFactory : IViewFactory
    {
        #region IViewFactory Members

        public IView Create(IModel model, MvViewHint hint)
        {
            return new PanAndZoomView();
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            // The runtime type is tested, so a null model throws at GetType.
            if (!typeof(PanAndZoomModel).IsAssignableFrom(model.GetType()))
            {
                return MvRanking.MisMatch;
            }
            return MvRanking.PerfectMatch;
        }

        #endregion
    }
    
}
