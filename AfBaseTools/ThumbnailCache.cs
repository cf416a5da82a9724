namespace Braveren.AppFramework.Caches
{
    /// <summary>
    /// What a thumbnail cache tells of its work: whether a request is still being produced, and
    /// how many answered requests its memory keeps.
    /// </summary>
    public interface IThumbnailCacheState
    {
        bool IsIdle { get; }
        int MemCacheKeepRequestsCount { get; }
    }

    /// <summary>
    /// The state of the published thumbnail cache (the ICache). A cache that does not tell its
    /// state, or none at all, counts as idle and keeping nothing.
    /// </summary>
    public static class ThumbnailCache
    {
        private static IThumbnailCacheState State
        {
            get { return PublicInterface.Get<ICache>() as IThumbnailCacheState; }
        }

        public static bool IsIdle
        {
            get { return State == null || State.IsIdle; }
        }

        public static int MemCacheKeepRequestsCount
        {
            get { return State == null ? 0 : State.MemCacheKeepRequestsCount; }
        }
    }
}
