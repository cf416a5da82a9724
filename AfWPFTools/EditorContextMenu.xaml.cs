/*
 * Context menu whose contents come from its XAML, loaded at construction.
 */
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF {
    public partial class EditorContextMenu : ContextMenu {
        public EditorContextMenu() {
            InitializeComponent();
        }
    }
}
