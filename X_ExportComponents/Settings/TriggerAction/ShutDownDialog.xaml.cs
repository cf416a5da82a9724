using System.Windows;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Export.Settings.TriggerAction
{
    /// <summary>
    /// Asks before the PC is shut down after an export; OK confirms.
    /// </summary>
    public partial class ShutDownDialog : BraverenWindow
    {
        public ShutDownDialog()
        {
            InitializeComponent();
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
