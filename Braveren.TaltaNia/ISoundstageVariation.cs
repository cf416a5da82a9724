using System;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// A snapshot object of a Soundstage selection.
    /// </summary>
    public interface ISoundstageVariation : IObjectSnapshot
    {
        /// <summary>
        /// Provider ID, which identifies the specific provider that created this selection.
        /// </summary>
        Guid ProviderID { get; }

        /// <summary>
        /// Determines the organization of content (a notion of looping or non looping).
        /// </summary>
        string Organization { get; }

        /// <summary>
        /// Selection identifier. Should allow the provider to recreate the selection.
        /// </summary>
        string SelectionCookie { get; }

        /// <summary>
        /// Defines the duration of music to generate.
        /// </summary>
        MTime DefaultDuration { get; }

        /// <summary>
        /// Flag to specify, that this snapshot was created really of a specific setting represents a new request
        /// that needs to be processed, e.g. rendering suchh a variation needs procesasing.
        /// </summary>
        bool IsNewVariation { get; }
    }
}
