namespace Braveren.TaltaNia
{
    /// <summary>
    /// The types of video standard
    /// </summary>
    public enum VideoStandard
    {
        /// <summary>
        /// Order sets the values: NTSC is 0.
        /// </summary>
        NTSC,
        PAL,
        SECAM,
    }
}
