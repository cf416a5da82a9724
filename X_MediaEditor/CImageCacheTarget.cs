/*
 * Turns a raw Bgr32 pixel buffer from the cache into a 96-DPI WriteableBitmap that callers read
 * through ResultImage. Both Create overloads handle only a ThumbnailBufferDescription: for any
 * other description they return false and keep the earlier image. Every request is accepted.
 */
using System;
using System.Windows.Media.Imaging;
using Braveren.AppFramework;

namespace MediaEditor
{
    public class CImageCacheTarget : ICacheDataTarget
    {
        /// <summary>
        /// Stays null until a Create call succeeds; each later successful call replaces it.
        /// </summary>
        WriteableBitmap _ResultImage;

        public CacheItemCreationHints CreationHints
        {
            get { return CacheItemCreationHints.None; }
        }
        public bool NotifyNewRequest(ICacheRequest request)
        {
            return true;
        }

        public bool Create(ICacheRequest request, IntPtr buffer, object bufferDesc)
        {
            if (bufferDesc is ThumbnailBufferDescription)
            {
                ThumbnailBufferDescription tbd = bufferDesc as ThumbnailBufferDescription;
                _ResultImage = new WriteableBitmap(
                 tbd.PixelWidth, tbd.PixelHeight, 96, 96, System.Windows.Media.PixelFormats.Bgr32, null);
                // The IntPtr overload of WritePixels takes the buffer size before the stride. With
                // Bgr32 at 4 bytes per pixel, a 100-pixel-wide image needs a stride of at least
                // 400.
                _ResultImage.WritePixels(new System.Windows.Int32Rect(0, 0, tbd.PixelWidth, tbd.PixelHeight), buffer, tbd.BufferSize, tbd.Stride);
                return true;
            }

            return false;
        }
        public bool Create(ICacheRequest request, byte[] buffer, object bufferDesc)
        {
            if (bufferDesc is ThumbnailBufferDescription)
            {
                ThumbnailBufferDescription tbd = bufferDesc as ThumbnailBufferDescription;
                _ResultImage = new WriteableBitmap(
                 tbd.PixelWidth, tbd.PixelHeight, 96, 96, System.Windows.Media.PixelFormats.Bgr32, null);

                // The array overload takes the stride and then an offset into the array. Offset 0
                // reads the pixels from the start of the buffer.
                _ResultImage.WritePixels(new System.Windows.Int32Rect(0, 0, tbd.PixelWidth, tbd.PixelHeight), buffer, tbd.Stride, 0);
                return true;
            }

            return false;
        }
        public WriteableBitmap ResultImage
        {
            get { return _ResultImage; }
        }
    }
}
