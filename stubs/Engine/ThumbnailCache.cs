// Stand-in for the native media engine, which is outside this code: its thumbnail cache, which
// renders the thumbnails. The stand-in renders no pixels: every request completes at once as
// failed (no data), its target gets nothing, and the cache holds nothing to clear. Nothing is kept,
// so the cache is always idle and keeps no requests.
using System;
using System.Threading;
using Braveren.AppFramework;
using Braveren.AppFramework.Caches;

namespace EngineStandIn
{
    public class ThumbnailCache : ICache, IThumbnailCacheState
    {
        private int _lastRequestId;

        public ICacheRequest RequestDataAsync(object key, ICacheDataTarget target, object properties,
            CacheRequestPriority priority, CacheOptions options, object state)
        {
            return new NoDataRequest((uint)Interlocked.Increment(ref _lastRequestId), state);
        }

        public ICacheRequest RequestDataAsync(object key, ICacheDataTarget target, object properties)
        {
            return RequestDataAsync(key, target, properties, CacheRequestPriority.Normal,
                CacheOptions.LookupCache | CacheOptions.ProduceIfNecessary, null);
        }

        public void Clear()
        {
        }

        public bool IsIdle { get { return true; } }

        public int MemCacheKeepRequestsCount { get { return 0; } }

        /// <summary>
        /// A request that has completed, without data, when it is handed out.
        /// </summary>
        private class NoDataRequest : ICacheRequest
        {
            private readonly uint _requestId;
            private readonly object _state;

            public NoDataRequest(uint requestId, object state)
            {
                _requestId = requestId;
                _state = state;
            }

            public uint RequestId { get { return _requestId; } }
            public CacheRequestState State { get { return CacheRequestState.Error; } }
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
