namespace DesktopNS
{
    using System.Windows.Controls;

    /// <summary>
    /// The editor window's navigation area: EditingLineHolder holds the window's EditorLineControl.
    /// </summary>
    public partial class EditorNavControl : UserControl
    {
        public EditorNavControl()
        {
            InitializeComponent();
        }
    }
}
