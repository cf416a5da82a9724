/*
 * Channel flags where Channel4 to Channel7 reuse bits 0 to 3 plus bit 4, so HasFlag(Channel0) is
 * also true for Channel4.
 */
using System;

namespace Braveren.TaltaNia
{
    [Flags]
    public enum Routings
    {
        None = 0,

        Channel0 = 1 << 0,
        Channel1 = 1 << 1,
        Channel2 = 1 << 2,
        Channel3 = 1 << 3,
        Channel4 = (1 << 0) | (1 << 4),
        Channel5 = (1 << 1) | (1 << 4),
        Channel6 = (1 << 2) | (1 << 4),
        Channel7 = (1 << 3) | (1 << 4),
        Channel8 = 1 << 8,

        Flags = (1 << 8),
    }
}
