using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
    /// <summary>
    /// The box of one layer in the layer list; its DataContext is the HierarchicalLayer. The
    /// selection adorner of the list selects layers through these boxes.
    /// </summary>
    public class LayerSelectBox : ContentControl
    {
        public LayerSelectBox()
        {
            Focusable = true;
        }
    }

    /// <summary>
    /// The scroll viewer of the layer list, holding the layer tree and the layers' timelines.
    /// </summary>
    public class TitleTimelineScrollViewer : ScrollViewer
    {
    }
}
