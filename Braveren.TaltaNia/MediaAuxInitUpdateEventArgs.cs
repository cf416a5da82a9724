/*
 * Carries a progress update for one file, with text and a percentage fixed at construction; Cancel
 * is the only property a handler can set.
 */
namespace Braveren.TaltaNia
{

    public class MediaAuxInitUpdateEventArgs : System.EventArgs
    {
        public string FileName { get; private set; }
        public string Text { get; private set; }
        public double Percentage { get; private set; }
        public bool Cancel { get; set; }

        public MediaAuxInitUpdateEventArgs(string fileName, string text, double percentage)
        {
            FileName = fileName;
            Text = text;
            Percentage = percentage;
        }
    }
}
