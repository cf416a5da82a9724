/*
 * Code-behind for a browser item thumbnail control; the constructor only loads its XAML-defined
 * layout, and all other behavior comes from the base thumbnail control.
 */
using System.Windows;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    /// <summary>
    /// Interaction logic for BrowserItemEffectsListThumbnail.xaml
    /// </summary>
    internal partial class BrowserItemEffectsListThumbnail : BaseBrowserItemThumbnailControl
    {
        public BrowserItemEffectsListThumbnail()
        {
            InitializeComponent();
        }
    }
}
