namespace Braveren.NGStudio.ElromexTools
{
    /// <summary>
    /// The order in which VideoFormatPresets last built its list; None lets the next fill through.
    /// </summary>
    public enum OutStandard
    {
        None,
        NTSC,
        PAL
    }
}
