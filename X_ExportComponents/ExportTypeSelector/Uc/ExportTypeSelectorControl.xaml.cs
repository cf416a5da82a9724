/*
 * Code-behind of the export target selector; it loads the XAML markup, and ExportTypeSelectorView
 * sets its DataContext to the view.
 */
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.Export.ExportTypeSelector.Uc
{
    /// <summary>
    /// Interaction logic for ExportTypeSelectorControl.xaml
    /// </summary>
    public partial class ExportTypeSelectorControl : UserControl
    {
        public ExportTypeSelectorControl()
        {
            InitializeComponent();
        }
    }
}
