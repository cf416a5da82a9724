// Stand-in for the native media engine, which is outside this code: what its thumbnail cache
// tells of its work. Every request completes when it is made and nothing is kept, so the cache
// is always idle and keeps no requests.
using Braveren.AppFramework.Caches;

namespace EngineStandIn
{
    public partial class ThumbnailCache : IThumbnailCacheState
    {
        public bool IsIdle { get { return true; } }

        public int MemCacheKeepRequestsCount { get { return 0; } }
    }
}
