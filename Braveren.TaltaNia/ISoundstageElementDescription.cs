namespace Braveren.TaltaNia
{
    /// <summary>
    /// A named element offered by a Soundstage content provider.
    /// </summary>
    public interface ISoundstageElementDescription
    {
        /// <summary>
        /// A name and description pair offered by a provider.
        /// </summary>
        string Name { get; }
        string Description { get; }
    }
}
