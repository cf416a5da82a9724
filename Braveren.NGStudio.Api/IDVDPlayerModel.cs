namespace Braveren.NGStudio.Api
{
    /// <summary>
    /// Player model of the title editor when it edits a disc menu.
    /// </summary>
    public interface IDVDPlayerModel : IIMGPlayerModel
    {
    }
}
