/*
 * Square thumbnail form of the browser item control; it only loads its XAML and adds nothing to
 * its base class.
 */
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    /// <summary>
    /// Interaction logic for BrowserItemSquareControl.xaml
    /// </summary>
    internal partial class BrowserItemSquareControl: BaseBrowserItemThumbnailControl
    {
        public BrowserItemSquareControl()
        {
            InitializeComponent();
        }
    }
}
