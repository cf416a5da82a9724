namespace Braveren.TaltaNia
{
    /// <summary>
    /// Implicit values follow their anchor: Force2D is 1 and Hardware is 2, LeftEye is 0x10 and the
    /// entries after it count up to Checkerboard at 0x18, and AlphaChannel is 0x20. Entries added
    /// within a group move every later value, so none can cross a group boundary.
    /// </summary>
    public enum PlaybackDisplayMode
    {
        PS_Default = 0x00000000, // Display the player output in normal 2D playback mode
        PS_Stereo_Force2D, // Force the player output to render in stereoscopic 2D (ignores view parameter passed to IThreeDimensionalView)
        PS_Stereo_Hardware, // Use hardware capabilities of the display to view stereoscopic video (ignores view parameter passed to IThreeDimensionalView)

        PS_Stereo_LeftEye = 0x00000010, // Display the player output (in stereoscopic 2D) as a left eye only
        PS_Stereo_RightEye, // Display the player output (in stereoscopic 2D) as a right eye only
        PS_Stereo_SBS100, // Display the player output (in stereoscopic 2D) side by side at full width and half height for each eye
        PS_Stereo_SBS50,  // Display the player output (in stereoscopic 2D) side by side at half width and half height for each eye
        PS_Stereo_TAB100, // Display the player output (in stereoscopic 2D) top to bottom at full height and half width for each eye
        PS_Stereo_TAB50,  // Display the player output (in stereoscopic 2D) top to bottom at half height and half width for each eye
        PS_Stereo_Anaglyph, // Monoscopic display of stereoscopic output (computed using color channels at full detail).
        PS_Stereo_Difference, // Display the difference between the left and right views of the player output (in stereoscopic 2D)
        PS_Stereo_Checkerboard, // Use each eye of the player output (in stereoscopic 2D) as alternating checkerboards

        PS_AlphaChannel = 0x00000020,

        DisplayImage = 0x00000040 // Display a still image of the player output during playback
    }
}
