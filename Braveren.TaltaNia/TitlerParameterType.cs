/*
 * Is internal to this assembly and lists the None and IntRange parameter kinds.
 */
namespace Braveren.TaltaNia
{
    internal enum TitlerParameterType
    {
        None,
        IntRange,
    }
}
