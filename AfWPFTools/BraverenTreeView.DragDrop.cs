using System.Windows;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Single switches over the drag and drop flags: each sets or clears its bit in
    /// AllowDragFlags or AllowDropFlags.
    /// </summary>
    public partial class BraverenTreeView
    {
        public bool AllowDrag
        {
            get { return (AllowDragFlags & DragFlags.Enable) != 0; }
            set { AllowDragFlags = value ? (AllowDragFlags | DragFlags.Enable) : (AllowDragFlags & ~DragFlags.Enable); }
        }

        public bool AllowDropBefore
        {
            get { return (AllowDropFlags & DropFlags.AboveChild) != 0; }
            set { SetAllowDropFlag(DropFlags.AboveChild, value); }
        }

        public bool AllowDropHere
        {
            get { return (AllowDropFlags & DropFlags.OntoChild) != 0; }
            set { SetAllowDropFlag(DropFlags.OntoChild, value); }
        }

        public bool AllowDropAfter
        {
            get { return (AllowDropFlags & DropFlags.BelowChild) != 0; }
            set { SetAllowDropFlag(DropFlags.BelowChild, value); }
        }

        private bool _allowDropExternal = true;

        /// <summary>
        /// False refuses every drop that is not this tree's own self drop.
        /// </summary>
        public bool AllowDropExternal
        {
            get { return _allowDropExternal; }
            set { _allowDropExternal = value; }
        }

        /// <summary>
        /// Vertical shift of the drag feedback against the dragged item, in pixels.
        /// </summary>
        public double DragItemOffsetY { get; set; }

        private void SetAllowDropFlag(DropFlags flag, bool value)
        {
            AllowDropFlags = value ? (AllowDropFlags | flag) : (AllowDropFlags & ~flag);
        }

        private bool RefuseExternalDrop(DropEventArgs e)
        {
            if (_allowDropExternal || e.IsSelfDrop)
                return false;

            e.DragEventArgs.Effects = DragDropEffects.None;
            e.DragEventArgs.Handled = true;
            e.Handled = true;
            return true;
        }
    }
}
