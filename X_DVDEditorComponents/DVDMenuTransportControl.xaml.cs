/*
 * Code-behind for a Grid-based transport control whose layout comes from its XAML.
 */
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.DVDEditorComponents
{
    /// <summary>
    /// Interaction logic for DVDMenuTransportControl.xaml
    /// </summary>
    public partial class DVDMenuTransportControl : Grid
    {
        public DVDMenuTransportControl()
        {
            // Builds the children declared in XAML.
            this.InitializeComponent();
        }
    }
}
