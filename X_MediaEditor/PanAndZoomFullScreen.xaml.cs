/*
 * Full-screen preview window closed by Escape or by its close button. It takes focus on load so
 * Escape key presses reach its KeyDown handler, and it keeps the Preview element's width equal to
 * the window's width whenever the width changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Resources;
using System.Windows.Media.Media3D;
using System.Windows.Media.Effects;


namespace MediaEditor
{
    /// <summary>
    /// Interaction logic for PanAndZoomFullScreen.xaml
    /// </summary>
    public partial class PanAndZoomFullScreenWindow : Window
    {
        public PanAndZoomFullScreenWindow()
        {
            InitializeComponent();
        }

        private void FullScreenWin_Loaded(object sender, RoutedEventArgs e)
        {
            this.Focus();
        }

        private void FullScreenWin_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }
        private void bnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void FullScreenWin_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.WidthChanged)
            {
                this.Preview.Width = e.NewSize.Width;
            }
        }
    }
}
