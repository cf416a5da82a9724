/*
 * Builds a Thickness from a semicolon-separated parameter in Left;Top;Right;Bottom order. Each
 * entry that parses as a number sets that side, and each entry that does not keeps the matching
 * side of the bound value. With no parameter, the bound value passes through unchanged.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Linq;

namespace Braveren.AppFramework.WPF.Controls.AudioControls
{
    public class PartialThicknessConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // get thickness value to convert
            var originalThickness = (Thickness)value;

            // check parameter to see if there's even a need for conversion
            if (parameter == null)
            {
                return value;
            }

            // Example: a parameter of "0;;5" splits into three entries, giving Left 0, Top from
            // the original, Right 5, and Bottom left at 0 because there is no fourth entry.
            var parameters = parameter.ToString().Split(';').ToList();
           
            Thickness newThickness = new Thickness();
            // Only the first four entries are read. Sides with no entry stay at 0 from the new
            // Thickness rather than being copied from the original.
            for (int i = 0; i < parameters.Count && i < 4; ++i)
            {
                double val;
                if (!double.TryParse(parameters[i], out val))
                {
                    val = GetThicknessValue(originalThickness, i);
                }
                SetThicknessValue(ref newThickness, i, val);
            }

            return newThickness;

        }

        /// <summary>
        /// Index 0..3 maps to Left, Top, Right, Bottom; any other index yields 0.
        /// </summary>
        private double GetThicknessValue(Thickness thickness, int index)
        {
            switch (index)
            {
                case 0: return thickness.Left;
                case 1: return thickness.Top;
                case 2: return thickness.Right;
                case 3: return thickness.Bottom;
                default: return 0;
            }
        }

        private void SetThicknessValue(ref Thickness thickness, int index, double value)
        {
            
            switch (index)
            {
                case 0: thickness.Left = value; break;
                case 1: thickness.Top = value; break;
                case 2: thickness.Right = value; break;
                case 3: thickness.Bottom = value; break;
                default: return;
            }
        }

        /// <summary>
        /// Conversion is one-way only, so two-way bindings through this converter throw.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
