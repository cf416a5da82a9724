/*
 * Supplies MediaLibraryView for MediaLibraryModel. GetRanking reports a perfect match only for
 * that model type with a suitable hint config, and Create returns a new view whatever the model or
 * hint.
 */
using System.Windows;
using System.Windows.Controls;

using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    public class MediaLibraryViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            return new MediaLibraryView();
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            if (model is MediaLibraryModel)
            {
                // A non-string config such as 42 becomes null here and so still ranks
                // PerfectMatch; any other string, such as "wide", gives MisMatch.
                string s = hint.config as string;
                if (s == null || (s == "compact") || (s == "vertical"))
                    return MvRanking.PerfectMatch;
            }
            return MvRanking.MisMatch;
        }
    }
}
