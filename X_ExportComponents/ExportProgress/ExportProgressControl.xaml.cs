/*
 * Code-behind of the export progress panel; its constructor only loads the XAML markup.
 */
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.Export.ExportProgress
{
    /// <summary>
    /// Interaction logic for ExportProgressControl.xaml
    /// </summary>
    public partial class ExportProgressControl : UserControl
    {
        public ExportProgressControl()
        {
            InitializeComponent();
        }
    }
}
