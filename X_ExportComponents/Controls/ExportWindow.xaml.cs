/*
 * Code-behind for the export window, a BraverenWindow whose content is defined entirely in XAML.
 */
namespace Braveren.NGStudio.EditorComponents.Export.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    using Braveren.AppFramework.WPF;

    /// <summary>
    /// Interaction logic for ExportWindow.xaml
    /// </summary>
    public partial class ExportWindow : BraverenWindow
    {
        public ExportWindow()
        {
            // Loads the XAML content; named elements exist only after this call.
            InitializeComponent();
        }
    }
}
