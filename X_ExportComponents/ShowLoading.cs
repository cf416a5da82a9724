namespace Braveren.NGStudio.EditorComponents.Export
{
    /// <summary>
    /// The export control that shows the loading overlay while the source's smart info is looked
    /// for; the latest control built registers itself here.
    /// </summary>
    public static class showLoading
    {
        public static ExportControl exportControl;
    }
}
