/*
 * Lists output video formats. FORMAT_COUNT ends the list, and because None is 0 and HD_1080_60I is
 * 14, FORMAT_COUNT is 15, the number of members before it.
 */
namespace Braveren.TaltaNia
{
    public enum OutputFormat
    {
        None,
        NTSC_STANDARD,
        NTSC_WIDESCREEN,
        NTSC_PROGRESSIVE,
        NTSC_PROGRESS_WIDE,
        PAL_STANDARD,
        PAL_WIDESCREEN,
        PAL_PROGRESSIVE,
        PAL_PROGRESS_WIDE,
        HDV_720_25P,
        HDV_720_30P,
        HDV_1080_50I,
        HDV_1080_60I,
        HD_1080_50I,
        HD_1080_60I,
        FORMAT_COUNT
    }
}
