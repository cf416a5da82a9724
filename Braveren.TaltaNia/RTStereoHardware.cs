/*
 * StereoAvailable is zero, so test for it by equality, because HasFlag with a zero value is true
 * for any input.
 */
using System;

namespace Braveren.TaltaNia
{
    [Flags]
    public enum RTStereoHardware
    {
        StereoAvailable = 0x00000000,
        StereoNotAvailable = 0x00000010,
        StereoDisabled = 0x00000001,
        StereoHandshakeFailed = 0x00000002,
    }
}
