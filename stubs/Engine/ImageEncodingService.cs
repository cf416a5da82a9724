// Stand-in for the native media engine, which is outside this code: its image encoder, with which
// the media editor saves a snapshot in the format that the file's extension names. The stand-in
// encodes with System.Drawing: JPEG, BMP, TIFF and PNG; other formats (TGA) it can't write.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Braveren.TaltaNia;

namespace EngineStandIn
{
    public class ImageEncodingService : IImageEncodingService
    {
        public string Description
        {
            get { return "ImageEncodingService"; }
        }

        public bool SaveImage(Bitmap srcBitmap, string dstFileName)
        {
            ImageFormat format;
            switch (Path.GetExtension(dstFileName).ToLowerInvariant())
            {
                case ".jpg": case ".jpeg": format = ImageFormat.Jpeg; break;
                case ".bmp": format = ImageFormat.Bmp; break;
                case ".tif": case ".tiff": format = ImageFormat.Tiff; break;
                case ".png": format = ImageFormat.Png; break;
                default: return false;
            }
            srcBitmap.Save(dstFileName, format);
            return true;
        }
    }
}
