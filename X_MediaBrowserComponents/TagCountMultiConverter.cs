using System;
using System.Windows.Data;
using System.Globalization;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    class TagCountMultiConverter : IMultiValueConverter
    {
        /// <summary>
        /// Both values must be boxed ints, or the casts throw. Equal counts show a single number,
        /// for example 5 and 5 give "(5)", and 0 and 0 give an empty string. Unequal counts give
        /// "(total/subset)", for example 12 and 5 give "(12/5)".
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            int total      = (int)values[0]; // The count for the whole project
            int subsetCount  = (int)values[1]; // The count for the current filtered set

            if (total == subsetCount)
            {
                if (subsetCount == 0)
                {
                    return "";
                }
                return "(" + subsetCount + ")"; // If they are the same values, just return the value
            }
            // Otherwise return the tuple
            return "(" + total + "/" + subsetCount + ")";
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            // Won't use this
            return null;
        }
    }
}
