using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.Util
{
    /// <summary>
    /// Interaction logic for EditorBottomBarControl.xaml
    /// </summary>
    public partial class EditorBottomBarControl : UserControl
    {
        /// <summary>
        /// Layout only. The navigator column (*) takes whatever width the plugin panels leave.
        /// </summary>
        public EditorBottomBarControl()
        {
            InitializeComponent();
        }
    }
}
