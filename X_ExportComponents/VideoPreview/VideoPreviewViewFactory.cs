using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Export.VideoPreview
{
    /// <summary>
    /// Creates view objects for the preview video source selector
    /// </summary>
    public class VideoPreviewViewFactory : IViewFactory
    {
        /// <summary>
        /// Provides the minimal implementation
        /// </summary>
        public IView Create(IModel model, MvViewHint hint)
        {
            return new VideoPreviewView();
        }       

        /// <summary>
        /// Returns the ranking of view factory for the given model
        /// </summary>      
        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            // IsAssignableFrom means models derived from VideoPreviewModel also get this view.
            if (typeof(VideoPreviewModel).IsAssignableFrom(model.GetType()))
            {
                return MvRanking.GoodMatch;
            }
            else
            {
                return MvRanking.MisMatch;
            }
        }
    }
}
