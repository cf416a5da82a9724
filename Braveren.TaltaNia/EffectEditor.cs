/*
 * Declares the effect editor change delegate and the reasons an editor update can occur.
 */
namespace Braveren.TaltaNia
{
    public delegate void EffectEditorChangedHandler(object sender, EffectEditorChangedEventArgs e);

    public enum EffectEditorUpdateReason
    {
        none = 0,
        NewPos = 1,
        Playback = 2
    }
}
