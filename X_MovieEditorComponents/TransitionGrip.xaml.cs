/*
 * Code-behind that only loads the transition grip control defined in XAML.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class TransitionGrip : System.Windows.Controls.UserControl
    {
        public TransitionGrip()
        {
            InitializeComponent();
        }
    }
}
