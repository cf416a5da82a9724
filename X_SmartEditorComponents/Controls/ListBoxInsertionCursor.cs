using System.Windows;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.Smart.Controls
{
    /// <summary>
    /// Follows a drag over a list box and keeps the index a drop would be inserted at: before the
    /// item under the pointer, or after it when the pointer is on its lower half, or after the last
    /// item. -1 while no drag is over the list.
    /// </summary>
    public class ListBoxInsertionCursor
    {
        private readonly ListBox _listBox;

        public ListBoxInsertionCursor(ListBox listBox)
        {
            _listBox = listBox;
            InsertionIndex = -1;
        }

        public int InsertionIndex { get; private set; }

        public void Clear()
        {
            InsertionIndex = -1;
        }

        public void DragOverHandler(DragEventArgs e)
        {
            int count = _listBox.Items.Count;
            InsertionIndex = count;
            for (int i = 0; i < count; ++i)
            {
                var container = _listBox.ItemContainerGenerator.ContainerFromIndex(i) as FrameworkElement;
                if (container == null)
                    continue;
                Point pos = e.GetPosition(container);
                if (pos.Y < container.ActualHeight)
                {
                    InsertionIndex = pos.Y < container.ActualHeight / 2 ? i : i + 1;
                    return;
                }
            }
        }
    }
}
