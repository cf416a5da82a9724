/*
 * Converts a bool to a margin and chains value converters. BoolToMarginConverter reads four
 * invariant-culture numbers from its parameter. ConverterStack is a list of ConverterStackItem
 * entries: Convert runs each item's converter in list order, and ConvertBack runs them in reverse,
 * each result feeding the next.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Braveren.AppFramework.WPF
{
    [ValueConversion(typeof(Thickness), typeof(bool))]
    public class BoolToMarginConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // The parameter must be a string of the form left;top;right;bottom, and a non-string
            // parameter fails the cast. Parts beyond the fourth are ignored. Example: "5;0;5;10"
            // with true gives Thickness(5,0,5,10), while false gives zero on all sides.
            string[] ss = ((string)parameter).Split(';');
            // Fewer than four parts leaves the target unchanged instead of throwing.
            if (ss.Length < 4)
                return Binding.DoNothing;
            if ((bool)value)
                return new Thickness(double.Parse(ss[0],CultureInfo.InvariantCulture), 
                    double.Parse(ss[1], CultureInfo.InvariantCulture), double.Parse(ss[2], CultureInfo.InvariantCulture),
                    double.Parse(ss[3], CultureInfo.InvariantCulture));
            return new Thickness(0, 0, 0, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    //Implements a stack of value converters. The first converter in the queue should
    //be the one convertign the minimum type to be expected e.g. TimeStamp.
    public class ConverterStackItem
    {
        /// <summary>
        /// The converter this item runs. It must be non-null, since the stack calls GetType on it.
        /// </summary>
        public IValueConverter Converter { get; set; }
        /// <summary>
        /// When non-null, used instead of the parameter the binding passes to the stack.
        /// </summary>
        public object Parameter { get; set; }
    }

    [ValueConversion(typeof(object), typeof(object))]
    public class ConverterStack : List<ConverterStackItem>, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            object val = value;
            foreach (ConverterStackItem csi in this)
            {
                object param = parameter;
                if (csi.Parameter != null)
                    param = csi.Parameter;
                // This item is passed the attribute's TargetType as its target type, so each stage
                // learns what it should produce. Without the attribute, the binding's own
                // targetType is passed.
                ValueConversionAttribute vca = (ValueConversionAttribute)
                    System.Attribute.GetCustomAttribute(csi.Converter.GetType(),
                        typeof(ValueConversionAttribute));
                val = csi.Converter.Convert(val, vca == null ? targetType : vca.TargetType, param, culture);
            }
            return val;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            object val = value;
            // Undoes the chain in reverse order, passing each item its attribute's source type.
            // An item's own Parameter overrides the binding parameter, as in Convert.
            for (int idx = Count - 1; idx >= 0; idx--)
            {
                ConverterStackItem csi = this[idx];
                ValueConversionAttribute vca = (ValueConversionAttribute)
                    System.Attribute.GetCustomAttribute(csi.Converter.GetType(),
                    typeof(ValueConversionAttribute));
                val = csi.Converter.ConvertBack(val, vca == null ? targetType : vca.SourceType, csi.Parameter ?? parameter,
                    culture);
            }
            return val;
        }
    }
}
