namespace Braveren.TaltaNia
{
    /// <summary>
    /// Media resolution that answers per-position queries about video and audio sources.
    /// </summary>
    public interface IResolution : IObjectSnapshot
    {
        /// <summary>
        /// Gets info about a stream at the specified position.
        /// </summary>
        /// <param name="position">Specifies the position where to retrieve info about the stream</param>
        /// <param name="info">Returns the asked for information</param>
        /// <returns></returns>
        bool GetVideoSourceInfo(MTime position, out VideoSourceInfo info);
        // convenience method to get the video source info at the 
        // start of the Resolution

        ///<summary>Gets the media resolutions audio playout info at a specified position.
        /// If no audio data is present or can't be handled at the specified position 
        /// this method will return false. This can always happen! E.g. if a resolution
        /// contains no audio data an audio track will put gaps into the placeholders so
        /// the timeline is valid. No audio can be present in tricky cases, e.g. slow motion.
        /// The output will contain a list of playout descriptors which might be distributed over
        /// several resolutions, e.g. sometimes two framestores will be read in parallel to retrieve 
        /// one frame of audio data.
        ///</summary>
        bool GetAudioSourceInfo(MTime position, out AudioSourceInfo info);

        /// <summary>
        /// Retrieves the start position of when data is available from that source. For example for 
        /// a JPEG image this is might be the same as the media start, for a 10 minute clip of DV tape
        /// it is all the time.
        /// </summary>
        MTime GetMediaStart();

        /// <summary>
        /// Returns the end position of what remains the resolution in it's source. This is
        /// fast for a JPEG image, very long for all other material such as a DV tape.
        /// </summary>
        MTime GetMediaEnd();
    }
}
