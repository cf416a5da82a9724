namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    /// <summary>
    /// The texts of a tag editor view, handed in through MvViewHint.config; the collection editor
    /// reuses the tag editor with collection wording. DeleteTagsMessageText takes the number of
    /// tagged items as {0}.
    /// </summary>
    public class TagEditorViewConfigHint
    {
        public TagEditorViewConfigHint(string createTagText, string applyTagText, string notTaggedText,
                                       string deleteTagsMessageText, string deleteTagsMessageCaption)
        {
            CreateTagText = createTagText;
            ApplyTagText = applyTagText;
            NotTaggedText = notTaggedText;
            DeleteTagsMessageText = deleteTagsMessageText;
            DeleteTagsMessageCaption = deleteTagsMessageCaption;
        }

        public string CreateTagText { get; private set; }
        public string ApplyTagText { get; private set; }
        public string NotTaggedText { get; private set; }
        public string DeleteTagsMessageText { get; private set; }
        public string DeleteTagsMessageCaption { get; private set; }
    }
}
