/*
 * Lists the panner modes Surround51, CenterOff and DialogMode, backed by uint.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public enum PannerMode : uint
    {
        Surround51,
        CenterOff,
        DialogMode
    }
}
