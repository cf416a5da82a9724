using System;
using System.Windows.Data;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Compares provided value with a specified parameter.
    /// 
    /// If values are null they are considerd to be equal. 
    /// 
    /// OnTrue and OnFalse properties could be used to convert bool results back to different types.
    /// </summary>
    public class ValueParameterEqualsConverter : IValueConverter
    {
        public object OnTrue { get; set; }
        public object OnFalse { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Two nulls are treated as equal; exactly one null is never equal.
            if (value == null && parameter == null)
                return true;

            if (value == null || parameter == null)
                return false;

            bool eq = value.Equals(parameter);
            // The mapped values are used only when both OnTrue and OnFalse are set; otherwise the
            // plain bool is returned.
            if (OnTrue == null || OnFalse == null)
                return eq;

            return eq ? OnTrue : OnFalse;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // When the value is true the bound value becomes the parameter; when it is false or
            // null it becomes null.
            bool? ret = (bool?)value;
            return ret.HasValue && ret.Value ? parameter : null;
        }
    }
}
