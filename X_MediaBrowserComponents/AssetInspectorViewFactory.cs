/*
 * Supplies asset inspector views to the model-view lookup: it claims a perfect match only for
 * asset inspector models, and picks the control by the hint's expert level.
 */
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    public class AssetInspectorViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            switch (hint.level)
            {
                case MvExpertLevel.Expert:
                    return new AssetInspectorViewControl { Detail = Api.AssetInspectorLevelOfDetail.Standard };
                // Every level other than Expert, including any added later, gets the horizontal
                // layout.
                default:
                    return new AssetInspectorHorizontalViewControl();
            }
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            var rank = MvRanking.MisMatch;
            if (model is Api.IAssetInspectorModel)
                rank = MvRanking.PerfectMatch;
            
            return rank;
        }
    }
}
