using System.Windows.Controls;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
    /// <summary>
    /// The menu button section of the attributes panel, on a MenuButtonAttributesModel.
    /// </summary>
    public partial class MenuButtonAttributesViewControl : UserControl
    {
        public MenuButtonAttributesViewControl(IModel model)
        {
            DataContext = model;
            InitializeComponent();
        }
    }
}
