using System.Windows;

using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
    /// <summary>
    /// The Factory that creates the Background Attributes view.
    /// </summary>
    /// 
    public class BackgroundAttributesViewFactory : IViewFactory
    {
        #region IViewFactory Members

        /// <summary>
        /// Any model is accepted here; the framework is expected to call Create only after
        /// GetRanking has preferred this factory for the model.
        /// </summary>
        public IView Create(IModel model, MvViewHint hint)
        {
            return new BackgroundAttributesView(model);
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            // Only BackgroundAttributesModel is claimed, so other factories handle every other
            // model type.
            if (model is BackgroundAttributesModel)
            {
                return MvRanking.PerfectMatch;
            }

            // If the model is not supported, ignore the request.
            return MvRanking.MisMatch;
        }

        #endregion
    }
}
