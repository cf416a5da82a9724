/*
 * Lists delete targets, left, selected or right, with explicit values 0 to 2.
 */
namespace Braveren.TaltaNia
{
    public enum TextDeleteTypes
    {
        Left = 0,
        Selected = 1,
        Right = 2,
    }
}
