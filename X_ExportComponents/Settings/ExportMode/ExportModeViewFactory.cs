using Braveren.AppFramework;
using Braveren.AppFramework.WPF;


namespace Braveren.NGStudio.EditorComponents.Export.Settings.ExportMode
{
    /// <summary>
    /// IViewFactory interface implementation for export mode view.
    /// </summary>
    public class ExportModeViewFactory : IViewFactory
    {
        #region IViewFactory Members

        /// <summary>
        /// Creates export mode view instance.
        /// </summary>
        /// <param name="model">Not null export model instance</param>
        /// <param name="hint">Not used</param>
        /// <returns>Not null export mode view instance</returns>
        public IView Create(IModel model, MvViewHint hint)
        {
            return new ExportModeView();
        }


        /// <summary>
        /// Determines ranking for export view.
        /// </summary>
        /// <param name="model">Not null export mode model instance</param>
        /// <param name="hint">Not used</param>
        /// <returns></returns>
        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            // Accepts ExportModeModel and any type derived from it, at Level3; every other model
            // is rejected.
            if (typeof(ExportModeModel).IsAssignableFrom(model.GetType()))
            {
                return MvRanking.GoodMatch;
            }
            return MvRanking.MisMatch;
        }

        #endregion
    }
}
