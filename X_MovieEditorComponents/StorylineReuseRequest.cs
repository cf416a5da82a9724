/*
 * Adds a storyline index and a gap flag to the two track indexes of a reuse request. The track
 * indexes go to the base constructor, and all four values are assigned only in the constructor.
 * ToString lists all four.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Defines a StorylineReuseRequest which extends the ReuseRequest with a StorylineClipIndex and IsGap property.
    /// </summary>
    public class StorylineReuseRequest : ReuseRequest, IStorylineReuseRequest
    {
        public uint StorylineClipIndex { get; private set; }
        public bool IsGap { get; private set; }
        
        public StorylineReuseRequest(uint trackClipIndex, uint trackSearchClipIndex, uint storylineClipIndex, bool isGap)
            : base(trackClipIndex, trackSearchClipIndex)
        {
            StorylineClipIndex = storylineClipIndex;
            IsGap = isGap;
        }

        public override string ToString()
        {
            return string.Format("Index: {0}, SearchIndex: {1}, StorylineIndex: {2}, IsGap: {3}", ClipIndex, SearchClipIndex, StorylineClipIndex, IsGap);
        }
    }
}
