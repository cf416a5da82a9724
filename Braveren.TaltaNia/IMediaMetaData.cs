namespace Braveren.TaltaNia
{
	/// <summary>
	/// IMediaMetaData describes the interface to Metadata but the actual implementation is inside MediaManager.dll
	/// </summary>
	/// 
    public enum MediaMetaDataCategory
    {
        /// <summary>
        /// A category chooses which block of text GetInfo returns.
        /// </summary>
        Resolution,
        StreamInfo,
        EXIF,
        ID3,
        Asset
    }
    public interface IMediaMetaData
	{
        string GetInfo(MediaMetaDataCategory mdCat);
	}
}
