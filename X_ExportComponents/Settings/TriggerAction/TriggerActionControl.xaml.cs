/*
 * Code-behind of the after-export actions panel; it only loads the XAML markup and adds no logic
 * of its own.
 */
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.Export.Settings.TriggerAction
{
    /// <summary>
    /// Interaction logic for TriggerActionControl.xaml
    /// </summary>
    public partial class TriggerActionControl : UserControl
    {
        public TriggerActionControl()
        {
            InitializeComponent();
        }
    }
}
