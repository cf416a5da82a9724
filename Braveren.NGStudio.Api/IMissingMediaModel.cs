using System.Collections.Generic;
using Braveren.AppFramework;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.Api
{
    /// <summary>
    /// Finds media whose files are missing and lets the user relink them; published by the media
    /// browser components.
    /// </summary>
    public interface IMissingMediaModel : IPublicInterface
    {
        /// <summary>
        /// Asks the user whether to relink; false when the user declines.
        /// </summary>
        bool ShowRelinkNotification();

        void RelinkMedia(IEnumerable<IDbObject> objects);

        /// <summary>
        /// Tells the user about the missing objects of a document's used media.
        /// </summary>
        void CheckDocumentMissingObjectsMessage(IMediaContainer usedMediaContainer);

        /// <summary>
        /// Raised with the ids of the records that were relinked.
        /// </summary>
        event RelinkMissingMediaEventHandler RelinkMissingMedia;
    }
}
