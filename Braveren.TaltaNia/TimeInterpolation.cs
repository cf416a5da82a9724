/*
 * Lists time interpolation modes; linear is the zero default.
 */
using System;

namespace Braveren.TaltaNia
{
    [Serializable]
    public enum TimeInterpolation
    {
        linear,
        EaseInOutAtKey,
        EaseInOutAtAnchors
    }
}
