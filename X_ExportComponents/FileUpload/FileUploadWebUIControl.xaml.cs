/*
 * Code-behind for a user control whose constructor only loads its XAML-defined layout through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.Export.FileUpload
{
    /// <summary>
    /// Interaction logic for FileUploadWebUIControl.xaml
    /// </summary>
    public partial class FileUploadWebUIControl : UserControl
    {
        public FileUploadWebUIControl()
        {
            InitializeComponent();
        }
    }
}
