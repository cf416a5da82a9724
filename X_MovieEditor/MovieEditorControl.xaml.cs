using System.Windows.Controls;

namespace MovieEditorNS
{
    /// <summary>
    /// The movie editor's window: library, source and timeline previews in tabs, the timeline
    /// with its toolbar, navigator and storyline, the bottom bar and the floating panels' canvas.
    /// MovieEditorView is its data context.
    /// </summary>
    public partial class MovieEditorControl : UserControl
    {
        public MovieEditorControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The view shuts the canvas down itself; the control lets go of the player tabs, whose
        /// content holds the preview views.
        /// </summary>
        public void Shutdown()
        {
            playerTabControl.ItemsSource = null;
            playerTabControl4Dual.ItemsSource = null;
        }
    }
}
