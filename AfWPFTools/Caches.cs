namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// The caches the controls read from. The thumbnail cache is the ICache that an extender
    /// publishes; null until one is published.
    /// </summary>
    public static class Caches
    {
        public static ICache ThumbnailCache
        {
            get { return PublicInterface.Get<ICache>(); }
        }
    }
}
