using System;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// All sets the low 28 bits only.
    /// </summary>
    [Flags]
    public enum RTHardwareAcceleration
    {
        None = 0x0,
        All = 0x0FFFFFFF,   // Enable the use of All hardware accelerations possible
    }
}
