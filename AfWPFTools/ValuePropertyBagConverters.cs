/*
 * Three converters bind a double, int or bool stored in a per-view sub-bag of a ValuePropertyBag,
 * and convert it back. The ConverterParameter is a semicolon-separated string:
 * name;default;min;max[;offset] for doubles, name;default;min;max for ints, and name;default for
 * bools. Convert looks up the sub-bag keyed by ViewGuid and then the named property in it,
 * creating and adding whichever is missing, so reading a binding can insert defaults into the
 * bound bag. ConvertBack leaves the bound bag alone and returns a new bag holding a new view bag
 * that contains only the one property.
 */
using System;
using System.Globalization;
using System.Windows.Data;

using Braveren.AppFramework;

namespace Braveren.AppFramework.WPF
{
    [ValueConversion(typeof(double), typeof(ValuePropertyBag))]
    public class ValuePropertyBagToDoubleConverter: ValuePropertyBagConverterBase, System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) 
        {
            // ViewGuid comes from ValuePropertyBagConverterBase. Without it no sub-bag can be
            // addressed, so the binding leaves its target unchanged.
            if(ViewGuid == null) 
                return Binding.DoNothing;

            if(parameter == null || !(parameter is String) || !(value is ValuePropertyBag))
                return Binding.DoNothing;

            // For "Zoom;1.0;0.1;8;0.5" the name is Zoom, the default 1.0, min 0.1, max 8 and
            // offset 0.5.
            string[] args = ((string)parameter).Split(';');

            if(args.Length < 4)
                return Binding.DoNothing;

            string propertyname = args[0];
            // Parsed with the invariant culture, so the decimal separator is always a dot. A
            // malformed number throws FormatException out of the converter.
            double defaultValue = double.Parse(args[1], System.Globalization.CultureInfo.InvariantCulture);
            double minValue = double.Parse(args[2], System.Globalization.CultureInfo.InvariantCulture);
            double maxValue = double.Parse(args[3], System.Globalization.CultureInfo.InvariantCulture);
            double offsetValue = 0.0;
            if(args.Length > 4)
                offsetValue = double.Parse(args[4], System.Globalization.CultureInfo.InvariantCulture);

            ValuePropertyBag bag = value as ValuePropertyBag;
            // If no sub-bag exists for this view yet, the new one is added to the bound bag so
            // later reads find the same one.
            ValuePropertyBag viewBag = (ValuePropertyBag)bag.GetProperty<ValuePropertyBag>(ViewGuid);

            if(viewBag == null)
            {
                viewBag = new ValuePropertyBag(ViewGuid);
                bag.AddProperty(viewBag);
            }

            ValuePropertyBase doubleBag = viewBag.GetProperty<ValuePropertyDouble>(propertyname);
            if(doubleBag == null)
            {
                // Default, min and max are used only when the property is first created. An
                // existing property keeps its stored value and range.
                doubleBag = new ValuePropertyDouble(propertyname, "", minValue, maxValue, defaultValue, true, true, false,
                        null, null);
                viewBag.AddProperty(doubleBag);
            }

            // The offset is added on the way out: a stored 1.0 with offset 0.5 is shown as 1.5.
            return (doubleBag as ValuePropertyDouble).Value + offsetValue;
        }
 
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) 
        {
            if(ViewGuid == null) 
                return Binding.DoNothing;

            if(parameter == null || !(parameter is String) || !(value is double))
                return Binding.DoNothing;

            string[] args = ((string)parameter).Split(';');

            if(args.Length < 4)
                return Binding.DoNothing;

            string propertyname = args[0];
            double minValue = double.Parse(args[2], System.Globalization.CultureInfo.InvariantCulture);
            double maxValue = double.Parse(args[3], System.Globalization.CultureInfo.InvariantCulture);
            double offsetValue = 0.0;
            if(args.Length > 4)
                offsetValue = double.Parse(args[4], System.Globalization.CultureInfo.InvariantCulture);

            ValuePropertyDouble doubleBag = new ValuePropertyDouble(propertyname,
                "", minValue, maxValue, ((double)value) - offsetValue, true, true, false, null, null);

            ValuePropertyBag viewBag = new ValuePropertyBag(ViewGuid);

            viewBag.AddProperty(doubleBag);

            // The outer bag is created without a name and holds only the view bag.
            ValuePropertyBag methodBag = new ValuePropertyBag();

            methodBag.AddProperty(viewBag);

            return methodBag;
        }
    }

    [ValueConversion(typeof(int), typeof(ValuePropertyBag))]
    public class ValuePropertyBagToIntConverter: ValuePropertyBagConverterBase, System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) 
        {
            if(ViewGuid == null) 
                return Binding.DoNothing;

            if(parameter == null || !(parameter is String) || !(value is ValuePropertyBag))
                return Binding.DoNothing;

            string[] args = ((string)parameter).Split(';');

            if(args.Length < 4)
                return Binding.DoNothing;

            string propertyname = args[0];
            // These use int.Parse with the current culture, unlike the double converter's
            // invariant parsing.
            int defaultValue = int.Parse(args[1]);
            int minValue = int.Parse(args[2]);
            int maxValue = int.Parse(args[3]);

            ValuePropertyBag bag = value as ValuePropertyBag;
            ValuePropertyBag viewBag = (ValuePropertyBag)bag.GetProperty<ValuePropertyBag>(ViewGuid);

            if(viewBag == null)
            {
                viewBag = new ValuePropertyBag(ViewGuid);
                bag.AddProperty(viewBag);
            }

            ValuePropertyBase intBag = viewBag.GetProperty<ValuePropertyInt>(propertyname);
            if(intBag == null)
            {
                intBag = new ValuePropertyInt(propertyname, "", minValue, maxValue, defaultValue, 
                            true, true, false, null, null);
                viewBag.AddProperty(intBag);
            }

            // Unlike the double converter, ints have no offset field.
            return (intBag as ValuePropertyInt).Value;
        }
 
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) 
        {
            if(ViewGuid == null) 
                return Binding.DoNothing;

            if(parameter == null || !(parameter is String) || !(value is int))
                return Binding.DoNothing;

            string[] args = ((string)parameter).Split(';');

            if(args.Length < 4)
                return Binding.DoNothing;

            string propertyname = args[0];
            int minValue = int.Parse(args[2]);
            int maxValue = int.Parse(args[3]);


            // The bound int is stored as it is, with the range taken from the parameter.
            ValuePropertyInt intBag = new ValuePropertyInt(propertyname,
                "", minValue, maxValue, ((int)value), true, true, false, null, null);

            ValuePropertyBag viewBag = new ValuePropertyBag(ViewGuid);

            viewBag.AddProperty(intBag);

            ValuePropertyBag methodBag = new ValuePropertyBag();

            methodBag.AddProperty(viewBag);

            return methodBag;
        }
    }

    [ValueConversion(typeof(bool), typeof(ValuePropertyBag))]
    public class ValuePropertyBagToBoolConverter: ValuePropertyBagConverterBase, System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) 
        {
            if(ViewGuid == null) 
                return Binding.DoNothing;

            if(parameter == null || !(parameter is String) || !(value is ValuePropertyBag))
                return Binding.DoNothing;

            string[] args = ((string)parameter).Split(';');

            // Only a name and a default are needed, so for example "ShowGrid;true".
            if(args.Length < 2)
                return Binding.DoNothing;

            string propertyname = args[0];
            // bool.Parse accepts "true" or "false" in any letter case and throws on anything else.
            bool defaultValue = bool.Parse(args[1]);

            ValuePropertyBag bag = value as ValuePropertyBag;
            ValuePropertyBag viewBag = (ValuePropertyBag)bag.GetProperty<ValuePropertyBag>(ViewGuid);

            if(viewBag == null)
            {
                viewBag = new ValuePropertyBag(ViewGuid);
                bag.AddProperty(viewBag);
            }

            ValuePropertyBase boolBag = viewBag.GetProperty<ValuePropertyBool>(propertyname);
            if(boolBag == null)
            {
                boolBag = new ValuePropertyBool(propertyname, "", defaultValue, 
                            true, true, false, null, null);
                viewBag.AddProperty(boolBag);
            }

            return (boolBag as ValuePropertyBool).Value;
        }
 
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) 
        {
            if(ViewGuid == null) 
                return Binding.DoNothing;

            if(parameter == null || !(parameter is String) || !(value is bool))
                return Binding.DoNothing;

            string[] args = ((string)parameter).Split(';');

            if(args.Length < 1)
                return Binding.DoNothing;

            // Only the name is read, so ConvertBack works with a parameter that has just one field
            // even though Convert needs two.
            string propertyname = args[0];

            ValuePropertyBool boolBag = new ValuePropertyBool(propertyname,
                "", ((bool)value), true, true, false, null, null);

            ValuePropertyBag viewBag = new ValuePropertyBag(ViewGuid);

            viewBag.AddProperty(boolBag);

            ValuePropertyBag methodBag = new ValuePropertyBag();

            methodBag.AddProperty(viewBag);

            return methodBag;
        }
    }
}
