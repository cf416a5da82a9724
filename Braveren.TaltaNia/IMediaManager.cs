using System;
using System.Collections.Generic;

namespace Braveren.TaltaNia
{
	/// <summary>
	/// IMediaManager is the interface for access to a list of all Filename, and access 
    /// to all open IMediaObject.
	/// </summary>
	public interface IMediaManager : AppFramework.IPublicInterface
	{
        /// <summary>
        /// Returns which categories a file provides, as flags; None means neither video nor audio.
        /// </summary>
        SourceCategories QueryFilename(string filename);

        /// <summary>
        /// The overloads add a stream and an index step by step. Per the note on GetMediaObject, a
        /// stream of zero selects the default image.
        /// </summary>
        bool QueryMediaObject(string filename, SourceCategories category);
        bool QueryMediaObject(string filename, SourceCategories category, uint stream);
        bool QueryMediaObject(string filename, SourceCategories category, uint stream, uint index);

        bool QueryMediaObject(Guid mediaGuid, SourceCategories category);
        bool QueryMediaObject(Guid mediaGuid, SourceCategories category, uint stream);
        bool QueryMediaObject(Guid mediaGuid, SourceCategories category, uint stream, uint index);

        ///<summary>
        ///Get IMediaObject by the given file name and stream and category.
        ///Note: If streamIndex is zero, it will get the default image.
        ///</summary>
        IMediaObject GetMediaObject(string filename, SourceCategories category);
        IMediaObject GetMediaObject(string filename, SourceCategories category, uint stream);
        IMediaObject GetMediaObject(string filename, SourceCategories category, uint stream, uint index);

        IMediaObject GetMediaObject(Guid mediaGuid, SourceCategories category);
        IMediaObject GetMediaObject(Guid mediaGuid, SourceCategories category, uint stream);
        IMediaObject GetMediaObject(Guid mediaGuid, SourceCategories category, uint stream, uint index);

        /// <summary>
        /// Looks up by a database record Guid, not a file name.
        /// </summary>
        IImageSource GetImageSource(Guid dbRecordGuid);

        /// <summary>
        /// The file support flags may be combined, e.g. Both, to ask for still and stream
        /// extensions together.
        /// </summary>
        IList<string> GetExtensions(SourceCategories category, FileSupportTypes fileSupportTypes);

        /// <summary>
        ///Some UI may need to show up again among logical group together.
        ///Ex: display MediaDisabledByPolicy Activation UI after AJAKona.
        ///</summary>        
        void ResetNextDisplayUIRequest();
        /// <summary>
        /// The flag says whether the feature is being switched on or off; the return value reports
        /// whether the call succeeded.
        /// </summary>
        bool ActivateFeature(uint featureId, bool active);
 
        /// <summary>
        /// This event gets fired when media manager receives a media feature activation event
        /// </summary>
        event EventHandler<MediaFeatureActivationEventArgs> FeatureActivation;

        /// <summary>
        /// This event gets fired when media manager sees a media file locked
        /// </summary>
        event EventHandler<LockedMediaUsageEventArgs> LockedMediaUsage;

        /// <summary>
        /// Handlers can set Cancel on the arguments to request that the operation stop.
        /// </summary>
        event EventHandler<MediaAuxInitUpdateEventArgs> MediaAuxInitUpdate;
	}
}
