/*
 * Lists render states, from NotRendered at zero to RenderComplete.
 */
namespace Braveren.TaltaNia
{
    public enum SoundstageRenderState
    {
        NotRendered,
        Rendering,
        RenderComplete,
    }
}
