using System;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// A two-way mapping of doubles, used by the converter parameters that map through a curve.
    /// </summary>
    public interface IDoubleConversion
    {
        double Convert(double value);
        double ConvertBack(double value);
    }

    /// <summary>
    /// Maps RealMin..RealMax onto MapMin..MapMax in two linear halves that meet at RealCenter
    /// (by default the middle of the real range) and the middle of the mapped range.
    /// </summary>
    public class LinearValueConverterParam
    {
        private double? _realCenter;

        public double RealMin { get; set; }
        public double RealMax { get; set; }
        public double MapMin { get; set; }
        public double MapMax { get; set; }

        public double RealCenter
        {
            get { return _realCenter ?? RealMin + 0.5 * (RealMax - RealMin); }
            set { _realCenter = value; }
        }

        public bool Valid()
        {
            return RealMin < RealCenter && RealCenter < RealMax && MapMin != MapMax;
        }
    }

    /// <summary>
    /// Shows the distance from Center on a log10 scale, on the same side of Center.
    /// </summary>
    public class LogarithmicValueConverterParam
    {
        public double Center { get; set; }

        public bool Valid()
        {
            return !double.IsNaN(Center) && !double.IsInfinity(Center);
        }
    }

    /// <summary>
    /// Maps a linear gain onto a volume control's position: linear in decibels from MinDb (at 0)
    /// to MaxDb (at 1).
    /// </summary>
    public class VolumeConversion : IDoubleConversion
    {
        public const double MinDb = -96.32;
        public const double MaxDb = 12.0;

        public double Convert(double gain)
        {
            if (gain <= 0)
            {
                return 0;
            }
            double position = (20 * Math.Log10(gain) - MinDb) / (MaxDb - MinDb);
            return Math.Max(0, Math.Min(1, position));
        }

        public double ConvertBack(double position)
        {
            if (position <= 0)
            {
                return 0;
            }
            return Math.Pow(10, (Math.Min(1, position) * (MaxDb - MinDb) + MinDb) / 20);
        }
    }

    public class VolumeValueConverterParam
    {
        public VolumeValueConverterParam()
        {
            IConv = new VolumeConversion();
        }

        public IDoubleConversion IConv { get; set; }

        public bool Valid()
        {
            return IConv != null;
        }
    }

    /// <summary>
    /// Shows a linear gain in decibels.
    /// </summary>
    public class dBValueConverterParam
    {
        public bool Valid()
        {
            return true;
        }
    }

    /// <summary>
    /// Shows a volume control's position in decibels, through the volume mapping.
    /// </summary>
    public class dBVolumeValueConverterParam
    {
        public dBVolumeValueConverterParam()
        {
            IConv = new VolumeConversion();
        }

        public IDoubleConversion IConv { get; set; }

        public bool Valid()
        {
            return IConv != null;
        }
    }

    /// <summary>
    /// Shows bits per second as megabits per second.
    /// </summary>
    public class BitrateValueConverterParam
    {
        public bool Valid()
        {
            return true;
        }
    }

    /// <summary>
    /// Shows a value in thousandths.
    /// </summary>
    public class MilliValueConverterParam
    {
        public bool Valid()
        {
            return true;
        }
    }

    /// <summary>
    /// Shows a speed factor in percent.
    /// </summary>
    public class SpeedValueConverterParam
    {
    }

    /// <summary>
    /// Maps a stop-motion speed control onto its quadratic speed curve.
    /// </summary>
    public class StopMotionSpeedParam
    {
        public bool Valid()
        {
            return true;
        }
    }

    /// <summary>
    /// Shows an opacity of 0..1 as a transparency of 0..100 percent.
    /// </summary>
    public class TransparencyParam
    {
        public bool Valid()
        {
            return true;
        }
    }

    /// <summary>
    /// Maps Min..Center onto 0..ConvertCenter and Center..Max onto ConvertCenter..2*ConvertCenter;
    /// values are multiplied by Coefficient first, and divided by it when read back.
    /// </summary>
    public class TimeMappingParam
    {
        public TimeMappingParam()
        {
            Coefficient = 1;
        }

        public double Min { get; set; }
        public double Center { get; set; }
        public double Max { get; set; }
        public double ConvertCenter { get; set; }
        public double Coefficient { get; set; }
    }
}
