namespace Braveren.TaltaNia.AssetWatcherService
{
  /// <summary>
  /// An effect watcher waits for a stretch of quiet time before reacting, so a burst of file
  /// changes triggers one update instead of many.
  /// </summary>
  public interface IEffectWatcher : IAssetWatcher
  {
    /// <summary>
    /// Suspends the watcher holdoff requirement
    /// 
    /// The watcher holds off until \e QuietTimeInMilliseconds of inactivity 
    /// have elepased so as not to thrash when files come in disjointed manner.
    /// 
    /// Sometimes, however, the users might actually want to force an update,
    /// so such a API is provided to force an effect update
    /// </summary>
    void SuspendWatcherHoldoff(uint suspensionTimeInMilliseconds);
  }
}
