/*
 * A source that combines routing, category, image, waveform and resolution interfaces, plus
 * effects and volume.
 */
namespace Braveren.TaltaNia
{
    public interface ISource : IRouting, ICategories, IImageSource, IWavform, IResolution
    {
        IClipboardObject EffectsClipboard { get; }
        IEffectCollection SourceEffects { get; }
        double Volume { get; }
    }
}
