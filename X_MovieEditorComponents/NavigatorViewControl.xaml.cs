/*
 * Code-behind for the navigator's user control; the constructor only loads its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class NavigatorViewControl : UserControl
    {
        public NavigatorViewControl()
        {
            InitializeComponent();
        }
    }
}
