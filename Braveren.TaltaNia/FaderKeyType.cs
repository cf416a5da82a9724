/*
 * Kinds of fader key; None is zero, the default value.
 */
namespace Braveren.TaltaNia
{
    public enum FaderKeyType
    {
        None = 0,
        Level,
        Ramp,
        KeyFrame,
    };
}
