using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
    public partial class AttributesPanelViewControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AttributesPanelViewControl"/> class.
        /// </summary>
        public AttributesPanelViewControl()
        {
            // All sections are laid out in XAML; this control has no code behind it.
            InitializeComponent();
        }
    }
}
