/*
 * Binds radio-button-style checks to an AutoUpdateCheckType value. The converter parameter names
 * the choice that a button stands for.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;

namespace Braveren.NGStudio.HelpTools
{
    public class IsCheckedConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Returns true only when the value equals the parameter and neither is Auto. Inputs that
        /// are not AutoUpdateCheckType count as Auto, so they give false. For example, value None
        /// with parameter None gives true, and value Auto with parameter Auto gives false.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            AutoUpdateCheckType valueIs = (value is AutoUpdateCheckType)
                ? (AutoUpdateCheckType)value
                : AutoUpdateCheckType.Auto;

            AutoUpdateCheckType valueShouldBe = (parameter is AutoUpdateCheckType)
                ? (AutoUpdateCheckType)parameter
                : AutoUpdateCheckType.Auto;

            if (valueIs == valueShouldBe &&
                valueIs != AutoUpdateCheckType.Auto)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A checked button returns its parameter, or Auto if the parameter is not an
        /// AutoUpdateCheckType. Unchecked or null returns None.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool? isChecked = (bool?)value;
            if (isChecked.HasValue && isChecked.Value)
            {
                return (parameter is AutoUpdateCheckType)
                    ? (AutoUpdateCheckType)parameter
                    : AutoUpdateCheckType.Auto;
            }

            return AutoUpdateCheckType.None;
        }
        #endregion
    }
}
