/*
 * A WPF user control whose constructor just loads its markup-defined content.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents {
    
    /// <summary>
    /// GenericPreviewControl
    /// </summary>
    public partial class GenericPreviewControl : System.Windows.Controls.UserControl {
        
        public GenericPreviewControl() {
            // Without this call, the markup's elements are never created.
            InitializeComponent();
        }
    }
}
