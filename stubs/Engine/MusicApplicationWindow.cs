// Stand-in for the outside music application, a host program that is not in this code (its
// provider is in MusicProviders.cs): its plainest window, shown while the application runs, where
// its user names a song and its length. OK chooses them (OutsideMusicProvider.Choose), Cancel
// and the system close (Alt+F4) before an answer close the application without a choice
// (OutsideMusicProvider.Cancel); the provider closes the window as the editor stops the application.
using System.Drawing;
using System.Windows.Forms;
using Braveren.TaltaNia;

namespace EngineStandIn
{
    public class MusicApplicationWindow : Form
    {
        /// <summary>
        /// The window of the running application, showing the song and length it was given.
        /// </summary>
        public MusicApplicationWindow(OutsideMusicProvider application)
        {
            TextBox song = new TextBox { Location = new Point(90, 12), Width = 180, Text = string.IsNullOrEmpty(application.SelectionCookie) ? string.Empty : application.SelectionName };
            NumericUpDown length = new NumericUpDown { Location = new Point(90, 42), Width = 80, DecimalPlaces = 1, Minimum = 1, Maximum = 3600 };
            double seconds = application.SelectionDuration;
            length.Value = seconds >= 1 && seconds <= 3600 ? (decimal)seconds : length.Minimum;
            Button ok = new Button { Text = "OK", Location = new Point(114, 76), Enabled = song.Text.Length > 0 };
            Button cancel = new Button { Text = "Cancel", Location = new Point(195, 76) };
            song.TextChanged += (sender, e) => ok.Enabled = song.Text.Length > 0;
            // One answer: the window takes no other until the application is closed.
            ok.Click += (sender, e) => Enabled = !application.Choose(song.Text, new MTime((double)length.Value));
            cancel.Click += (sender, e) => Enabled = !application.Cancel();
            FormClosing += (sender, e) => { if (Enabled) application.Cancel(); };

            Text = application.Name;
            ClientSize = new Size(285, 112);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Controls.AddRange(new Control[] { new Label { Text = "Song", Location = new Point(12, 15), AutoSize = true }, song,
                new Label { Text = "Length (s)", Location = new Point(12, 45), AutoSize = true }, length, ok, cancel });
        }
    }
}
