/*
 * Code-behind of the target folder and drive panel; it loads its XAML, and TargetDriveView sets
 * its DataContext.
 */
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.Export.Settings.TargetDrive
{
    /// <summary>
    /// Interaction logic for TargetDriveControl.xaml
    /// </summary>
    public partial class TargetDriveControl : UserControl
    {
        public TargetDriveControl()
        {
            InitializeComponent();
        }
    }
}
