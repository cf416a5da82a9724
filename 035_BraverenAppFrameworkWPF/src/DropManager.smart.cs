using System.Windows;

namespace Braveren.AppFramework.WPF
{
    public partial class DropManager
    {
        /// <summary>
        /// Raised on every move over the target, after CanDropRepeated, e.g. to draw an insertion
        /// cursor.
        /// </summary>
        public event CanDropEventHandler DragOver;

        /// <summary>
        /// Raised when the drag leaves the target.
        /// </summary>
        public event CanDropEventHandler DragLeave;

        private void RaiseDrag(CanDropEventHandler handler, DragEventArgs e)
        {
            if (handler != null)
            {
                handler(_Target, new DropEventArgs(e, AllowDropFlags));
            }
        }
    }
}
