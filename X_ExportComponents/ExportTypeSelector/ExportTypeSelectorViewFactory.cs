using Braveren.NGStudio.EditorComponents.Export.ExportTypeSelector.Uc;

namespace Braveren.NGStudio.EditorComponents.Export.ExportTypeSelector
{
    using Braveren.AppFramework.WPF;
    using System;

    /// <summary>
    /// Factory for Export Type Selector view.
    /// </summary>
    public class ExportTypeSelectorViewFactory : IViewFactory
    {
        #region IViewFactory implementation
        
        /// <summary>
        /// Create a new ExportTypeSelectorView object.
        /// </summary>
        /// <param name="model">Model to create view for.</param>
        /// <param name="hint">View hint.</param>
        /// <returns>New ExportTypeSelectorView object.</returns>
        public IView Create(IModel model, MvViewHint hint)
        {
            // view doesn't depend on model type, so create view any way
            return new ExportTypeSelectorView();
        }

        /// <summary>
        /// Returns view ranking for specified model.
        /// </summary>
        /// <param name="model">Model to get ranking for.</param>
        /// <param name="hint">View hint.</param>
        /// <returns>View ranking for specified model.</returns>
        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            // Any model that derives from ExportTypeSelectorModel gets this view. All other models
            // get NoMatch.
            return typeof(ExportTypeSelectorModel).IsAssignableFrom(model.GetType()) ? MvRanking.GoodMatch : MvRanking.MisMatch;
        }

        #endregion
    }
}
