/*
 * Turns a byte count into a localized phrase by putting the size description into a localized
 * format string; converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

using Braveren.NGStudio.ElromexTools;
using Braveren.LocalizationTools;

namespace Braveren.NGStudio.EditorComponents.Export.Settings.TargetDrive
{
    /// <summary>
    /// Converts a byte size value to a localized and formated string (i.e. "16,7 GB free")
    /// </summary>
    public class ExportedSizeDescriptionConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // System.Convert.ToUInt64 throws for a negative value or one it cannot convert.
            string sizeString = DescriptionHelper.GetSizeDescription(System.Convert.ToUInt64(value), false);
            string formatString = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export.Settings.TargetDrive/ExportedSizeDescriptionFormat");
            // The size text fills placeholder {0} of the localized format.
            return String.Format(formatString, sizeString);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
