/*
 * Keyframe modes for an effect model (none, per effect or per parameter) and two handler delegates
 * for effect parameter change events.
 */
namespace Braveren.NGStudio.Api
{
    public enum EffectModelKeyframeMode
    {
        None = 0,
        PerEffect = 1,
        PerParameter = 2
    }

    public delegate void EffectParametersChangedEventHandler(object sender, EffectParametersChangedEventArgs e);

    public delegate void EffectParametersChanged2EventHandler(object sender, EffectParametersChanged2EventArgs e);
}
