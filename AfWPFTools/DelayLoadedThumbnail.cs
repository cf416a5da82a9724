/*
 * Shows a thumbnail that a shared thumbnail cache delivers, possibly later and on another thread,
 * with a progress image in the meantime. CreateImageSource starts a new cache request under
 * _asyncRequestLock and records it as _latestRequest. It subscribes to the request's state changes
 * and picks the image to show right away. The pixels then arrive through one of the two Create
 * overloads, as a byte array or a pointer plus a buffer description. Each overload drops results
 * from superseded asynchronous requests, builds a frozen BitmapSource and passes it to
 * SetFinalImageSourceAndAspect. An Error state on the latest request posts SetFailedImage to the
 * dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using System.Diagnostics;

using Braveren.AppFramework.WPF;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// This class uses a cache to service a request for a thumbnail and asynchronously updates its ImageSource
    /// when the cache posts a notify.
    /// </summary>
    public class DelayLoadedThumbnail : DelayLoadedImage, ICacheDataTarget
    {
        /// <summary>
        /// Delegate shape used to post SetFailedImage through Dispatcher.BeginInvoke.
        /// </summary>
        private delegate void NoArgsDelegate();
        public static readonly DependencyProperty ThumbnailWidthProperty;
        public static readonly DependencyProperty ThumbnailHeightProperty;

        /// <summary>
        /// Registers both size properties with a default of 64 pixels and captures the cache once
        /// for the type, so every instance sends its requests to the same cache object.
        /// </summary>
        static DelayLoadedThumbnail()
        {
            ThumbnailWidthProperty = DependencyProperty.Register("ThumbnailWidth",
                typeof(int), typeof(DelayLoadedThumbnail),
                new PropertyMetadata(64,
                    new PropertyChangedCallback(OnThumbnailWidthPropertyChanged)));
            ThumbnailHeightProperty = DependencyProperty.Register("ThumbnailHeight",
                typeof(int), typeof(DelayLoadedThumbnail),
                new PropertyMetadata(64,
                    new PropertyChangedCallback(OnThumbnailHeightPropertyChanged)));

            _thumbnailCache = Braveren.AppFramework.WPF.Caches.ThumbnailCache;
        }

        #region Properties

        /// <summary>
        /// Width passed to the cache inside ThumbnailProperties when CreateImageSource builds a
        /// request; its change callback has an empty body.
        /// </summary>
        public int ThumbnailWidth
        {
            get { return (int)GetValue(ThumbnailWidthProperty); }
            set { SetValue(ThumbnailWidthProperty, value); }
        }
        public int ThumbnailHeight
        {
            get { return (int)GetValue(ThumbnailHeightProperty); }
            set { SetValue(ThumbnailHeightProperty, value); }
        }
        #endregion
        #region Events
        internal static void OnThumbnailWidthPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }
        internal static void OnThumbnailHeightPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion

        #region ICacheDataTarget Interface
        /// <summary>
        /// Always reports PreferDataAsPointer, yet both Create overloads are implemented.
        /// </summary>
        public CacheItemCreationHints CreationHints
        {
            get { return CacheItemCreationHints.PreferDataAsPointer; }
        }
        /// <summary>
        /// Accepts every new request unconditionally.
        /// </summary>
        public bool NotifyNewRequest(ICacheRequest request)
        {
            return true;
        }
        /// <summary>
        /// Only an Error on the request currently held in _latestRequest matters, so errors from
        /// superseded requests are ignored. SetFailedImage is posted through the dispatcher because
        /// it changes the element's image.
        /// </summary>
        public void OnRequestStateChanged(object sender, CacheRequestStateEventArgs args)
        {
            if ((sender as ICacheRequest).State == CacheRequestState.Error && sender == _latestRequest)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new NoArgsDelegate(this.SetFailedImage));
            }
        }
        /// <summary>
        /// Releases the current source and shows LoadFailedImageSource; it is meant to run on the
        /// dispatcher thread.
        /// </summary>
        public void SetFailedImage()
        {
            FreeCurrentSource();
            SetFinalImageSourceAndAspect(LoadFailedImageSource, 0);
        }
        /// <summary>
        /// Byte-array delivery path; the bool result is true on every return path, including when
        /// the pixels are discarded.
        /// </summary>
        public bool Create(ICacheRequest request, byte[] pixels, object bufferDesc)
        {
            ThumbnailBufferDescription desc = bufferDesc as ThumbnailBufferDescription;
            // Monitor locks are reentrant. A request that completes synchronously inside
            // RequestDataAsync can therefore enter here on the same thread while CreateImageSource
            // still holds the lock. That is why CompletedSynchronously bypasses the check against
            // a _latestRequest that is not yet assigned.
            lock (_asyncRequestLock)
            {
                if (!request.CompletedSynchronously && request != _latestRequest)
                {
                    // Stale asynchronous result: its pixels are dropped without replacing the
                    // displayed image.
                    return true;
                }
            }
            PixelFormat format = PixelFormats.Default;
            // Only 24 and 32 bits per pixel map to a format (Bgr24, Bgr32); any other depth keeps
            // PixelFormats.Default.
            switch (desc.BitsPerPixel)
            {
                case 24:
                    format = PixelFormats.Bgr24;
                    break;
                case 32:
                    format = PixelFormats.Bgr32;
                    break;
                default:
                    break;
            }

            // At 96 DPI, one device-independent unit equals one pixel. Freezing makes the bitmap
            // read-only and usable from other threads, so the UI thread can display it wherever it
            // was built.
            _bitmapSource = BitmapSource.Create(desc.PixelWidth, desc.PixelHeight, 96, 96, format,
                null, pixels, desc.Stride);
            _bitmapSource.Freeze();
            SetFinalImageSourceAndAspect(_bitmapSource, 0);

            return true;
        }
        /// <summary>
        /// Pointer delivery path: same staleness check and format mapping, with the buffer length
        /// taken from desc.BufferSize.
        /// </summary>
        public bool Create(ICacheRequest request, System.IntPtr pixels, object bufferDesc)
        {
            ThumbnailBufferDescription desc = bufferDesc as ThumbnailBufferDescription;
            lock (_asyncRequestLock)
            {
                if (!request.CompletedSynchronously && request != _latestRequest)
                {
                    return true;
                }
            }
            PixelFormat format = PixelFormats.Default;
            switch (desc.BitsPerPixel)
            {
                case 24:
                    format = PixelFormats.Bgr24;
                    break;
                case 32:
                    format = PixelFormats.Bgr32;
                    break;
                default:
                    break;
            }
            int srcPixelWidth = desc.PixelWidth;
            int srcPixelHeight = desc.PixelHeight;
            // A zero-sized description produces a null source instead of a bitmap.
            if (srcPixelWidth > 0 && srcPixelHeight > 0)
            {
                int stride = desc.Stride;
                // Rebuilds the pointer from its 64-bit value; the address is unchanged.
                IntPtr srcBufferAddr = new System.IntPtr(pixels.ToInt64());

                _bitmapSource = BitmapSource.Create(srcPixelWidth, srcPixelHeight, 96, 96, format,
                    null, srcBufferAddr, desc.BufferSize, stride);
                _bitmapSource.Freeze();
            }
            else
            {
                _bitmapSource = null;
            }
            SetFinalImageSourceAndAspect(_bitmapSource, 0);
            return true;
        }
        /// <summary>
        /// Issues a fresh request on every call and returns what to show now. On Reload the
        /// previous bitmap is the first candidate. A missing or errored request yields
        /// delayLoadDefault. A Complete request yields _bitmapSource, already filled by a
        /// synchronous Create. Anything still null falls back to LoadProgressImageSource. For
        /// example, a first load still pending returns the progress image, while a pending reload
        /// keeps the old thumbnail.
        /// </summary>
        protected override ImageSource CreateImageSource(object imgSrc, DelayImageLoadOptions loadOptions,
            ImageSource delayLoadDefault)
        {
            ImageSource retVal = (loadOptions == DelayImageLoadOptions.Reload) ? _bitmapSource : null;
            lock (_asyncRequestLock)
            {
                _latestRequest = _thumbnailCache.RequestDataAsync(imgSrc, this,
                    new ThumbnailProperties(ThumbnailWidth, ThumbnailHeight, true),
                    CacheRequestPriority.Visible, CacheOptions.LookupCache |
                    CacheOptions.ProduceIfNecessary, null);

                // Let's assume that the cache option flags produced the right action for the request state.
                if (_latestRequest != null && _latestRequest.State != CacheRequestState.Error)
                {
                    // Subscribes only when the request has not already failed, so later Error
                    // transitions reach OnRequestStateChanged.
                    _latestRequest.StateChanged += new EventHandler<CacheRequestStateEventArgs>(OnRequestStateChanged);
                }
            }
            // Go ahead and add it to the list of live pending requests.
            if (_latestRequest != null && _latestRequest.State != CacheRequestState.Complete && _latestRequest.State != CacheRequestState.Error)
            {
                // Requests still in flight are tracked so that CancelPendingRequests can cancel
                // them together.
                AddPendingRequest(_latestRequest);
            }

            Debug.Assert(_latestRequest != null);
            if (_latestRequest == null || _latestRequest.State == CacheRequestState.Error)
            {
                retVal = delayLoadDefault;
            }
            else if (_latestRequest.State == CacheRequestState.Complete)
            {
                retVal = _bitmapSource;
            }
            if (retVal == null)
            {
                retVal = LoadProgressImageSource;
            }
            return retVal;
        }

        #region Helper Functions
        private void AddPendingRequest(ICacheRequest request)
        {
            _pendingRequests.Add(request);
        }

        /// <summary>
        /// Cancels each tracked request and then empties the list.
        /// </summary>
        private void CancelPendingRequests()
        {
            foreach(ICacheRequest request in _pendingRequests)
            {
                request.Cancel();
            }
            _pendingRequests.Clear();
        }
        #endregion
        #endregion
        /// <summary>
        /// Guards _latestRequest between CreateImageSource and the Create callbacks.
        /// </summary>
        private object _asyncRequestLock = new object();
        /// <summary>
        /// Most recent bitmap built by Create; reused on Reload and on synchronous completion.
        /// </summary>
        private BitmapSource _bitmapSource = null;
        /// <summary>
        /// The only request whose results are displayed; each CreateImageSource call replaces it.
        /// </summary>
        private ICacheRequest _latestRequest = null;
        private List<ICacheRequest> _pendingRequests = new List<ICacheRequest>();
        private static ICache _thumbnailCache;

        [DllImport("gdi32.dll")]
        public static extern int DeleteObject(IntPtr hObject);
    }
}
