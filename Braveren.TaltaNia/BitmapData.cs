/*
 * Holds the layout of a bitmap (size, resolution, row stride, pixel format and buffer length) with
 * every value fixed by the constructor, since each setter is private.
 */
namespace Braveren.TaltaNia
{
    using System.Windows.Media;

    // *************************************************************************
    // BitmapData class.
    // *************************************************************************
    public class BitmapData
    {
        /// <summary>
        /// Stores the arguments unchanged; nothing checks that stride, height and buffer length
        /// agree, so callers must pass consistent values.
        /// </summary>
        public BitmapData(int width, int height, double dpiX, double dpiY, int stride, PixelFormat pixelFormat, long bufferLength)
        {
            this.Width = width;
            this.Height = height;
            this.DpiX = dpiX;
            this.DpiY = dpiY;
            this.Stride = stride;
            this.PixelFormat = pixelFormat;
            this.BufferLength = bufferLength;
        }

        //
        // Read-only properties.
        //
        public double DpiX { get; private set; }
        public double DpiY { get; private set; }
        public int Width { get; private set; }
        public long BufferLength { get; private set; }
        public int Height { get; private set; }
        public int Stride { get; private set; }
        public PixelFormat PixelFormat { get; private set; }
    }
}
