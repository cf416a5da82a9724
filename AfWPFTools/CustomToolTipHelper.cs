using System.Windows;

namespace Braveren.AppFramework.WPF
{
    public static class CustomToolTipHelper
    {
        /// <summary>
        /// Gives the element the custom tooltip made from its CustomToolTipService values.
        /// </summary>
        public static void AttachToolTip(this FrameworkElement element)
        {
            CustomToolTipExtension.AttachToolTip(element);
        }
    }
}
