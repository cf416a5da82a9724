using System.Windows;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Export.Controls
{
    /// <summary>
    /// Tells that the export has finished and offers to open its result; the button chosen is
    /// read from the Run... properties once the dialog has closed with true.
    /// </summary>
    public partial class ExportFinishMessage : BraverenWindow
    {
        public ExportFinishMessage()
        {
            InitializeComponent();
        }

        public bool RunExplorer { get; private set; }
        public bool RunMediaPlayer { get; private set; }
        public bool RunQuickTime { get; private set; }
        public bool RunWebBrowser { get; private set; }

        private void OnExplorerClick(object sender, RoutedEventArgs e)
        {
            RunExplorer = true;
            DialogResult = true;
        }

        private void OnMediaPlayerClick(object sender, RoutedEventArgs e)
        {
            RunMediaPlayer = true;
            DialogResult = true;
        }

        private void OnQuickTimeClick(object sender, RoutedEventArgs e)
        {
            RunQuickTime = true;
            DialogResult = true;
        }

        private void OnWebBrowserClick(object sender, RoutedEventArgs e)
        {
            RunWebBrowser = true;
            DialogResult = true;
        }
    }
}
