/*
 * Lists the eight text flow orders, values 0 to 7, each naming a primary direction and then a
 * secondary one; Unknown is 8.
 */
namespace Braveren.TaltaNia
{
    public enum TextFlowTypes
    {
        LeftToRightTopToBottom = 0,
        RightToLeftTopToBottom = 1,
        LeftToRightBottomToTop = 2,
        RightToLeftBottomToTop = 3,
        TopToBottomLeftToRight = 4,
        BottomToTopLeftToRight = 5,
        TopToBottomRightToLeft = 6,
        BottomToTopRightToLeft = 7,
        Unknown = 8,
    }
}
