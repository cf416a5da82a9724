using System.Windows.Controls;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
    /// <summary>
    /// The font section of the attributes panel, on a FontAttributesModel.
    /// </summary>
    public partial class FontAttributesControl : UserControl
    {
        public FontAttributesControl(IModel model)
        {
            DataContext = model;
            InitializeComponent();
        }
    }
}
