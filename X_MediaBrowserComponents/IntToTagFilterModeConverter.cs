/*
 * A binding converter that maps a TagFilterMode to the index of a three-item list and back: Any is
 * 0, NotAny is 1 and All is 2.
 */
using Braveren.NGStudio.Api;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;


namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    public class IntToTagFilterModeConverter : IValueConverter
    {
        //
        // To display the property "FilterModeSelectable","FilterModeNotSelectable", or "FilterModeDontCare" in the Tag Filter combobox
        //
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Parses the value's string form, so either a TagFilterMode or its name is accepted;
            // for example, "NotAny" gives 1. A null value or an unknown name throws.
            var filterMode = (TagFilterMode)TagFilterMode.Parse(typeof(TagFilterMode), value.ToString());

            switch (filterMode)
            {
                case TagFilterMode.Any:
                    return 0;
                case TagFilterMode.NotAny:
                    return 1;
                case TagFilterMode.All:
                    return 2;
                default:
                    // Any other mode gives -1, which is outside the three indices.
                    return -1;
            }   
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // The unboxing throws if the value is not a boxed int.
            int Selection = (int)value;
            switch (Selection)
            {
                case 0:
                    return TagFilterMode.Any;
                case 1:
                    return TagFilterMode.NotAny;
                case 2:
                    return TagFilterMode.All;
                default:
                    // An index outside 0 to 2, such as -1, gives null instead of a mode.
                    return null;
            }
        }
    }
}
