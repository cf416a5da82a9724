/*
 * Offers the DVD export view to the model-view framework; it claims only ExportDVDModel models,
 * and each Create returns a new view.
 */
using Braveren.AppFramework.WPF;


namespace Braveren.NGStudio.EditorComponents.Export.ExportDVD
{
    public class ExportDVDViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            // Model and hint are ignored here.
            return new ExportDVDView();
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            // Rejects models not of ExportDVDModel or a derived type.
            if (!typeof(ExportDVDModel).IsAssignableFrom(model.GetType()))
                return MvRanking.MisMatch;

            return MvRanking.PerfectMatch;
        }
    }
}
