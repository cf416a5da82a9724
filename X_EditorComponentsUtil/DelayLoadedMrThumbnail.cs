/*
 * Displays a thumbnail that is fetched asynchronously, optionally first at a 64-pixel low-quality
 * size and then at the requested size. CreateImageSource cancels earlier requests, issues new ones
 * through the source's own GetImage or the shared thumbnail cache, and returns whatever can be
 * shown at once: the finished bitmap, a default, a failure image or a progress image. The cache
 * side calls Create with raw pixels, and only requests still recorded as latest, or ones that
 * completed synchronously, become a bitmap on the UI dispatcher. Error state changes switch to the
 * failure image unless the request was cancelled. With EnableBitmapCache set, WriteableBitmaps are
 * recycled through a static pool.
 */
#region IMPORTS
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;
#endregion

namespace Braveren.NGStudio.EditorComponents.Util
{
    /// <summary>Thumbnail (multi-res) display class.
    /// Specifics:<br/>
    /// - Thumbnail image size can be specified using dependency properties<br/>
    /// </summary>
    public class DelayLoadedMrThumbnail : DelayLoadedImage, ICacheDataTarget
    {
        /// <summary>ThumbnailWidthProperty dependency property.</summary>
        public static readonly DependencyProperty ThumbnailWidthProperty =
            DependencyProperty.Register("ThumbnailWidth", typeof(int), typeof(DelayLoadedMrThumbnail),
            new PropertyMetadata(SMALL_THUMB_SIZE));
        
        /// <summary>ThumbnailHeightProperty dependency property.</summary>
        public static readonly DependencyProperty ThumbnailHeightProperty =
            DependencyProperty.Register("ThumbnailHeight", typeof(int), typeof(DelayLoadedMrThumbnail),
            new PropertyMetadata(SMALL_THUMB_SIZE));

        /// <summary>EnableBitmapCacheProperty dependency property.</summary>
        public static readonly DependencyProperty EnableBitmapCacheProperty =
            DependencyProperty.Register("EnableBitmapCache", typeof(bool), typeof(DelayLoadedMrThumbnail),
            new PropertyMetadata(false));


        /// <summary>
        /// Limit on pooled bitmaps created; RestrictLiveBitmapCount trims the pool when a new
        /// allocation pushes the count past it.
        /// </summary>
        private const int MAX_BITMAP_COUNT = 200;
        /// <summary>
        /// Edge length of the low-quality thumbnail and the smallest ThumbnailWidth that
        /// CreateImageSource keeps; also the default for both size properties.
        /// </summary>
        private const int SMALL_THUMB_SIZE = 64;
        
        /// <summary>Gets/sets the Thumbnail Width that will be requested for the image.</summary>
        public int ThumbnailWidth
        {
            get { return (int)GetValue(ThumbnailWidthProperty); }
            set { SetValue(ThumbnailWidthProperty, value); }
        }

        /// <summary>Gets/sets the Thumbnail Height that's used for the image.</summary>
        public int ThumbnailHeight
        {
            get { return (int)GetValue(ThumbnailHeightProperty); }
            set { SetValue(ThumbnailHeightProperty, value); }
        }

        /// <summary>
        /// Enables reuse of Bitmap memory.
        /// </summary>
        public bool EnableBitmapCache
        {
            get { return (bool)GetValue(EnableBitmapCacheProperty); }
            set { SetValue(EnableBitmapCacheProperty, value); }
        }

        // Used to lock requests (_latestRequest and _latestLowResRequest in particular)
        private object _asyncRequestLock = new object();

        /// <summary>
        /// Shared thumbnail cache used when the image source is not an IImageSource.
        /// </summary>
        private static ICache _thumbnailCache;

        /// <summary>
        /// Bitmap most recently built by CreateBitmap; with EnableBitmapCache set it is a pooled
        /// WriteableBitmap that FreeBitmapSource hands back to the pool.
        /// </summary>
        private BitmapSource _bitmapSource;
        // Used to determine which request is the final one (so that we don't set a low-res image source if we then turn around and load the hi-res image).
        // Also this is used to notify the thumbnail load that the fetch failed (by setting this to null);
        private ICacheRequest _latestRequest;
        // Used to flush the low-res image source if a low-res image is requested too soon.
        private ICacheRequest _latestLowResRequest;

        /// <summary>
        /// Default image from the last CreateImageSource call; when not null it is shown on failure
        /// instead of LoadFailedImageSource.
        /// </summary>
        private ImageSource _delayLoadDefault;
        /// <summary>
        /// Requests that were still in progress when issued; CancelPendingRequests cancels and
        /// forgets them.
        /// </summary>
        private List<ICacheRequest> _pendingRequests = new List<ICacheRequest>();

        #region Bitmap Draw Cache
        /// <summary>
        /// Released WriteableBitmaps grouped by square edge length and pixel format, shared across
        /// all instances.
        /// </summary>
        private static Dictionary<BitmapKey, List<WriteableBitmap>> _bitmapPool = new Dictionary<BitmapKey, List<WriteableBitmap>>();
        /// <summary>
        /// Bitmaps allocated for the pool, minus those trimmed by RestrictLiveBitmapCount.
        /// </summary>
        private static int _bitmapCount;
        /// <summary>
        /// Bitmaps currently waiting in the pool for reuse.
        /// </summary>
        private static int _freedBitmapCount;
        #endregion

        static DelayLoadedMrThumbnail()
        {
            // A FlushCache event empties the shared pool.
            _thumbnailCache = Caches.ThumbnailCache;
            PublicEvent.Attach<FlushCache>(OnFlushCache);
        }

        /// <summary>CreationHints</summary>
        public CacheItemCreationHints CreationHints => CacheItemCreationHints.WritePixels;

        /// <summary>NotifyNewRequest</summary>
        public bool NotifyNewRequest(ICacheRequest request)
        {
            // Accepts every new request.
            return true;
        }

        /// <summary>Request State Change Callback</summary>
        public void OnRequestStateChanged(object sender, CacheRequestStateEventArgs args)
        {
            // Only the Error state is handled. A boolean AsyncState of true marks the error as a
            // cancellation and leaves the image alone; otherwise the failure image is set through
            // the dispatcher so that it runs on the UI thread.
            ICacheRequest request = sender as ICacheRequest;
            if (request.State == CacheRequestState.Error)
            {
                bool bWasCancelled = false;
                if (request.AsyncState != null)
                {
                    bWasCancelled = (bool)request.AsyncState;
                }
                // fail load only if this is not a cancellation
                if (!bWasCancelled)
                {
                    Dispatcher.BeginInvoke(
                        System.Windows.Threading.DispatcherPriority.Normal,
                        new System.Action(this.SetFailedImage));
                }
            }
        }

        /// <summary>
        /// Releases the current bitmap and shows the caller's default image, or the failure image
        /// when there is none, with aspect 0, then notifies derived classes.
        /// </summary>
        public void SetFailedImage()
        {
            FreeCurrentSource();
            SetFinalImageSourceAndAspect(_delayLoadDefault == null ? LoadFailedImageSource : _delayLoadDefault, 0.0); 
            OnThumbnailLoadFailed();
        }

        /// <summary>
        /// Also returns the bitmap to the pool when pooling is on.
        /// </summary>
        protected override void FreeCurrentSource()
        {
            base.FreeCurrentSource();
            FreeBitmapSource();
        }

        /// <summary>Called when thumbnail failed to load.</summary>
        protected virtual void OnThumbnailLoadFailed()
        {
        }

        /// <summary>Creates Thumbnail from Byte data</summary>
        public bool Create(ICacheRequest request, byte[] pixels, object bufferDesc)
        {
            // Declines byte-array pixel data; only the pointer overload below builds a thumbnail.
            return false;
        }

        /// <summary>Create Thumbnail</summary>
        public bool Create(ICacheRequest request, IntPtr pixels, object bufferDesc)
        {
            // Rejects a late result from a request that has since been replaced or cancelled,
            // unless it completed synchronously inside GetImage.
            lock (_asyncRequestLock)
            {
                if (!request.CompletedSynchronously && request != _latestRequest && request != _latestLowResRequest)
                {
                    return false;
                }
                // Clear this low-res request so that we can't get back the low res image after we already have the final image.
                if (request == _latestRequest)
                    _latestLowResRequest = null;
            }

            // The buffer description supplies the pixel size, bit depth, stride and buffer length
            // of the raw pixels.
            ThumbnailBufferDescription desc = bufferDesc as ThumbnailBufferDescription;

            // If we are on the UI dispatcher, create the bitmap immediately
            if (CheckAccess())
            {
                CreateBitmap(desc, pixels, request);
            }
            // Otherwise, hop to the UI dispatcher to create the bitmap
            else
            {
                // Invoke is synchronous at Send priority, so the pixel pointer has been used
                // before Create returns to its caller.
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Send, new Action<ThumbnailBufferDescription, IntPtr, ICacheRequest>(CreateBitmap),desc, pixels, request);
            }

            return true;
        }

        /// <summary>
        /// The currency check is repeated because the request may have been replaced while the call
        /// waited for the dispatcher.
        /// </summary>
        private void CreateBitmap(ThumbnailBufferDescription desc, IntPtr pixels, ICacheRequest request)
        {
            if (!request.CompletedSynchronously && request != _latestRequest && request != _latestLowResRequest)
            {
                return;
            }

            // 24 and 32 bits per pixel map to Bgr24 and Bgr32; any other depth leaves
            // PixelFormats.Default.
            PixelFormat format = PixelFormats.Default;
            switch (desc.BitsPerPixel)
            {
                case 24:
                    format = PixelFormats.Bgr24;
                    break;
                case 32:
                    format = PixelFormats.Bgr32;
                    break;
            }
            int width = desc.PixelWidth;
            int height = desc.PixelHeight;

            if (width > 0 && height > 0)
            {
                // The pooled path reuses the current bitmap if size and format match; otherwise it
                // releases that bitmap and takes a square one of the larger side, then overwrites
                // only the width-by-height region. For example, 120×80 pixels go into a 120×120
                // bitmap.
                if (EnableBitmapCache)
                {
                    if (!SourceMatches(_bitmapSource, width, height, format))
                    {
                        FreeBitmapSource();
                        _bitmapSource = GetBitmapOfSize(width, height, format);
                    }

                    ((WriteableBitmap)_bitmapSource).WritePixels(new Int32Rect(0, 0, width, height), pixels, desc.BufferSize, desc.Stride);
                }
                else
                {
                    // The unpooled path builds a new 96-DPI bitmap from the pixels and freezes it.
                    _bitmapSource = BitmapSource.Create(
                       width,
                       height,
                       96,
                       96,
                       format,
                       null,
                       pixels,
                       desc.BufferSize,
                       desc.Stride);
                    _bitmapSource.Freeze();                    
                }

                Size sourceSize = SourceSize;
                // SourceSize is set only when the new pixel size differs from the current one.
                if (!DoubleUtil.AreClose(sourceSize.Width, width) || !DoubleUtil.AreClose(sourceSize.Height, height))
                {
                    SourceSize = new Size(width, height);
                }
            }
            else
            {
                // A zero or negative dimension clears the bitmap and SourceSize, so null becomes
                // the final image source.
                FreeBitmapSource();
                _bitmapSource = null;
                SourceSize = Size.Empty;
            }

            SetFinalImageSourceAndAspect(_bitmapSource, 0);

            // Requests flagged KeepAlive are disposed on a thread-pool thread once their pixels
            // have been used.
            if (request.KeepAlive)
            {
                System.Threading.ThreadPool.QueueUserWorkItem(delegate(object o) { ((ICacheRequest)o).DisposeRequest(); }, request);
            }

            OnThumbnailLoaded(_bitmapSource);
        }

        /// <summary>Called BitmapSource has loaded</summary>
        protected virtual void OnThumbnailLoaded(BitmapSource bitmapSource)
        {
        }

        /// <summary>
        /// Derived classes return false to skip the 64-pixel low-quality first pass.
        /// </summary>
        protected virtual bool UseLowQualityThumb()
        {
            return true;
        }

        protected override ImageSource CreateImageSource(object imgSrc, DelayImageLoadOptions loadOptions, ImageSource delayLoadDefault)
        {
            IImageSource source = imgSrc as IImageSource;
            _delayLoadDefault = delayLoadDefault;

            // Reload keeps the current bitmap on screen while loading; other options start
            // from nothing.
            ImageSource newImgSource = loadOptions == DelayImageLoadOptions.Reload ? _bitmapSource : null;

            bool useLowQualityThumb = UseLowQualityThumb();
            bool bupgradeLowResToHiRes = true;
            ICacheRequest request = null;

            if (source != null)
            {
                // Cancelling earlier requests first makes Create ignore their results.
                CancelPendingRequests();
                ImageParameters imgParam = new ImageParameters();

                // A width below 64 is raised to 64 by 64 on the control itself, and at that size
                // the low-quality result is final. For example, ThumbnailWidth 32 with low quality
                // on gives a single 64×64 low-quality request.
                if (ThumbnailWidth < SMALL_THUMB_SIZE)
                {
                    ThumbnailWidth = SMALL_THUMB_SIZE;
                    ThumbnailHeight = SMALL_THUMB_SIZE;
                    // if we are loading small thumbnail, the low quality one is enough
                    if (useLowQualityThumb)
                    {
                        bupgradeLowResToHiRes = false;
                    }
                }

                // if we are loading large thumbnail, we dont need to load a lowest quality first
                if (loadOptions == DelayImageLoadOptions.Reload && ThumbnailWidth > SMALL_THUMB_SIZE)
                {
                    useLowQualityThumb = false;
                }
                // Because a small width was raised to exactly 64, the Reload rule above cannot
                // switch off the low-quality pass when it is the only pass, so at least one
                // request is made.
                if (useLowQualityThumb)
                {
                    imgParam.Width = SMALL_THUMB_SIZE;
                    imgParam.Height = SMALL_THUMB_SIZE;
                    lock (_asyncRequestLock)
                    {
                        _latestLowResRequest = null;
                        _latestRequest = null;

                        // WillBeReplaced marks the low-res request as a placeholder whenever a
                        // full-size request follows.
                        ThumbnailRequestOptions requestOptions = ThumbnailRequestOptions.AllowDisplayResolutionFallback | ThumbnailRequestOptions.LowQuality;
                        if (bupgradeLowResToHiRes)
                        {
                            requestOptions |= ThumbnailRequestOptions.WillBeReplaced;
                        }

                        // provide way to override the options for derived classes.
                        SetImageParametersOverride(ref imgParam, ref requestOptions);

                        _latestLowResRequest = source.GetImage(this, imgParam, requestOptions, bupgradeLowResToHiRes);
                        request = _latestLowResRequest;
                        if (_latestLowResRequest != null)
                        {
                            _latestLowResRequest.StateChanged += OnRequestStateChanged;
                        }
                    }

                    // Add request to pending list.
                    if (_latestLowResRequest != null && _latestLowResRequest.State != CacheRequestState.Complete && _latestLowResRequest.State != CacheRequestState.Error)
                    {
                        AddPendingRequest(_latestLowResRequest);
                    }
                }

                if (bupgradeLowResToHiRes)
                {
                    // The full-size request uses the control's ThumbnailWidth and ThumbnailHeight,
                    // which may have just been raised to 64.
                    imgParam.Width = (uint)ThumbnailWidth;
                    imgParam.Height = (uint)ThumbnailHeight;

                    ThumbnailRequestOptions opts = ThumbnailRequestOptions.AllowDisplayResolutionFallback | ThumbnailRequestOptions.InvalidateOnModified;

                    // provide way to override the options for derived classes.
                    SetImageParametersOverride(ref imgParam, ref opts);

                    lock (_asyncRequestLock)
                    {
                        _latestRequest = source.GetImage(this, imgParam, opts, false);
                        if (_latestRequest != null)
                        {
                            _latestRequest.StateChanged += OnRequestStateChanged;
                        }
                    }

                    // Add request to pending list.
                    if (_latestRequest != null && _latestRequest.State != CacheRequestState.Complete && _latestRequest.State != CacheRequestState.Error)
                    {
                        AddPendingRequest(_latestRequest);
                    }
                }
            }
            else
            {
                CancelPendingRequests();
                lock (_asyncRequestLock)
                {
                    // Sources that are not an IImageSource make one request through the shared
                    // cache at the control's thumbnail size, with no low-res pass.
                    _latestRequest = _thumbnailCache.RequestDataAsync(imgSrc, this, new ThumbnailProperties(ThumbnailWidth, ThumbnailHeight));
                    if (_latestRequest != null && _latestRequest.State != CacheRequestState.Error)
                    {
                        _latestRequest.StateChanged += OnRequestStateChanged;
                    }
                }

                // Add request to pending list.
                if (_latestRequest != null && _latestRequest.State != CacheRequestState.Complete && _latestRequest.State != CacheRequestState.Error)
                {
                    AddPendingRequest(_latestRequest);
                }
            }

            // The full-size request decides success, or the low-res one when it is the only pass.
            // Create may already have run synchronously inside GetImage, in which case
            // _bitmapSource holds the result and is returned; a low-res request that completed
            // synchronously likewise shows its bitmap while the full-size one loads.
            ICacheRequest decidingRequest = bupgradeLowResToHiRes ? _latestRequest : _latestLowResRequest;
            if (decidingRequest == null || decidingRequest.State == CacheRequestState.Error)
            {
                FreeCurrentSource();
                newImgSource = _delayLoadDefault == null ? LoadFailedImageSource : _delayLoadDefault;
                OnThumbnailLoadFailed();
            }
            else if (bupgradeLowResToHiRes && _latestRequest.State == CacheRequestState.Complete)
            {
                newImgSource = _bitmapSource;
            }
            else if (request != null && request.State == CacheRequestState.Complete)
            {
                newImgSource = _bitmapSource;
            }

            // With nothing to show yet, any previous bitmap is released and the progress image
            // stays until Create delivers pixels.
            if (newImgSource == null)
            {
                FreeCurrentSource();
                newImgSource = LoadProgressImageSource;
            }
            return newImgSource;
        }

        protected virtual void SetImageParametersOverride(ref ImageParameters imgParam, ref ThumbnailRequestOptions requestOptions)
        {
        }

        private void AddPendingRequest(ICacheRequest request)
        {
            _pendingRequests.Add(request);
        }

        /// <summary>
        /// Clearing both latest-request fields makes Create and CreateBitmap drop any result still
        /// arriving from the old requests.
        /// </summary>
        protected void CancelPendingRequests()
        {
            _latestLowResRequest = null;
            _latestRequest = null;

            foreach (ICacheRequest request in _pendingRequests)
            {
                request.Cancel();
            }
            _pendingRequests.Clear();
        }

        private void FreeBitmapSource()
        {
            if (_bitmapSource != null)
            {
                if (EnableBitmapCache)
                {
                    FreeBitmap(_bitmapSource as WriteableBitmap);
                }

                _bitmapSource = null;
            }
        }

        private void FreeBitmap(WriteableBitmap bitmap)
        {
            // Pool keys are square: a 120×80 bitmap is filed under 120×120 in its format, matching
            // how GetBitmapOfSize allocates.
            int key = Math.Max(bitmap.PixelWidth, bitmap.PixelHeight);
            BitmapKey bitmapKey;
            bitmapKey.Width = key;
            bitmapKey.Height = key;
            bitmapKey.Format = bitmap.Format;

            List<WriteableBitmap> bitmaps = null;
            if (!_bitmapPool.TryGetValue(bitmapKey, out bitmaps))
            {
                bitmaps = new List<WriteableBitmap>();
                _bitmapPool.Add(bitmapKey, bitmaps);
            }

            bitmaps.Add(bitmap);
            _freedBitmapCount++;
        }

        /// <summary>
        /// Compares layout Width and Height with the pixel size; the two agree for these 96-DPI
        /// bitmaps. Pooled bitmaps are square, so a non-square size never matches, and the bitmap
        /// is released and then taken back from the end of its pool list.
        /// </summary>
        private bool SourceMatches(BitmapSource source, int width, int height, PixelFormat format)
        {
            return (source != null &&
                    source.Width == width &&
                    source.Height == height &&
                    source.Format == format);
        }

        /// <summary>
        /// Takes the most recently freed bitmap of the same square size and format, or allocates a
        /// new one and then trims the pool if the total now exceeds 200.
        /// </summary>
        private WriteableBitmap GetBitmapOfSize(int width, int height, PixelFormat format)
        {
            int key = Math.Max(width, height);
            BitmapKey bitmapKey;
            bitmapKey.Width = key;
            bitmapKey.Height = key;
            bitmapKey.Format = format;
            WriteableBitmap result = null;

            List<WriteableBitmap> bitmaps = null;
            if (!_bitmapPool.TryGetValue(bitmapKey, out bitmaps) || bitmaps.Count == 0)
            {
                result = new WriteableBitmap(key, key, 96, 96, format, null);
                _bitmapCount++;
                RestrictLiveBitmapCount();
            }
            else
            {
                result = bitmaps.Last<WriteableBitmap>();
                bitmaps.RemoveAt(bitmaps.Count - 1);
                _freedBitmapCount--;
            }

            return result;
        }

        private void RestrictLiveBitmapCount()
        {
            // Each pass removes the oldest pooled bitmap from every non-empty list; for example,
            // with 202 allocated and three lists holding one each, one pass brings the count to
            // 199. A pass that removes nothing ends the loop, so bitmaps in use can keep the count
            // above the limit.
            while (_bitmapCount > MAX_BITMAP_COUNT)
            {
                int beforeCount = _bitmapCount;

                // get rid of some bitmaps lying around unused to get us back under our counts
                foreach (var pair in _bitmapPool)
                {
                    if (pair.Value != null && pair.Value.Count > 0)
                    {
                        pair.Value.RemoveAt(0);
                        _bitmapCount--;
                        _freedBitmapCount--;
                    }
                }

                // we werent able to lose anymore, break out.
                if (beforeCount == _bitmapCount)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Drops every pooled bitmap; the bitmaps instances are currently showing are not touched.
        /// </summary>
        private static void OnFlushCache(object hint)
        {
            _bitmapPool.Clear();
        }

        [DllImport("gdi32.dll")]
        public static extern int DeleteObject(IntPtr hObject);
    }
}
