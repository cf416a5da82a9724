/*
 * Code-behind for a user control that only loads its XAML-defined layout and adds no logic of its
 * own.
 */
using System.Windows.Controls;
using System.Windows;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
    /// <summary>
    /// Interaction logic for MotionAttributesControl.xaml
    /// </summary>
    public partial class MotionAttributesControl : UserControl
    {
        public MotionAttributesControl()
        {
            // Builds the controls declared in the XAML; without this call the control shows
            // nothing.
            InitializeComponent();
        }
    }
}
