using System;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// A description of a Soundstage content provider.
    /// </summary>
    public interface ISoundstageProviderDescription
    {
        /// <summary>
        /// The ID of the provider.
        /// </summary>
        Guid ID { get; }

        /// <summary>
        /// The name of the provider.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// A verbose description of the provider.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Indicates of the provider has an external UI.
        /// </summary>
        bool HasExternalUi { get; }
    }
}
