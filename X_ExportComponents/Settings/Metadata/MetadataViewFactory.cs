using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Export.Settings.Metadata
{
    /// <summary>
    /// View factory that offers a MetadataView for MetadataModel instances, including subclasses,
    /// and declines every other model.
    /// </summary>
    public class MetadataViewFactory : IViewFactory
    {
        #region Implementation

        public IView Create(IModel model, MvViewHint hint)
        {
            // Neither the model nor the hint is used; each call builds a new view.
            return new MetadataView();
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            // The hint is not consulted; only the model's runtime type decides the ranking.
            if (!typeof(MetadataModel).IsAssignableFrom(model.GetType()))
            {
                return MvRanking.MisMatch;
            }

            return MvRanking.GoodMatch;
        }

        #endregion
    }
}
