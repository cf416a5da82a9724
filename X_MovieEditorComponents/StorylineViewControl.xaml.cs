using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class StorylineViewControl : UserControl
    {
        public StorylineViewControl()
        {
            // Loads the XAML that places the storyline panel inside a soft scroll viewer.
            this.InitializeComponent();
        }

        /// <summary>
        /// Where the drag points: the storyline item under it (inserted before, or a filter's
        /// target when the pointer is on the item).
        /// </summary>
        private StorylineDropZoneInfo GetDropZone(DragEventArgs e)
        {
            Point p = e.GetPosition(Panel);
            uint index = Panel.TranslatePoint(p);
            return new StorylineDropZoneInfo(index, Panel.GetChildFromIndex(index) != null && Panel.GetRectByIndex(index).Contains(p), false);
        }

        protected override void OnDragEnter(DragEventArgs e)
        {
            StorylineDragDropAction action;
            e.Effects = Panel.StorylineModel.CanDoDrop(e.Data, true, out action) ? DragDropEffects.Copy : DragDropEffects.None;
            e.Handled = true;
        }

        /// <summary>
        /// Shows the drop as a simulated edit; Shift (read from the drag, as keyboard events do not
        /// arrive while dragging) asks for a replace.
        /// </summary>
        protected override void OnDragOver(DragEventArgs e)
        {
            StorylineDragDropAction action;
            e.Effects = DragDropEffects.None;
            if (Panel.StorylineModel.CanDoDrop(e.Data, true, out action))
            {
                e.Effects = DragDropEffects.Copy;
                Panel.StorylineModel.KeyboardModeShift = (e.KeyStates & DragDropKeyStates.ShiftKey) != 0;
                Panel.StorylineModel.DoDragDrop(e.Data, EditActionType.simulateIt, GetDropZone(e));
            }
            e.Handled = true;
        }

        /// <summary>
        /// DragLeave also comes when the pointer crosses from one item to another, so the simulated
        /// drop is taken back only when the pointer has left the storyline or Escape ends the drag.
        /// </summary>
        protected override void OnDragLeave(DragEventArgs e)
        {
            Point p = MouseUtil.GetPosition(this);
            if (Keyboard.IsKeyDown(Key.Escape) || !new Rect(RenderSize).Contains(p))
                Panel.StorylineModel.DoDragDrop(e.Data, EditActionType.cancel, StorylineDropZoneInfo.Invalid);
        }

        protected override void OnDrop(DragEventArgs e)
        {
            Panel.StorylineModel.DoDragDrop(e.Data, EditActionType.doIt, GetDropZone(e));
            e.Handled = true;
        }
    }
}
