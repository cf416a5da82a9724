namespace Braveren.TaltaNia
{
    /// <summary>
    /// The effect list of a clip that an effect belongs to.
    /// </summary>
    public enum EffectUsage
    {
        Effect,
        Correction,
        PropertyOverride,
        SourceEffect
    }
}
