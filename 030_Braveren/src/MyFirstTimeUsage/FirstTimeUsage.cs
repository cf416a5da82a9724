using System.Windows;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

using X_ElromexTools;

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
        /// Handler for the Close button; the dialog sets no result and stores nothing.
        /// </summary>
        private void CloseDialog(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
