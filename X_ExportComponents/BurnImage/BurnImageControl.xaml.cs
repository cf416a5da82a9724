/*
 * Code-behind of the burn control, whose Burn button passes the click to the BurnImageModel in its
 * DataContext.
 */
using System.Windows;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.Export.BurnImage
{
    /// <summary>
    /// Interaction logic for BurnImageControl.xaml
    /// </summary>
    public partial class BurnImageControl : UserControl
    {
        public BurnImageControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Any other DataContext makes the click do nothing, and Burn's result is dropped.
        /// </summary>
        private void OnBurnClick(object sender, RoutedEventArgs e)
        {
            BurnImageModel model = DataContext as BurnImageModel;
            if (model != null)
            {
                model.Burn();
            }
        }
    }
}
