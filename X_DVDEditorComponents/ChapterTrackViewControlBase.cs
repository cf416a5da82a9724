using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.DVDEditorComponents
{
    /// <summary>
    /// Raised by the chapter list when its items' z-order or their positions are to be updated.
    /// </summary>
    public delegate void ListUpdateZOrderHandler();
    public delegate void ListRefreshHandler();

    /// <summary>
    /// Base of the chapter track: it lies under the timeline and shares its visible time window.
    /// </summary>
    public class ChapterTrackViewControlBase : UserControl
    {
        /// <summary>
        /// The time at x in a track dWidth wide, in the window the timeline shows; 0 without a
        /// timeline or width.
        /// </summary>
        protected double GetTimeFromX(double x, double dWidth)
        {
            DVDChapterListModel model = DataContext as DVDChapterListModel;
            if (model == null || model.TimelineModel == null || dWidth <= 0)
            {
                return 0.0;
            }
            return model.TimelineModel.VisibleStartTime + x * model.TimelineModel.VisibleTimespan / dWidth;
        }
    }
}
