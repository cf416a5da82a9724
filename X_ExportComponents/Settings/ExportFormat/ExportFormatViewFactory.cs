using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Export;

namespace Braveren.NGStudio.EditorComponents.Export.Settings.ExportFormat
{
    public class ExportFormatViewFactory : IViewFactory
    {
        #region IViewFactory Members
        /// <summary>
        /// Creates a <see cref="ExportFormatView"/> view
        /// </summary>
        /// <param name="model">Model to create the view for</param>
        /// <param name="hint">View creation hint</param>
        /// <returns><see cref="IView"/> for given <paramref name="model"/> if such View could be constructed, null otherwise</returns>
        public IView Create(IModel model, MvViewHint hint)
        {

            IView result = null;

              // hint.config selects the view; the name passed in picks the basic or advanced
              // layout. An unknown value returns null.
              if (System.Convert.ToString(hint.config) == "ExportFormatView")
            {
                result = new ExportFormatView("ExportFormatView");
            }
            else if (System.Convert.ToString(hint.config) == "AdvancedExportFormatView")
            {
                result = new ExportFormatView("AdvancedExportFormatView");
            }
            else if (System.Convert.ToString(hint.config) == "ExportFormatDetailsView")
            {
                result = new ExportFormatDetailsView("ExportFormatDetailsView");
            }
            else if (System.Convert.ToString(hint.config) == "AdvancedExportFormatDetailsView")
            {
                result = new ExportFormatDetailsView("AdvancedExportFormatDetailsView");
            }

            return result;
        }
        /// <summary>
        /// Gets ranking for given <paramref name="model"/> and <paramref name="hint"/> combination 
        /// </summary>
        /// <param name="model">Model to create the View for</param>
        /// <param name="hint">View creation hint</param>
        /// <returns><see cref="MvRanking"/> for given <paramref name="model"/> and <paramref name="hint"/> combination</returns>
        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            // IsAssignableFrom also accepts subclasses of ExportFormatModel; every other model
            // gets Skip, so this factory is never asked to build views for it.
            if (!typeof(ExportFormatModel).IsAssignableFrom(model.GetType()))
            {
                return MvRanking.MisMatch;
            }
            else
            {
                return MvRanking.GoodMatch;
            }
        
        }
        #endregion

    }
}
