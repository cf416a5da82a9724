/*
 * Lists interpolation kinds; each nonzero value is a separate single bit.
 */
using System;

namespace Braveren.TaltaNia
{
    [Serializable]
    public enum InterpolationTypes
    {
        none = 0x0,
        hold = 0x1,
        linear = 0x2,
        bezier = 0x4,
        spline = 0x8,
    }
}
