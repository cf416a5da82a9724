/*
 * Code-behind of the video preview user control; construction only loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.Export.VideoPreview
{
    /// <summary>
    /// Interaction logic for VideoPreviewControl.xaml
    /// </summary>
    public partial class VideoPreviewControl : UserControl
    {
        public VideoPreviewControl()
        {
            InitializeComponent();
        }
    }
}
