/*
 * Compares an enum value with member names given as the converter parameter. Each converter parses
 * the string parameter into the value's own enum type. It then returns 1 or 0, or true or false,
 * from a flag test, an equality test or membership in a semicolon-separated list. Null or non-enum
 * values and non-string parameters yield DependencyProperty.UnsetValue. Where a class supports
 * ConvertBack, it turns the result back into an enum member.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
   [ValueConversion(typeof(Enum), typeof(int))]
    public class EnumFlagTo01Converter : IValueConverter
    {
        public object Convert(object value, Type targetType,
           object parameter, CultureInfo culture)
        {
            if (value == null || !typeof(Enum).IsAssignableFrom(
                value.GetType()))
                return DependencyProperty.UnsetValue;

            if (parameter == null || !(parameter is string))
                return DependencyProperty.UnsetValue;

            // Enum.Parse throws when the parameter names no member of the enum.
            Enum val = Enum.Parse(value.GetType(),
                parameter as string) as Enum;
            // Both sides are compared as int. A value of 3 (two flags set) against a parameter
            // naming 2 gives 2 & 3 = 2 and returns 1; no shared bit returns 0.
            if (((int)(object)val & (int)value) == 0)
                return 0;
            return 1;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }

    [ValueConversion(typeof(Enum), typeof(int))]
    public class EnumTo01Converter : IValueConverter
    {
        public object Convert(object value, Type targetType,
           object parameter, CultureInfo culture)
        {
            if (value == null || !typeof(Enum).IsAssignableFrom(
                value.GetType()))
                return DependencyProperty.UnsetValue;

            if (parameter == null || !(parameter is string))
                return DependencyProperty.UnsetValue;

            Enum val = Enum.Parse(value.GetType(),
                parameter as string) as Enum;
            // This is an exact equality test, not a flag test: with flags 1 and 2 both set, a
            // parameter naming 1 gives 0.
            if (val.Equals(value))
                return 1;
            return 0;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // The incoming value must be a boxed int. Any value other than 1 selects the first
            // entry Enum.GetValues returns for targetType.
            if ((int)value == 1)
                return Enum.Parse(targetType, parameter as string);
            return Enum.GetValues(targetType).GetValue(0);
        }
    }

    [ValueConversion(typeof(Enum), typeof(bool))]
    public class EnumToBoolConverter : IValueConverter
    {
        public string FalseValue { get; set; }

        public object Convert(object value, Type targetType,
           object parameter, CultureInfo culture)
        {
            if (value == null || !typeof(Enum).IsAssignableFrom(
                value.GetType()))
                return DependencyProperty.UnsetValue;

            if (parameter == null || !(parameter is string))
                return DependencyProperty.UnsetValue;

            Enum val = Enum.Parse(value.GetType(),
                parameter as string) as Enum;
            return val.Equals(value);
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // True maps back to the parameter's member and false to FalseValue.
            string enumValue = (bool)value ?
                parameter as string : FalseValue;

            if (!String.IsNullOrEmpty(enumValue))
                return Enum.Parse(targetType, enumValue);

            // When the chosen name is null or empty, such as false with no FalseValue set, the
            // source keeps its value.
            return Binding.DoNothing;
        }
    }

    [ValueConversion(typeof(Enum), typeof(bool))]
    public class EnumToBoolConverter_SelectReturnTrue : IValueConverter
    {
        public string FalseValue { get; set; }

        public object Convert(object value, Type targetType,
           object parameter, CultureInfo culture)
        {
            if (value == null || !typeof(Enum).IsAssignableFrom(
                value.GetType()))
                return DependencyProperty.UnsetValue;

            if (parameter == null || !(parameter is string))
                return DependencyProperty.UnsetValue;

            Enum val = Enum.Parse(value.GetType(),
                parameter as string) as Enum;
            return val.Equals(value);
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // The bool is ignored: any write-back, true or false, sets the member named by the
            // parameter.
            string enumValue = parameter as string;

            if (!String.IsNullOrEmpty(enumValue))
                return Enum.Parse(targetType, enumValue);

            return Binding.DoNothing;
        }
    }

    [ValueConversion(typeof(Enum), typeof(bool))]
    public class MultipleEnumToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            if (value == null || !typeof(Enum).IsAssignableFrom(value.GetType()))
                return DependencyProperty.UnsetValue;

            if (parameter == null || !(parameter is string))
                return DependencyProperty.UnsetValue;

            // The parameter is a list such as "A;B". The result is true when the value equals any
            // listed member, and the loop stops at the first match.
            string[] s = ((string)parameter).Split(';');
            bool ret = false;
            foreach( string m in s )
            {
                Enum val = Enum.Parse(value.GetType(), m) as Enum;
                if( val.Equals(value))
                {
                    ret = true;
                    break;
                }
            }
            return ret;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {

            throw new NotSupportedException();
        }
    }
}
