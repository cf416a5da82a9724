/*
 * Declares an empty user control whose constructor does nothing, so it shows no content of its
 * own.
 */
using System.Windows;
using System.Windows.Controls;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.TaltaNia;

namespace MediaEditor
{
    public class PanAndZoomPathControl : UserControl
    {
        public PanAndZoomPathControl()
        {
        }
    }
}
