/*
 * Lists editing tools from Position to Contrast; Unknown is zero.
 */
namespace Braveren.TaltaNia
{
    public enum ToolType
    {
        Unknown,
        Position,
        Size,
        Rotate,
        Border,
        Crop,
        Shadow,
        Transparency,
        Brightness,
        Contrast,
    }
}
