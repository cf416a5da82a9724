/*
 * Lists parameter kinds: Double, two brush kinds, Image and Video.
 */
using System;

namespace Braveren.TaltaNia
{
    public enum ParameterTypes
    {
        Double,
        SolidColorBrush,
        LinearGradientBrush,
        Image,
        Video,
    }
}
