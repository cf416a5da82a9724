namespace Braveren.NGStudio.EditorComponents.Export.BurnImage
{
    /// <summary>
    /// The burn dialog's content.
    /// </summary>
    public class BurnImageView : DataContextView<BurnImageControl>
    {
        public override string ViewName
        {
            get { return "BurnImageView"; }
        }
    }
}
