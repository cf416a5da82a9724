using System;
using System.Collections.Generic;
using Braveren.AppFramework;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// The AMC provider manager.
    /// </summary>
    public interface ISoundstageService : IPublicInterface
    {
        /// <summary>
        /// Returns a list of all installed providers.
        /// </summary>
        IList<ISoundstageProviderDescription> Providers { get; }

        /// <summary>
        /// Returns the description for a particular provider.
        /// </summary>
        /// <param name="id">The ID of the provider in question.</param>
        ISoundstageProviderDescription ProviderDescription(Guid id);

        /// <summary>
        /// Determines whether a provider with this particular ID exists or not.
        /// </summary>
        /// <param name="id">The ID of the provider to check.</param>
        bool HasProvider(Guid id);

        /// <summary>
        /// Indicates whether a particular provider requires an external UI.
        /// </summary>
        /// <param name="id">The ID of the provider in question.</param>
        bool IsExternalUiProvider(Guid id);

        /// <summary>
        /// Creates a provider object. The provider is not yet initialized for usage at this point.
        /// </summary>
        /// <param name="id">The ID of the provider object to create.</param>
        ISoundstageProvider GetProvider(Guid id);
    }
}
