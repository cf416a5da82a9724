/*
 * Shows one message page and records how the user dismissed it, for the caller to read from
 * Disposition after ShowDialog returns. The page loads once the window has loaded, and each button
 * sets the disposition before closing.
 */
using System.Windows;

using Braveren.AppFramework;

namespace MySmartMessage
{
    /// <summary>
    /// Interaction logic for SmartMessage.xaml
    /// </summary>
    public partial class SmartMessageDialog : Window
    {
        string                  _message_url;
        Braveren.SmartMessage.MessageDisposition    _message_disposition;

        public SmartMessageDialog(string message_url)
        {
            InitializeComponent();

            _message_url = message_url;
            // View is the default, so any close not made through a button reports View.
            _message_disposition = Braveren.SmartMessage.MessageDisposition.View;
        }

        public Braveren.SmartMessage.MessageDisposition Disposition
        {
            get { return _message_disposition; }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // new System.Uri needs an absolute address and throws on a relative or malformed
            // string.
            Message.Source = new System.Uri(_message_url);
        }

        void OnGoGetIt(object sender, RoutedEventArgs e)
        {
            // tells manager it can display messages
            _message_disposition = Braveren.SmartMessage.MessageDisposition.View;
            Close();
        }

        void OnRemindLater(object sender, RoutedEventArgs e)
        {
            // tells manager it can display messages
            _message_disposition = Braveren.SmartMessage.MessageDisposition.Postpone;
            Close();
        }

        void OnDontShowAgain(object sender, RoutedEventArgs e)
        {
            _message_disposition = Braveren.SmartMessage.MessageDisposition.Discard;
            Close();
        }

        /// <summary>
        /// Hides Window.Close rather than overriding it, so only calls made through a
        /// SmartMessageDialog reference clear Message.Source first.
        /// </summary>
        new public void Close()
        {
            Message.Source = null;
            base.Close();
        }
    }
}
