namespace Braveren.TaltaNia
{
    /// <summary>
    /// Bypass is a bit that can be added to a level: EditRender is 0x3, Render plus Editing, and
    /// BypassEditing is 0x6, Bypass plus Editing. Default has the same value as Preview.
    /// </summary>
    public enum PlaybackQuality
    {
        PQ_Preview            = 0x0, // preview playback quality (speed is desired over playback quality). This setting should not be affected by anti-alias setting
        PQ_Render             = 0x1, // Render playback quality (playback quality is desired over speed and respect the anti-alias settings).
        PQ_Editing            = 0x2, // Editing playback  quality (playback quality and reslution is desired over speed and respect the anti-alias settings)...
        PQ_Bypass             = 0x4, // Bypassed quality (used in toggling bypass of playback effects or result)

        PQ_Default            = 0x0,  // Preview quality
        PQ_EditRender         = 0x3,  // Edit quality and above
        PQ_BypassEditing      = 0x6   // Bypassed quality and above
    }
}
