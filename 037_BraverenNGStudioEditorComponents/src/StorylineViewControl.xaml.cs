using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class StorylineViewControl : UserControl
    {
        public StorylineViewControl()
        {
            // Loads the XAML that places the storyline panel inside a soft scroll viewer.
            this.InitializeComponent();
        }
    }
}
