using System;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// The scale of the audio meters: a level at dB (0 dB full scale) sits at 10^(dB/40) of the
    /// meter's length, so the quiet end is compressed (-60 dB at about 3 %, -6 dB at 71 %).
    /// </summary>
    public static class ProTools
    {
        public static double dB2Pixel(double dB)
        {
            return Math.Max(0.0, Math.Min(1.0, Math.Pow(10.0, dB / 40.0)));
        }

        /// <summary>
        /// A linear sample level, 0 to 1 of full scale.
        /// </summary>
        public static double PCM2Pixel(float level)
        {
            return level <= 0 ? 0.0 : dB2Pixel(20.0 * Math.Log10(level));
        }
    }
}
