using System.Linq;
using System.Windows;
using System.Drawing;

using Braveren.AppFramework;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// Interface for an EffectManager. Used to enumerate operators and create an IEffect instance.
    /// </summary>
    public interface IEffectManager : IOperatorBaseManager, IPublicInterface
    {
        /// <summary>
        /// Get an IEffect instance that is referenced by the selected GUID
        /// </summary>
        /// <param name="ID"><see cref="OperatorId"/> that identifies the effect</param>
        /// <returns>an IEffect instance (otherwise null)</returns>
        IEffect GetEffectInstance(OperatorId ID);

        /// <summary>
        /// Get an IEffect Iinstance that is referenced by the selected GUID and Preset name
        /// </summary>
        /// <param name="ID"><see cref="OperatorId"/> that identifies the effect</param>
        /// <param name="PresetName">The name of the preset</param>
        /// <returns>an IEffect instance (otherwise null)</returns>
        IEffect GetEffectInstance(OperatorId ID, string PresetName);

        /// <summary>
        /// Get an IEffect Iinstance that is referenced by the selected GUID and Preset name
        /// </summary>
        /// <param name="ID"><see cref="OperatorId"/> that identifies the effect</param>
        /// <param name="PresetID">The unique identifier of the preset</param>
        /// <returns>an IEffect instance (otherwise null)</returns>
        IEffect GetEffectInstance(OperatorId ID, int PresetID);

        /// <summary>
        /// Check if the specified operator is locked.
        /// </summary>
        /// <remarks>
        /// If the operator has conditions attached user interface elements should be
        /// calculated in advance for better performance
        /// </remarks>
        /// <param name="ID"></param>
        /// <returns>true if the ui description contains locked conditions</returns>
        bool IsLocked(OperatorId ID);

        /// <summary>
        /// Resets the list of Operators by reading from the platform.
        /// All previously enumerated operators that are not any longer available will be removed
        /// from the list.
        /// </summary>
        /// <remarks>
        /// Do not use if you are using the OperatorManager inside heavy threaded environments widgets or hover object.
        /// For those use the specific methods to create an UI description or effect description  
        /// </remarks>
        void Reset();


        /// <summary>
        /// Gets the Thumbnail that is referenced by the selected GUID and Preset id
        /// </summary>
        /// <param name="ID"><see cref="OperatorId"/> that identifies the effect</param>
        /// <param name="presetId">Id of the preset (use -1, if preset is not available)</param>
        /// <returns>a thumbnail source (otherwise null) /// 
        /// If the thumbnal cannot be found it will be composed from the playbar (if defined)
        /// or take the default title thumbnail
        /// </returns>
        object GetThumbnailSource(OperatorId ID, int presetId);


        /// <summary>
        /// Gets the bitmap of a buffstream.
        /// </summary>
        /// <param name="streamNumber">The 0-based index of the stream.</param>
        /// <returns>Bitmap</returns>
        Bitmap GetDefaultStreamBitmap(int streamNumber);
    }
}
