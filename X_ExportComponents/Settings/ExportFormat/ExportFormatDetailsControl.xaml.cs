/*
 * Code-behind for a user control that shows export format details; its layout and bindings come
 * from XAML.
 */
namespace Braveren.NGStudio.EditorComponents.Export.Settings.ExportFormat
{
    using System.Windows;
    using System.Windows.Controls;

    using Braveren.AppFramework.WPF;

    /// <summary>
    /// Interaction logic for ExportFormatDetailsControl.xaml
    /// </summary>
    public partial class ExportFormatDetailsControl : UserControl
    {
        public ExportFormatDetailsControl()
        {
            // Builds the XAML-declared element tree.
            InitializeComponent();
        }
    }
}
