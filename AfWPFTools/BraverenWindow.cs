using System.Windows;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// The base of the application's windows and dialogs.
    /// </summary>
    public class BraverenWindow : Window
    {
        /// <summary>
        /// Whether the caption of the window shows its close button.
        /// </summary>
        public static readonly DependencyProperty IsCloseWndVisibleProperty =
            DependencyProperty.Register("IsCloseWndVisible", typeof(bool), typeof(BraverenWindow), new FrameworkPropertyMetadata(true));

        public bool IsCloseWndVisible
        {
            get { return (bool)GetValue(IsCloseWndVisibleProperty); }
            set { SetValue(IsCloseWndVisibleProperty, value); }
        }
    }
}
