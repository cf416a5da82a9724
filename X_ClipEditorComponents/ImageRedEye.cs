using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Braveren.AppFramework;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// Removes red eyes in one area of the image: a pixel there whose red clearly outweighs its
    /// green and blue gets the red of their mean. The area is given in the coordinates of an
    /// image of the size indims, and scaled to the image processed.
    /// </summary>
    public class ImageRedEye : ImageOperator, IImageOperatorParameters
    {
        public FinalGeoDimensions indims;

        private readonly ValuePropertyBag _parameters = new ValuePropertyBag("Red Eye");
        private Rect _rect = Rect.Empty;

        public override OperatorId ID { get { return RedEyeID; } }
        public override string OperatorName { get { return "Red Eye"; } }
        public ValuePropertyBag Parameters { get { return _parameters; } }

        public Rect Rect { get { return _rect; } }

        public void SetRect(Rect r)
        {
            _rect = r;
            OnPropertyChanged("Rect");
        }

        /// <summary>
        /// The area in pixels of an image of the width and height.
        /// </summary>
        public Int32Rect GetPixelArea(int width, int height)
        {
            if (_rect.IsEmpty)
                return Int32Rect.Empty;
            Rect area = _rect;
            if (indims != null && indims.Bounds.Width > 0 && indims.Bounds.Height > 0)
            {
                area.Offset(-indims.Bounds.X, -indims.Bounds.Y);
                area.Scale(width / indims.Bounds.Width, height / indims.Bounds.Height);
            }
            area.Intersect(new Rect(0, 0, width, height));
            if (area.IsEmpty)
                return Int32Rect.Empty;
            int x = (int)Math.Floor(area.X), y = (int)Math.Floor(area.Y);
            return new Int32Rect(x, y, (int)Math.Ceiling(area.Right) - x, (int)Math.Ceiling(area.Bottom) - y);
        }

        /// <summary>
        /// Corrects the area of 32 bit BGRA pixels in place.
        /// </summary>
        public static void RemoveRed(byte[] pixels, int stride, Int32Rect area)
        {
            for (int y = area.Y; y < area.Y + area.Height; y++)
            {
                for (int x = area.X; x < area.X + area.Width; x++)
                {
                    int i = y * stride + x * 4;
                    int mean = (pixels[i] + pixels[i + 1]) / 2;
                    if (pixels[i + 2] > 1.5 * mean)
                        pixels[i + 2] = (byte)mean;
                }
            }
        }

        public override BitmapSource Process(BitmapSource image)
        {
            Int32Rect area = GetPixelArea(image.PixelWidth, image.PixelHeight);
            if (area.IsEmpty)
                return image;
            BitmapSource bgra = new FormatConvertedBitmap(image, PixelFormats.Bgra32, null, 0);
            int stride = bgra.PixelWidth * 4;
            byte[] pixels = new byte[stride * bgra.PixelHeight];
            bgra.CopyPixels(pixels, stride, 0);
            RemoveRed(pixels, stride, area);
            BitmapSource result = BitmapSource.Create(bgra.PixelWidth, bgra.PixelHeight, image.DpiX, image.DpiY, PixelFormats.Bgra32, null, pixels, stride);
            result.Freeze();
            return result;
        }
    }
}
