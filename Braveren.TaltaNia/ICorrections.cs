/*
 * Exposes an object's corrections and property overrides as effect collections, with a corrections
 * clipboard and flags for whether each exists.
 */
namespace Braveren.TaltaNia
{
    public interface ICorrections : IObjectSnapshot, IQueryInterface
    {
        IEffectCollection Corrections { get; }
        IClipboardObject CorrectionsClipboard { get; }
        IEffectCollection PropertyOverrides { get; }
        bool HasCorrection { get; }
        bool HasPropertyOverride { get; }
    }
}
