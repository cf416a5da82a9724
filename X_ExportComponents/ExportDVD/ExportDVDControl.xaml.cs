/*
 * Code-behind of the disc export control; it only loads its XAML and holds no logic.
 */
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.Export.ExportDVD
{
    /// <summary>
    /// Interaction logic for ExportDVDControl.xaml
    /// </summary>
    public partial class ExportDVDControl : UserControl
    {
        public ExportDVDControl()
        {
            InitializeComponent();
        }
    }
}
