namespace Braveren.NGStudio.EditorComponents.Util
{
    /// <summary>
    /// The separators of the bottom bar, as EditorBottomBarVisibilityConverter parameters.
    /// </summary>
    public enum EditorBottomBarBorderElements
    {
        InfoBorder,
        FirstGroupBorder,
        SecondGroupBorder,
        ThirdGroupBorder,
        BeforeAfterLeftBorder
    }
}
