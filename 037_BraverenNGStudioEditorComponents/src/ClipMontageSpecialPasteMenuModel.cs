namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// The "paste into" sub menu of a montage clip's context menu: it keeps the clip it is for.
    /// </summary>
    public class ClipMontageSpecialPasteMenuModel
    {
        public ClipMontageSpecialPasteMenuModel(ISequenceClipModel clipModel)
        {
            ClipModel = clipModel;
        }

        public ISequenceClipModel ClipModel { get; set; }
    }
}
