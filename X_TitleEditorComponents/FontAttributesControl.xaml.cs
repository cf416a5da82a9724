using System.Windows.Controls;
using System.Windows.Media;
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

        /// <summary>
        /// A family the user picks (not the one the list shows for the selected text) becomes the
        /// selected text's font.
        /// </summary>
        private void OnFontFamilySelected(object sender, SelectionChangedEventArgs e)
        {
            FontAttributesModel model = DataContext as FontAttributesModel;
            FontFamily family = ((ComboBox)sender).SelectedItem as FontFamily;
            if (model != null && family != null && family.Source != model.FontFamily)
                model.FontFamilyCommand.Execute(family.Source);
        }
    }
}
