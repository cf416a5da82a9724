/*
 * Code-behind for the metadata settings control; its constructor only loads the XAML-defined
 * content through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.Export.Settings.Metadata
{
    /// <summary>
    /// Interaction logic for MetadataControl.xaml
    /// </summary>
    public partial class MetadataControl : UserControl
    {
        #region Create
        public MetadataControl()
        {
            InitializeComponent();
        }
        #endregion
    }
}
