using System.Windows;

namespace Braveren.AppFramework.WPF
{
    public static partial class BraverenMessageBox
    {
        public static MessageBoxResult Show(string message, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return Show(GetActiveWindow(), message, caption, button, icon);
        }
    }
}
