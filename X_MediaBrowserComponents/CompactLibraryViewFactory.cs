/*
 * A view factory that always creates a CompactLibraryView. It ranks itself a good match only for a
 * RichLibraryModel whose hint config is the string "compact"; any other model or hint is a
 * mismatch.
 */
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    public class CompactLibraryViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            return new CompactLibraryView(model);
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            if (model is RichLibraryModel)
            {
                var config = hint.config as string;
                if (config != null)
                {
                    if (config == "compact")
                    {
                        return MvRanking.GoodMatch;
                    }
                }
            }

            return MvRanking.MisMatch;
        }
    }
}
