using System;

namespace Braveren.AppFramework
{
    /// <summary>
    /// A cache that produces data (thumbnails) for a key on request and hands it to the request's
    /// ICacheDataTarget.
    /// </summary>
    public interface ICache
    {
        /// <summary>
        /// Looks the key up and/or produces its data, as the options say. The returned request
        /// reports completion through its State; properties describe the wanted data.
        /// </summary>
        ICacheRequest RequestDataAsync(object key, ICacheDataTarget target, object properties,
            CacheRequestPriority priority, CacheOptions options, object state);

        ICacheRequest RequestDataAsync(object key, ICacheDataTarget target, object properties);

        /// <summary>
        /// Drops everything the cache holds.
        /// </summary>
        void Clear();
    }

    public enum CacheRequestPriority
    {
        Background,
        Normal,
        Visible
    }

    [Flags]
    public enum CacheOptions
    {
        None = 0x00,
        LookupCache = 0x01,
        ProduceIfNecessary = 0x02
    }

    /// <summary>
    /// The thumbnail size a thumbnail request asks for.
    /// </summary>
    public class ThumbnailProperties
    {
        public ThumbnailProperties(int width, int height)
            : this(width, height, false)
        {
        }

        public ThumbnailProperties(int width, int height, bool keepAspectRatio)
        {
            Width = width;
            Height = height;
            KeepAspectRatio = keepAspectRatio;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public bool KeepAspectRatio { get; private set; }
    }

    /// <summary>
    /// Describes the pixel buffer a thumbnail is delivered in.
    /// </summary>
    public class ThumbnailBufferDescription
    {
        public int PixelWidth { get; set; }
        public int PixelHeight { get; set; }
        public int BitsPerPixel { get; set; }
        public int Stride { get; set; }
        public int BufferSize { get; set; }
    }
}
