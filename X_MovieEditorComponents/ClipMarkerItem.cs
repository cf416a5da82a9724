namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// A marker of a clip as the clip control draws it: its x position in the control. Two items
    /// at the same x are equal, so the marker list is replaced only when a marker moved.
    /// </summary>
    public class ClipMarkerItem
    {
        public double X { get; set; }

        public override bool Equals(object obj)
        {
            ClipMarkerItem other = obj as ClipMarkerItem;
            return other != null && other.X == X;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode();
        }
    }
}
