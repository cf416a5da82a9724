using System;

using Braveren.AppFramework;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// Interface for an a picon creator implemented by the client to request and create piconFromPreset for the current operator
    /// </summary>
    public interface IEffectPiconCreator : IPublicInterface
    {
        /// <summary>
        /// Creates the picon.
        /// </summary>
        /// <param name="id"><see cref="OperatorId"/> that identifies the effect</param>
        /// <param name="PresetID">The unique preset identifier.</param>
        /// <returns></returns>
        IImageSource CreatePicon(OperatorId id, int PresetID);
        /// <summary>
        /// Creates the effect collection picon.
        /// </summary>
        /// <param name="dbGuid">The database GUID.</param>
        /// <returns></returns>
        IImageSource CreateEffectCollectionPicon(System.Guid dbGuid);
    }
}
