namespace DesktopNS
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for EditorLineControl.xaml
    /// </summary>
    public partial class EditorLineControl : UserControl
    {
        /// <summary>
        /// InitializeComponent loads the markup defined in EditorLineControl.xaml.
        /// </summary>
        public EditorLineControl()
        {
            InitializeComponent();
        }
    }
}
