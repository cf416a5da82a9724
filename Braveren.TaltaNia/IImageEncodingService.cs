using Braveren.AppFramework; // IPublicInterface
using System.Drawing;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// Uses the local image codecs to encode an image to the destinated format (i.e. PSD, etc).
    /// </summary>
    public interface IImageEncodingService : IPublicInterface
    {
        /// <summary>
        /// The output format follows from dstFileName.
        /// </summary>
        bool SaveImage(Bitmap srcBitmap, string dstFileName);
    }
}
