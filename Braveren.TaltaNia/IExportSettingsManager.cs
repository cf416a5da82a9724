using System;

using Braveren.AppFramework;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// Interface for a settings manager to get and set various export settings.
    /// </summary>
    public interface IExportSettingsManager : IPublicInterface, IDisposable
    {
        #region --- properties ---
        /// <summary>
        /// Indiaction if an export type is selected.
        /// </summary>
        bool IsExportTypeSelected { get; }

        /// <summary>
        /// Indication if a transformer is selected.
        /// </summary>
        bool IsTransformerSelected { get; }

        /// <summary>
        /// Indication if a preset is selected.
        /// </summary>
        bool IsPresetSelected { get; }
        #endregion

        #region --- methods ---
        /// <summary>
        /// Sets the export type based for it's <see cref="Guid"/>.
        /// </summary>
        /// <param name="exportTypeId">The Guid of the export type.</param>
        /// <returns>True if export type has been selected.</returns>
        bool SelectExportType(Guid exportTypeId);
        /// <summary>
        /// Gets the Guid of the selected export type.
        /// </summary>
        /// <returns>Returns the Guid of the selected export type.</returns>
        Guid? GetExportType();

        /// <summary>
        /// Sets the transformer used by the selected export type based on its <see cref="Guid"/>.
        /// </summary>
        /// <param name="transformer">The Guid of the transformer.</param>
        /// <returns>True if transformer has been selected.</returns>
        bool SelectTransformer(Guid transformer);
        /// <summary>
        /// Gets the Guid of the transformer.
        /// </summary>
        /// <returns>Returns the Guid of the transformer.</returns>
        Guid? GetTransformer();

        /// <summary>
        /// Sets the preset for the selected export type based on it's preset id.
        /// </summary>
        /// <param name="presetId">The preset id of the preset.</param>
        /// <returns>True if preset has been selected.</returns>
        bool SelectPreset(int presetId);
        /// <summary>
        /// Gets the preset id of the selected preset.
        /// </summary>
        /// <returns>Returns the preset id of the selected preset.</returns>
        int? GetPreset();

        /// <summary>
        /// Sets the operator properties using a serialized xml string. This is used in conjunction with
        /// GetOperatorPropertyXml and is needed in order to store pre-export information inside project object model.
        /// This is important when saving projects which contain exports that are still in progress.
        /// </summary>
        /// <param name="operatorPropertyXml">The operator property xml.</param>
        /// <returns>True if the operator properties have been set.</returns>
        bool SelectOperatorPropertyXml(string operatorPropertyXml);
        /// <summary>
        /// Gets the serialized operator properties in string form. This is used in conjunction with
        /// SelectOperatorPropertyXml and is needed in order to store pre-export information inside project object model.
        /// This is important when saving projects which contain exports that are still in progress.
        /// </summary>
        /// <returns>Returns the serialized operator properties</returns>
        string GetOperatorPropertyXml();

        /// <summary>
        /// Used to reinitialize this object to a state where it can be used to edit a previously made export.
        /// This must be called before any other setters are used.
        /// </summary>
        /// <param name="metadata">The export metadata.</param>
        void ReInitialize(string metadata);

        /// <summary>
        /// Gets export metadata.
        /// </summary>
        string GetMetadata();
        #endregion
    }
}
