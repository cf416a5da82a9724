using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Produces scrubber views for navigator models only; a hint string picks the bubble style.
    /// </summary>
    public class ScrubberViewFactory : IViewFactory
    {
        #region IViewFactory Members

        public IView Create(IModel model, MvViewHint hint)
        {
            return new ScrubberView(model)
            {
                ScrubberType = (string)hint.config == "ScrubberViewNoBubble" ? Braveren.AppFramework.WPF.ScrubberView.Simple : Braveren.AppFramework.WPF.ScrubberView.Base
            };
        }

        /// <summary>
        /// A ranking of Good is returned for a NavigatorModel, or a subtype, paired with either
        /// scrubber hint; every other combination is a Mismatch.
        /// </summary>
        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            // Return MvRanking.MisMatch if this factory is unable to view the model at all.
            if (!typeof(NavigatorModel).IsAssignableFrom(model.GetType()))
                return MvRanking.MisMatch;

            // Return a specific ranking based on the hint requested by the client.
            if ((string)hint.config == "ScrubberView" || (string)hint.config == "ScrubberViewNoBubble")
                return MvRanking.GoodMatch;

            return MvRanking.MisMatch;
        }
        #endregion
    }
}
