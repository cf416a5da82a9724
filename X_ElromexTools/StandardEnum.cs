namespace Braveren.NGStudio.ElromexTools
{
    /// <summary>
    /// The values of the video standards, as VideoStandard converts them to and from int (the
    /// order of Braveren.TaltaNia.VideoStandard, then Auto).
    /// </summary>
    public enum StandardEnum
    {
        NtscStd,
        PalStd,
        SecamStd,
        AutoStd
    }
}
