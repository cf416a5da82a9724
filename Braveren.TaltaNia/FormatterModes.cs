/*
 * Enumerates alpha handling and scaler modes for a formatter.
 */
using System;

namespace Braveren.TaltaNia
{
    public enum FormatterAlphaModes
    {
        Keep = 0,
        Generate = 1,
        Remove = 2
    }

    [Flags]
    public enum FormatterScalerModes
    {
        Empty = 0,
        /// <summary>
        /// The low byte selects the scale mode and Custom sits above it, so 261 &amp; 255 gives 5,
        /// Fit.
        /// </summary>
        ScaleMask = 255,
        FitAspect = 0,
        FitAspectCrop = 1,
        Fit = 5,
        Custom = 256
    }
}
