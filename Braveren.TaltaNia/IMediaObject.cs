using System;

namespace Braveren.TaltaNia
{
    [Flags]
    public enum SourceCategories
    {
        None = 0,
        Video = 1,
        Audio = 2,
        /// <summary>
        /// AV and Flags both equal 3; test bits with a mask rather than by equality when a category
        /// may be mixed.
        /// </summary>
        AV = Video | Audio,

        Flags = Video | Audio,
        // How a video source carries its views (the video lock state of a track)
        MonoMedia = 0x4,
        StereoMedia = 0x8,
        PlanarStereoMedia = 0x10
    }

    /// <summary>
    /// Passed to QuerySplit to say what purpose a split is being judged for.
    /// </summary>
    public enum MediaSplitType
    {
        None,
        Any,
        Playback,
        Edit
    }

	/// <summary>
	/// IMediaObject describes the interface to a opened media object
	/// </summary>
	public interface IMediaObject : IQueryInterface
	{
        /// <summary>
        /// Get the target path to the media object
        /// </summary>
        string TargetPath { get; }

        /// <summary>
        /// Get the codec identification of the object
        /// </summary>
        string CodecName { get; }

        /// <summary>
        /// Get the stream category (video or audio)
        /// </summary>
        SourceCategories Category { get; }

        /// <summary>
        /// The stream number of the object
        /// </summary>
        uint Stream { get; }
        
        /// <summary>
        /// Get the duration of this media object
        /// </summary>
        MTime Duration { get; }

        /// <summary>
        /// Get the number of streams that this media object contains
        /// </summary>
        uint Streams { get; }

        /// <summary>
        /// Determines if a multi stream media objects should be split into 
        /// two or more single stream media objects based for example on the 
        /// codec capabilities
        /// </summary>
        bool QuerySplit(MediaSplitType splitType);

        /// <summary>
        /// Get the Crc persistent checksum. Assumes that Exists() is true
        /// </summary>
        Guid Crc { get; }

        /// <summary>
        /// Get the QuickCrc persistent checksum. Assumes that Exists() is true
        /// </summary>
        Guid QuickCrc { get; }

        /// <summary>
        /// Determines if the media is locked, and optionally shows a dialog
        /// </summary>
        bool IsLocked(bool showDialog);
    }
}
