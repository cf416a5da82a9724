/*
 * Shows a localized message box with an OK button and an error icon when a command fails because
 * the document is read-only.
 */
using System.Text;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.Desktop
{
    /// <summary>
    ///  A command error handler that displays a message box with command errors.
    /// </summary>
    public class MessageCommandErrorHandler : ICommandErrorHandler, IPublicInterface
    {
        #region ICommandErrorHandler implementation
        public bool Process(ICommandError error)
        {
            if (error is DocumentReadOnlyError)
            {
                BraverenMessageBox.Show(StringTranslator.GetString("Desktop.CommandMessage_DocumentIsReadOnly"), StringTranslator.GetString("Desktop.CommandErrorMessageCaption"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return true;
            }
			// Every other error type gets false; true means the message box was shown.
			return false;
        }

        public string Description { get { return "Message Error Handler"; } }
        #endregion
    }
}
