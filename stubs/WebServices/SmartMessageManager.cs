// Stand-in for the smart message client (CSmartMessageManager), which asks the vendor's message
// server for update, offer and training messages. That server is outside this code: the stand-in
// is never online and cannot go online, so it loads no messages.
using System.Collections.Generic;

namespace Braveren.SmartMessage
{
    /// <summary>
    /// A message as the server sends it: its type, the page shown in the message dialog and the page
    /// that "go get it" opens.
    /// </summary>
    public class CSmartMessage
    {
        public MessageType Type { get; set; }
        public string MessageURL { get; set; }
        public string PageURL { get; set; }
    }

    public class CSmartMessageManager
    {
        private readonly List<CSmartMessage> _messages = new List<CSmartMessage>();
        private bool _initialized;

        /// <summary>
        /// Takes the program's version, work time and crash count that the server would be sent.
        /// </summary>
        public bool Init(int applicationType, int major, int minor, int build, int revision, int secondsWorked, int crashCount, string productId)
        {
            _initialized = true;
            return true;
        }

        /// <summary>
        /// Only the server says that messages are waiting: without one none are due.
        /// </summary>
        public bool MessageCheckRequired()
        {
            return false;
        }

        public bool InternetOnline()
        {
            return false;
        }

        /// <summary>
        /// There is no message server to connect to.
        /// </summary>
        public bool GoOnline()
        {
            return false;
        }

        /// <summary>
        /// Fails: no messages can be fetched while offline.
        /// </summary>
        public bool LoadMessages(bool forceCheck, bool allOffers, bool trainingMessages)
        {
            _messages.Clear();
            return _initialized && InternetOnline();
        }

        public int MessageCount
        {
            get { return _messages.Count; }
        }

        public CSmartMessage get_Message(int index)
        {
            return _messages[index];
        }

        /// <summary>
        /// There is no server to tell the answer to.
        /// </summary>
        public void SetMessageDisposition(int index, MessageDisposition disposition)
        {
        }

        public void Release()
        {
            _messages.Clear();
            _initialized = false;
        }
    }
}
