/*
 * Lists alignments with explicit values 0 to 4; Unknown is last at 4.
 */
namespace Braveren.TaltaNia
{
    public enum TextAlignTypes
    {
        Left = 0,
        Center = 1,
        Right = 2,
        Justify = 3,
        Unknown = 4,
    }
}
