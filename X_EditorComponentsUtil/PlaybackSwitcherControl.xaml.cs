/*
 * Code-behind for the playback switcher user control, which only loads its XAML content through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.Util
{
    /// <summary>
    /// Interaction logic for PlaybackSwitcherControl.xaml
    /// </summary>
    public partial class PlaybackSwitcherControl : UserControl
    {
        public PlaybackSwitcherControl()
        {
            InitializeComponent();
        }
    }
}
