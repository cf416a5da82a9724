using System.Windows;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

using Braveren.NGStudio.ElromexTools;

namespace MyFirstTimeUsage
{
    /// <summary>
    /// Interaction logic for FirstTimeUsage.xaml
    /// </summary>
    public partial class FirstTimeUsage : BraverenWindow
    {
        public FirstTimeUsage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handler for the Close button, which closes the dialog; the button's command (the model's
        /// StartStudio) applies the choices. The dialog sets no result.
        /// </summary>
        private void CloseDialog(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
