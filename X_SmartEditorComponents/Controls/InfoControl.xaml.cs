/*
 * Tool panel whose Opening sets its two header lines from the smart model's mode, "Smart" with
 * "Slide" in slide mode or "Movie" otherwise, and then asks the model to reset its info text;
 * Closing does nothing.
 */
using System.Windows;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.Smart.Controls
{
    /// <summary>
    /// Interaction logic for InfoControl.xaml
    /// </summary>
    public partial class InfoControl : UserControl, IToolObserver
    {
        private readonly string _smartHeader = "Smart";

        private readonly string _smartSlideHeader = "Slide";

        private readonly string _smartMovieHeader = "Movie";

        public InfoControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null when the DataContext is not a SmartModel; Opening dereferences it, so the
        /// DataContext must be set before Opening is called.
        /// </summary>
        private SmartModel SmartModel
        {
            get { return DataContext != null ? DataContext as SmartModel : null; }
        }

        public void Opening()
        {
            if (SmartModel.Mode == BarTool.Mode.SmartSlide)
            {
                headerTextBlock1.Text = _smartHeader;
                headerTextBlock2.Text = _smartSlideHeader;
            }
            else
            {
                headerTextBlock1.Text = _smartHeader;
                headerTextBlock2.Text = _smartMovieHeader;
            }
            SmartModel.SetDefaultInfoText();
        }

        public void Closing()
        {
        }
    }
}
