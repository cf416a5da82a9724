using Braveren.AppFramework;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// Standard used by the output board.
    /// </summary>
    public enum RTHWOutStandard
    {
        PAL,            // Output board will use PAL standard (or corresponding Video format)
        NTSC,           // Output board will use NTSC standard (or corresponding Video format)
    }
}
