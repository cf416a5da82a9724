/*
 * A fill parameter naming an image and the source reference ID it uses.
 */
namespace Braveren.TaltaNia
{
    public interface IImageParameterValue : IFillParameterValue
    {
        string ImageName { get; set; }
        int SourceRefID { get; set; }
    }
}
