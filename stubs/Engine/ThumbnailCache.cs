// Stand-in for the native media engine, which is outside this code: its thumbnail cache, which
// renders the thumbnails. It makes the thumbnail of a picture (a picture record, or a picture file
// named by its path) from its file with System.Drawing, scaled to fit the size asked for (no size:
// the picture's own; keeping the picture's aspect unless told otherwise), as 32-bit BGR pixels,
// and keeps the thumbnails it made until Clear. Library items and timeline clips hand out their
// record's picture from here. It decodes no video or sound: a request for other media fails. A request is
// answered at once: the target gets the pixels (a pointer to them) before the request is handed
// out, and the request is complete, or failed.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading;
using Braveren.AppFramework;
using Braveren.AppFramework.Caches;
using Braveren.TaltaNia.AssetDb;

namespace EngineStandIn
{
    public class ThumbnailCache : ICache, IThumbnailCacheState
    {
        /// <summary>
        /// A thumbnail made: its pixels and how they lie.
        /// </summary>
        private class Thumbnail
        {
            public byte[] Pixels;
            public ThumbnailBufferDescription Description;
        }

        private readonly Dictionary<string, Thumbnail> _thumbnails = new Dictionary<string, Thumbnail>();

        /// <summary>
        /// System.Drawing (libgdiplus under Mono) draws one picture at a time: the thumbnail
        /// creator's thread and the screens ask at once.
        /// </summary>
        private static readonly object Drawing = new object();
        private int _lastRequestId;

        /// <summary>
        /// The thumbnail of the key (a record or a file path) of the size in the properties
        /// (ThumbnailProperties).
        /// </summary>
        public ICacheRequest RequestDataAsync(object key, ICacheDataTarget target, object properties,
            CacheRequestPriority priority, CacheOptions options, object state)
        {
            ThumbnailProperties size = properties as ThumbnailProperties;
            string path = key as string;
            DbRecord record = key as DbRecord;
            if (record != null)
                return RequestThumbnail(record, target, size.Width, size.Height, size.KeepAspectRatio, (options & CacheOptions.ProduceIfNecessary) == 0, state);
            return Answer(path == null || size == null ? null : Get(path + "|" + size.Width + "x" + size.Height + size.KeepAspectRatio,
                (options & CacheOptions.ProduceIfNecessary) == 0, () => Make(path, size.Width, size.Height, size.KeepAspectRatio)), target, state);
        }

        public ICacheRequest RequestDataAsync(object key, ICacheDataTarget target, object properties)
        {
            return RequestDataAsync(key, target, properties, CacheRequestPriority.Normal,
                CacheOptions.LookupCache | CacheOptions.ProduceIfNecessary, null);
        }

        /// <summary>
        /// The thumbnail of a picture record's file (of the file as the record last saw it); when
        /// cachedOnly, only a thumbnail made before.
        /// </summary>
        internal ICacheRequest RequestThumbnail(DbRecord record, ICacheDataTarget target, int width, int height, bool keepAspect, bool cachedOnly, object state)
        {
            DbFileRecord file = record as DbFileRecord;
            bool isPicture = file != null && record.AssetType == PublicInterface.Get<IAssetTypeRegistry>().GetTypeIdByName("Picture");
            string key = record.Guid + "|" + record.ModificationTime.Ticks + "|" + width + "x" + height + keepAspect;
            return Answer(isPicture ? Get(key, cachedOnly, () => Make(file.FullPath, width, height, keepAspect)) : null, target, state);
        }

        public void Clear()
        {
            lock (_thumbnails)
                _thumbnails.Clear();
        }

        /// <summary>
        /// Every request is answered when it is made.
        /// </summary>
        public bool IsIdle { get { return true; } }

        public int MemCacheKeepRequestsCount
        {
            get { lock (_thumbnails) return _thumbnails.Count; }
        }

        private Thumbnail Get(string key, bool cachedOnly, Func<Thumbnail> make)
        {
            Thumbnail thumbnail;
            lock (_thumbnails)
                if (_thumbnails.TryGetValue(key, out thumbnail) || cachedOnly)
                    return thumbnail;
            lock (Drawing)
                thumbnail = make();
            if (thumbnail != null)
                lock (_thumbnails)
                    _thumbnails[key] = thumbnail;
            return thumbnail;
        }

        /// <summary>
        /// The picture of the file scaled into width x height (no size: its own); null when it can't
        /// be read.
        /// </summary>
        private static Thumbnail Make(string path, int width, int height, bool keepAspect)
        {
            try
            {
                using (Image picture = Image.FromFile(path))
                {
                    if (width <= 0 || height <= 0)
                    {
                        width = picture.Width;
                        height = picture.Height;
                    }
                    else if (keepAspect)
                    {
                        double scale = Math.Min((double)width / picture.Width, (double)height / picture.Height);
                        width = Math.Max(1, (int)Math.Round(picture.Width * scale));
                        height = Math.Max(1, (int)Math.Round(picture.Height * scale));
                    }
                    using (Bitmap scaled = new Bitmap(width, height, PixelFormat.Format32bppRgb))
                    {
                        using (Graphics g = Graphics.FromImage(scaled))
                            g.DrawImage(picture, 0, 0, width, height);
                        BitmapData data = scaled.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppRgb);
                        byte[] pixels = new byte[data.Stride * height];
                        Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
                        scaled.UnlockBits(data);
                        return new Thumbnail
                        {
                            Pixels = pixels,
                            Description = new ThumbnailBufferDescription { PixelWidth = width, PixelHeight = height, BitsPerPixel = 32, Stride = data.Stride, BufferSize = pixels.Length },
                        };
                    }
                }
            }
            catch (Exception e) when (e is OutOfMemoryException || e is ArgumentException || e is System.IO.IOException || e is ExternalException)
            {
                return null;    // no file, or no picture that System.Drawing reads
            }
        }

        /// <summary>
        /// Hands the thumbnail to the target (a failed request when there is none).
        /// </summary>
        private ICacheRequest Answer(Thumbnail thumbnail, ICacheDataTarget target, object state)
        {
            Request request = new Request((uint)Interlocked.Increment(ref _lastRequestId), state);
            if (thumbnail != null && target != null && target.NotifyNewRequest(request))
            {
                GCHandle pinned = GCHandle.Alloc(thumbnail.Pixels, GCHandleType.Pinned);
                try
                {
                    if (target.Create(request, pinned.AddrOfPinnedObject(), thumbnail.Description))
                        request.State = CacheRequestState.Complete;
                }
                finally
                {
                    pinned.Free();
                }
            }
            return request;
        }

        /// <summary>
        /// A request, done when it is handed out.
        /// </summary>
        internal class Request : ICacheRequest
        {
            private readonly uint _requestId;
            private readonly object _state;

            public Request(uint requestId, object state)
            {
                _requestId = requestId;
                _state = state;
                State = CacheRequestState.Error;
            }

            public uint RequestId { get { return _requestId; } }
            public CacheRequestState State { get; set; }
            public event EventHandler<CacheRequestStateEventArgs> StateChanged { add { } remove { } }
            public bool KeepAlive { get; set; }
            public object AsyncState { get { return _state; } }
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }

            public WaitHandle AsyncWaitHandle { get { throw new NotSupportedException(); } }

            /// <summary>
            /// The request is done already: there is nothing to cancel.
            /// </summary>
            public CancelCacheRequestResult Cancel() { return default(CancelCacheRequestResult); }

            public void DisposeRequest()
            {
            }
        }
    }
}
