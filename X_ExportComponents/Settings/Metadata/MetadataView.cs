namespace Braveren.NGStudio.EditorComponents.Export.Settings.Metadata
{
    /// <summary>
    /// View of the export's metadata.
    /// </summary>
    public class MetadataView : DataContextView<MetadataControl>
    {
        public override string ViewName
        {
            get { return "MetadataView"; }
        }
    }
}
