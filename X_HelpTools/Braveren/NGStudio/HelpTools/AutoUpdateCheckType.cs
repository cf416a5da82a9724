namespace Braveren.NGStudio.HelpTools
{
    /// <summary>
    /// The smart message check mode that UpdateCheckControl offers: Auto checks on its own, Manual
    /// only when asked; None is an unticked choice (IsCheckedConverter.ConvertBack).
    /// </summary>
    public enum AutoUpdateCheckType
    {
        Auto,
        Manual,
        None
    }
}
