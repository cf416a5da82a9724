using System;
using System.Windows;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// DescriptionComboBoxItem, a ComboBoxItem, that provides an IsDefault property
    /// </summary>
    public class DescriptionComboBoxItem : ComboBoxItem
    {
        /// <summary>
        /// IsDefault dependency property
        /// </summary>
        public static readonly DependencyProperty IsDefaultProperty =
            DependencyProperty.Register("IsDefault", typeof(System.Boolean), typeof(DescriptionComboBoxItem),
                                        new PropertyMetadata(false));

        /// <summary>
        /// IsDefault dependency property accessor.
        /// </summary>
        public bool IsDefault
        {
            // Defaults to false; nothing in this class enforces that only one item is marked as
            // the default.
            get { return (bool)GetValue(IsDefaultProperty); }
            set { SetValue(IsDefaultProperty, value); }
        }
    }
}
