using System;
using System.Globalization;
using System.Windows.Data;

namespace Braveren.AppFramework.WPF
{
    [ValueConversion(typeof(double), typeof(double))]
    public partial class ValuePropertyDoubleConverter : IValueConverter
    {
        /// <summary>
        /// The mapping is chosen by this object's runtime type; null means the value is only parsed
        /// to a double.
        /// </summary>
        public object Param { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double dValue = 0.0;
            // A value that cannot be turned into a double is passed through unchanged.
            try
            {
                // Parsing uses the invariant culture, so a string such as "1.5" needs a dot. A
                // null value becomes 0 here rather than being passed through.
                dValue = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return value;
            }
            // Even with no mapping, a numeric string comes back as a double, not a string.
            if (Param == null)
                return dValue;
            else if (Param is LinearValueConverterParam)
            {
                var linConvParam = Param as LinearValueConverterParam;
                if (linConvParam.Valid())
                {
                    // Piecewise linear mapping: RealMin..RealCenter maps to the lower half of
                    // MapMin..MapMax, and RealCenter..RealMax maps to the upper half. For example
                    // Real 0/10/100 and Map 0..1 turn 55 into 0.75.
                    double centerReal = linConvParam.RealCenter;
                    // The mapped centre is the midpoint of MapMin..MapMax, so Map 0..1 gives 0.5.
                    double centerMap = linConvParam.MapMin + 0.5 * (linConvParam.MapMax - linConvParam.MapMin);
                    // A value equal to RealCenter takes the upper branch and lands on centerMap.
                    // Values outside RealMin..RealMax are extrapolated, not clamped. With Real
                    // 0/10/100 and Map 0..1, 200 gives 0.5 + (190/90)*0.5, about 1.56.
                    if (dValue < centerReal)
                    {
                        dValue = (dValue - linConvParam.RealMin) / (centerReal - linConvParam.RealMin);
                        dValue = linConvParam.MapMin + dValue * (centerMap - linConvParam.MapMin);
                    }
                    else
                    {
                        dValue = (dValue - centerReal) / (linConvParam.RealMax - centerReal);
                        dValue = centerMap + dValue * (linConvParam.MapMax - centerMap);
                    }
                }
                return dValue;
            }
            else if (Param is LogarithmicValueConverterParam)
            {
                var logConvParam = Param as LogarithmicValueConverterParam;
                if (logConvParam.Valid())
                {
                    // Log distance from Center, keeping the side: with Center 0, 99 gives
                    // log10(100) = 2 and -99 gives -2.
                    dValue = Math.Abs(dValue - logConvParam.Center);
                    dValue += 1; // handle dValue == 0 => 10^0
                    // The side test below compares the original value with Center, so a value
                    // equal to Center takes the else branch and returns Center itself.
                    dValue = Math.Log10(dValue);
                    // The side is taken from the original input value, not the converted dValue.
                    if (System.Convert.ToDouble(value, CultureInfo.InvariantCulture) > logConvParam.Center)
                        dValue = logConvParam.Center + dValue;
                    else
                        dValue = logConvParam.Center - dValue;
                }
                return dValue;
            }
            else if (Param is VolumeValueConverterParam)
            {
                var volConvParam = Param as VolumeValueConverterParam;
                if (volConvParam.Valid())
                {
                    // The mapping is delegated to the parameter's IConv.Convert; ConvertBack uses
                    // IConv.ConvertBack.
                    dValue = volConvParam.IConv.Convert(dValue);
                }
                return dValue;
            }
            else if (Param is dBValueConverterParam)
            {
                var dBConvParam = Param as dBValueConverterParam;
                if (dBConvParam.Valid())
                {
                    // 20*log10 of an amplitude ratio: 1 gives 0 dB, 0.1 gives -20 dB. The result
                    // is floored at -100, so zero, whose log is negative infinity, shows as -100.
                    dValue = 20 * Math.Log10(dValue);
                }
                // The floor sits outside the Valid() test, so it applies whether or not the dB
                // mapping ran.
                if (dValue < -100)
                    dValue = -100;
                return dValue;
            }
            else if (Param is dBVolumeValueConverterParam)
            {
                var dBVolConvParam = Param as dBVolumeValueConverterParam;
                if (dBVolConvParam.Valid())
                {
                    // The value is first run through IConv.ConvertBack and then turned into
                    // decibels. ConvertBack reverses this order, taking 10^(dB/20) and then
                    // calling IConv.Convert.
                    dValue = 20 * Math.Log10(dBVolConvParam.IConv.ConvertBack(dValue));
                }
                return dValue;
            }
            else if (Param is BitrateValueConverterParam)
            {
                var btConvParam = Param as BitrateValueConverterParam;
                if (btConvParam.Valid())
                {
                    // For example 8,000,000 bps shows as 8.
                    dValue = dValue / 1000 / 1000; // mbps
                }
                return dValue;
            }
            else if (Param is MilliValueConverterParam)
            {
                var milliValConvParam = Param as MilliValueConverterParam;
                if (milliValConvParam.Valid())
                {
                    dValue *= 1000;
                }
                return dValue;
            }
            else if (Param is SpeedValueConverterParam)
            {
                // This branch calls no Valid() check; 0.5 becomes 50.
                dValue *= 100;
                return dValue;
            }
            else if (Param is StopMotionSpeedParam)
            {
                // f(x) =    { 0.3+0.00028*x^2 | x={0,1,2,...,50}
                //           { -2+0.0012*x^2   | x={51,52,53,...,100}
                var spConvParam = Param as StopMotionSpeedParam;
                if (spConvParam.Valid())
                {
                    // Values from 0 to 50 use the lower curve, giving 0.3 to 1.0. Anything else,
                    // including negatives, uses the upper curve, giving 1.0 at 50 and 10 at 100.
                    if (dValue >= 0 && dValue <= 50)
                        dValue = 0.00028 * dValue * dValue + 0.3;
                    else
                        dValue = 0.0012 * dValue * dValue - 2;
                }
                return dValue;
            }
            else if (Param is TransparencyParam)
            {
                var tra = Param as TransparencyParam;
                // A fraction 0..1 shows as a percentage clamped to 0..100. When Valid() fails, the
                // raw value falls through unchanged.
                if (tra.Valid())
                    return Math.Min(100, Math.Max(0, dValue * 100));
            }
            else if (Param is TimeMappingParam)
            {
                var tmc = Param as TimeMappingParam;
                // Coefficient scales the value before it is compared with Center, so Min, Center
                // and Max are in scaled units.
                dValue *= tmc.Coefficient;
                if (dValue <= tmc.Center)
                {
                    // The value times Coefficient is mapped: Min..Center linearly to
                    // 0..ConvertCenter, and Center..Max to ConvertCenter..2*ConvertCenter.
                    return tmc.ConvertCenter / (tmc.Center - tmc.Min) * (dValue - tmc.Min);
                }
                // For example, with Min 0, Center 10, Max 30, ConvertCenter 50 and Coefficient 1,
                // an input of 5 gives 25 and an input of 20 gives 50 + 50/20*10 = 75.
                return tmc.ConvertCenter + tmc.ConvertCenter / (tmc.Max - tmc.Center) * (dValue - tmc.Center);
            }
            // Reached for a Param of any type not tested above, or for a TransparencyParam whose
            // Valid() fails.
            return dValue;
        }

        /// <summary>
        /// Undoes Convert branch by branch, turning a display value back into the source number.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double dValue = 0.0;
            try
            {
                dValue = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return value;
            }
            if (Param == null)
                return dValue;
            else if (Param is LinearValueConverterParam)
            {
                var linConvParam = Param as LinearValueConverterParam;
                if (linConvParam.Valid())
                {
                    double centerReal = linConvParam.RealCenter;
                    double centerMap = linConvParam.MapMin + 0.5 * (linConvParam.MapMax - linConvParam.MapMin);
                    // The inverse of the linear mapping: the branch is chosen by comparing against
                    // the mapped centre, not the real one.
                    if (dValue < centerMap)
                    {
                        // With Real 0/10/100 and Map 0..1, 0.75 gives (0.75 - 0.5)/0.5 = 0.5, then
                        // 10 + 0.5*90 = 55, recovering the input of the forward example.
                        dValue = (dValue - linConvParam.MapMin) / (centerMap - linConvParam.MapMin);
                        dValue = linConvParam.RealMin + dValue * (centerReal - linConvParam.RealMin);
                    }
                    else
                    {
                        dValue = (dValue - centerMap) / (linConvParam.MapMax - centerMap);
                        dValue = centerReal + dValue * (linConvParam.RealMax - centerReal);
                    }
                }
                return dValue;
            }
            else if (Param is LogarithmicValueConverterParam)
            {
                var logConvParam = Param as LogarithmicValueConverterParam;
                if (logConvParam.Valid())
                {
                    dValue = Math.Abs(dValue - logConvParam.Center);
                    // A distance of zero is kept at 0; 10^0 - 1 would also give 0.
                    if (dValue != 0)
                    {
                        // The distance is treated as a log10 result and undone, so 2 becomes 10^2
                        // - 1 = 99.
                        dValue = Math.Pow(10, dValue);
                        dValue -= 1;
                    }
                    // As in Convert, the side comes from the original input, so a display value of
                    // -2 with Center 0 returns -99.
                    if (System.Convert.ToDouble(value, CultureInfo.InvariantCulture) > logConvParam.Center)
                        dValue = logConvParam.Center + dValue;
                    else
                        dValue = logConvParam.Center - dValue;
                }
                return dValue;
            }
            else if (Param is VolumeValueConverterParam)
            {
                var volConvParam = Param as VolumeValueConverterParam;
                if (volConvParam.Valid())
                    dValue = volConvParam.IConv.ConvertBack(dValue);
                return dValue;
            }
            else if (Param is dBValueConverterParam)
            {
                var dBConvParam = Param as dBValueConverterParam;
                if (dBConvParam.Valid())
                {
                    // Decibels back to an amplitude ratio: -20 gives 10^-1 = 0.1, and 0 dB gives
                    // 1. The -100 floor used by Convert makes a displayed -100 come back as 1e-5,
                    // not 0.
                    dValue = Math.Pow(10, dValue / 20);
                }
                return dValue;
            }
            else if (Param is dBVolumeValueConverterParam)
            {
                var dBVolConvParam = Param as dBVolumeValueConverterParam;
                if (dBVolConvParam.Valid())
                {
                    dValue = Math.Pow(10, dValue / 20);
                    dValue = dBVolConvParam.IConv.Convert(dValue);
                }
                return dValue;
            }
            else if (Param is BitrateValueConverterParam)
            {
                var btConvParam = Param as BitrateValueConverterParam;
                if (btConvParam.Valid())
                {
                    // For example, 8 becomes 8,000,000.
                    dValue = dValue * 1000 * 1000; // bps
                }
                return dValue;
            }
            else if (Param is MilliValueConverterParam)
            {
                var milliValConvParam = Param as MilliValueConverterParam;
                if (milliValConvParam.Valid())
                {
                    // For example, 500 becomes 0.5.
                    dValue /= 1000;
                }
                return dValue;
            }
            else if (Param is SpeedValueConverterParam)
            {
                // The inverse of the speed branch: 50 becomes 0.5, again without a Valid() check.
                dValue /= 100;
                return dValue;
            }
            else if (Param is StopMotionSpeedParam)
            {
                // f(x) =    { 0.3+0.00028*x^2 | x={0,1,2,...,50}
                //           { -2+0.0012*x^2   | x={51,52,53,...,100}
                var spMapConvParam = Param as StopMotionSpeedParam;
                if (spMapConvParam.Valid())
                {
                    // Inverse of the two curves: below 0.3 clamps to 0, up to 1 inverts the lower
                    // curve, up to 10 inverts the upper one, and above 10 clamps to 100.
                    if (dValue < 0.3)
                    {
                        dValue = 0;
                    }
                    else if (dValue <= 1)
                    {
                        // Inverts the lower curve; 0.475 gives sqrt(0.175/0.00028) = sqrt(625) =
                        // 25, and 1 gives 50.
                        dValue = Math.Sqrt((dValue - 0.3) / 0.00028);
                    }
                    else if (dValue <= 10)
                    {
                        // Inverts the upper curve; 10 gives sqrt(12/0.0012) = 100. The two curves
                        // meet at x = 50, where both give 1.0.
                        dValue = Math.Sqrt((dValue + 2) / 0.0012);
                    }
                    else
                        dValue = 100;
                }
                return dValue;
            }
            else if (Param is TransparencyParam)
            {
                var tra = Param as TransparencyParam;
                // A percentage back to a fraction, so 40 gives 0.4. Because Convert clamps to
                // 0..100, a source above 1 comes back as 1.
                if (tra.Valid())
                    return dValue / 100;
            }
            else if (Param is TimeMappingParam)
            {
                var tmc = Param as TimeMappingParam;
                // The branch is chosen in display units by comparing with ConvertCenter, matching
                // the forward split at Center.
                if (dValue <= tmc.ConvertCenter)
                {
                    // Both branches divide by Coefficient, which the forward mapping multiplies by.
                    return ((tmc.Center - tmc.Min) / tmc.ConvertCenter * dValue + tmc.Min) / tmc.Coefficient;
                }
                // With the forward example's settings, 75 gives (10 + 20/50*25) / 1 = 20.
                return (tmc.Center + (tmc.Max - tmc.Center) / tmc.ConvertCenter * (dValue - tmc.ConvertCenter)) / tmc.Coefficient;
            }
            // Reached for a Param of any type not tested above, or for a TransparencyParam whose
            // Valid() fails, returning the parsed number.
            return dValue;
        }
    }
}
