using System.Windows;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.Export.AdvancedSettings
{
    /// <summary>
    /// The advanced settings dialog's content: the format, the preset's settings and the actions
    /// after the export. OK accepts them; Cancel (or closing) puts the former ones back.
    /// </summary>
    public partial class AdvancedSettingsControl : UserControl
    {
        public AdvancedSettingsControl()
        {
            InitializeComponent();
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).DialogResult = true;
        }
    }
}
