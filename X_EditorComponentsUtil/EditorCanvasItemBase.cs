/*
 * A content control base class for editor canvas items, exposing an IsDragging dependency property
 * that styles and bindings can react to.
 */
using System.Windows;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.Util
{
    public class EditorCanvasItemBase : ContentControl
    {
        /// <summary>
        /// Dependency property to indicate that items are being dragged.
        /// </summary>

        public static readonly DependencyProperty IsDraggingProperty =
            DependencyProperty.Register("IsDragging", typeof (bool), typeof (EditorCanvasItemBase));

        /// <summary>
        /// Reads and writes through the dependency property system. The property is registered
        /// without metadata, so its default is false.
        /// </summary>
        public bool IsDragging
        {
            get { return (bool) GetValue(IsDraggingProperty); }
            set { SetValue(IsDraggingProperty, value); }
        }
    }
}
