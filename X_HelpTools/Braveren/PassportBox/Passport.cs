/*
 * Window that shows a passport string and a serial number. Both are passed in through write-only
 * properties.
 */
using System.Windows.Controls;
using System.Windows;

using System.Windows.Resources;


namespace Braveren.PassportBox
{
    public partial class Passport : Braveren.AppFramework.WPF.BraverenWindow
    {

        /// <summary>
        /// Read only by OnLoaded.
        /// </summary>
        private string _passport;
        public string PassPort
        {
            set { _passport = value; }
        }

        private string _serialNumber;
        public string SerialNumber
        {
            set { _serialNumber = value; }
        }


        public Passport()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The values are copied to the text boxes only when the window loads. They must therefore
        /// be set before the window is shown, and later assignments are not displayed.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            TextSerialNumber.Text = _serialNumber;
            TextPassport.Text = _passport;
        }

        private void CloseDialog(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BraverenWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }
    }
}
