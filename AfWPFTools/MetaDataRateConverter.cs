/*
 * Reads an image file's rating and scales it. The bound value is a file path, and the Rating in
 * the first frame's metadata is multiplied by the parameter.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.IO;

namespace Braveren.AppFramework.WPF
{
    [ValueConversion(typeof(BitmapMetadata), typeof(string))]
    public class MetaDataRateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string fileName = (string)value;
            double factor;
            try
            {
                // A boxed double is used as is. Otherwise the parameter is cast to string and
                // converted with the current culture, outside the try, so a failure there
                // propagates.
                factor = (double)parameter;
            }
            catch (System.InvalidCastException)
            {
                factor = System.Convert.ToDouble( (string) parameter );
            }
            try
            {
                using (Stream stream =
                    new FileStream(fileName, FileMode.Open, FileAccess.Read,
                    FileShare.Read))
                {
                    double d;
                    // The metadata is read before the using block disposes the stream.
                    BitmapDecoder decoder = BitmapDecoder.Create(stream,
                        BitmapCreateOptions.PreservePixelFormat,
                        BitmapCacheOption.None);
                    BitmapMetadata metadata =
                        (BitmapMetadata)decoder.Frames[0].Metadata;
                    d = metadata.Rating;
                    return factor * d;
                }
            }
            catch (Exception)
            {
                // A missing file, an unreadable image or absent metadata all give 0.
                return 0;
            }
        }
        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}
