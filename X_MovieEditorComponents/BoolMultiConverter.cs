using System;
using System.Linq;
using System.Windows.Data;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Converts multiple binded bool values to a single bool.
    /// If AndOperation is true, the result is true if all the values are true. Otherwise the result is true if any of the values are true.
    /// </summary>
    class BoolMultiConverter : IMultiValueConverter
    {
        /// <summary>
        /// AND operates on the values bound. The converter value is true if all the values are true.
        /// OR operator. The converter value is true if any of the values are true.
        /// </summary>
        public bool AndOperation { get; set; }

        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only a bool target is accepted; any other target type throws instead of being
            // coerced.
            if (targetType != typeof(Boolean))
            {
                throw new InvalidOperationException("Designed to convert to bool but not to " + targetType.Name);
            }
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }

            // If any bound value is not a bool (for example DependencyProperty.UnsetValue while a
            // binding is still resolving), the result is null rather than a guess.
            if ( values.OfType<Boolean>().Count() != values.Length )
            {
                return null;
            }

            if (AndOperation)
            {
                // With no values the result is false for both AND and OR, so an empty binding list
                // never enables anything.
                return (values.Length > 0 && !values.Cast<Boolean>().Contains(false));
            }
            else
            {
                return (values.Length > 0 && values.Cast<Boolean>().Contains(true));
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way only: the combined bool cannot be split back into its sources.
            throw new NotSupportedException();
        }

        #endregion
    }
}
