/*
 * Carries a clip index and a search clip index as a reuse request. The setters are protected, so
 * only this class and its subclasses assign them. ToString prints both values.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Provides a base ReuseRequest implementation.
    /// </summary>
    public class ReuseRequest : IReuseRequest
    {
        public uint ClipIndex { get; protected set; }
        public uint SearchClipIndex { get; protected set; }

        public ReuseRequest(uint clipIndex, uint searchClipIndex)
        {
            ClipIndex = clipIndex;
            SearchClipIndex = searchClipIndex;
        }

        public override string ToString()
        {
            return string.Format("Index: {0}, SearchIndex: {1}", ClipIndex, SearchClipIndex);
        }
    }
}
