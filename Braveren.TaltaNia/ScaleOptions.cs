/*
 * Fit is 0x03, the union of FitX 0x01 and FitY 0x02.
 */
using System;

namespace Braveren.TaltaNia
{
    [Flags]
    public enum ScaleOptions : ushort
    {
        None = 0x00,
        FitX = 0x01,
        FitY = 0x02,
        Fit = 0x03,
        KeepAspect = 0x04
    }
}
