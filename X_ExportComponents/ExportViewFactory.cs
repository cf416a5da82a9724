using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Export
{
    /// <summary>
    /// IViewFactory interface implementation for export view.
    /// </summary>
    public class ExportViewFactory : IViewFactory
    {
        #region IViewFactory Members

        /// <summary>
        /// Creates export view instance.
        /// </summary>
        /// <param name="model">Not null export model instance</param>
        /// <param name="hint">Not used</param>
        /// <returns>Not null export view instance</returns>
        public IView Create(IModel model, MvViewHint hint)
        {
            return new ExportView();
        }


        /// <summary>
        /// Determines ranking for export view.
        /// </summary>
        /// <param name="model">Not null export model instance</param>
        /// <param name="hint">Not used</param>
        /// <returns></returns>
        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            // Accepts ExportModel and any type derived from it; every other model is rejected.
            if (typeof(ExportModel).IsAssignableFrom(model.GetType()))
            {
                return MvRanking.GoodMatch;
            }
            return MvRanking.MisMatch;
        }

        #endregion
    }
}
