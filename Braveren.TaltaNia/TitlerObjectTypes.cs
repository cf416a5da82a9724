/*
 * Lists titler object kinds; Unknown is the zero default.
 */
namespace Braveren.TaltaNia
{
    public enum TitlerObjectTypes
    {
        Unknown,
        Text,
        Group,
        Media,
        Shape,
        Font,
        Detail,
        Background
    }
}
