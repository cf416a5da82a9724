/*
 * Code-behind for a user control defined entirely in XAML; its constructor only loads that markup.
 */
namespace Braveren.NGStudio.EditorComponents.Util
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for InspectorDropZoneControl.xaml
    /// </summary>
    public partial class InspectorDropZoneControl : UserControl
    {
        public InspectorDropZoneControl()
        {
            this.InitializeComponent();
        }
    }
}
