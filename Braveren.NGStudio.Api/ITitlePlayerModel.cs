namespace Braveren.NGStudio.Api
{
    /// <summary>
    /// Player model of the title editor when it edits a title.
    /// </summary>
    public interface ITitlePlayerModel : IIMGPlayerModel
    {
    }
}
