/*
 * Code-behind for a user control laid out in XAML; the constructor only loads that layout with
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class SourceTLTransportControl : System.Windows.Controls.UserControl
    {
        public SourceTLTransportControl()
        {
            InitializeComponent();
        }
    }
}
