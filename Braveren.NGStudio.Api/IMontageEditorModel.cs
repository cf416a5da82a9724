namespace Braveren.NGStudio.Api
{
    /// <summary>
    /// Editor model of the montage editor.
    /// </summary>
    public interface IMontageEditorModel : IEditorModel
    {
    }
}
