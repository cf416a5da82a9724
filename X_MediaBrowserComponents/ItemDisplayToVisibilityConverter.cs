/*
 * Maps an ItemDisplayStyle value to Visible when it equals the configured style and to Collapsed
 * otherwise, so each cell container shows for a single style. The style is set as a string and
 * parsed case-insensitively into the enum; converting back is not supported.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    using System.Windows.Data;

    ///<summary>
    /// This ValueConverter is used to get the visibility of a cell container
    /// according to the current ItemDisplayStyle.
    ///</summary>
    [ValueConversion(typeof(ItemDisplayStyle), typeof(System.Windows.Visibility))]
    public class ItemDisplayToVisibilityConverter : IValueConverter
    {
        public string VisibleDisplayStyle
        {
            get
            {
                return _visibleDisplayStyle.ToString();
            }
            set
            {
                // An unknown style name makes Enum.Parse throw, so a misspelled value set in
                // markup fails when this setter runs.
                _visibleDisplayStyle = (ItemDisplayStyle)Enum.Parse(typeof(ItemDisplayStyle), value, true);
            }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The bound value must be an ItemDisplayStyle; any other type fails this cast.
            var itemDisplayStyle = (ItemDisplayStyle)value;

            return itemDisplayStyle == _visibleDisplayStyle ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        ItemDisplayStyle _visibleDisplayStyle;
    }
}
