/*
 * Carries one activity notification from a watcher: the watcher that raised it, the kind of
 * activity, an error code and a description of the asset involved. All values are set in the
 * constructors and exposed through read-only properties.
 */
using System;

namespace Braveren.TaltaNia.AssetWatcherService
{
  public enum AssetWatcherActivity
  {
    ProcessingAsset,
    AssetAdded,
    AssetRemoved,
    AssetUpdated,
    WatcherStarted,
    InitialUpdateCompleted
  }

  public enum AssetWatcherError
  {
    None, RootPathsMissing 
  }

  public class AssetWatcherActivityEventArgs : EventArgs
  {
    private IAssetWatcher _watcher;
    private AssetWatcherActivity _activity;
    private string _description;
    private AssetWatcherError _error;

    /// <summary>
    /// Leaves Error at AssetWatcherError.None, because None is the enum's zero value and the field
    /// keeps its default.
    /// </summary>
    public AssetWatcherActivityEventArgs(IAssetWatcher source, AssetWatcherActivity activity, string description)
    {
      _watcher = source;
      _activity = activity;
      _description = description;
    }

    /// <summary>
    /// Chains to the three-argument constructor first and then stores the error code, so only the
    /// error differs.
    /// </summary>
    public AssetWatcherActivityEventArgs(IAssetWatcher source, 
      AssetWatcherActivity activity, AssetWatcherError error, string description)
      : this(source, activity, description)
    {
      _error = error;
    }

    public IAssetWatcher Source
    {
      get { return _watcher; }
    }

    public AssetWatcherActivity Activity
    {
      get { return _activity; }
    }

    public AssetWatcherError Error
    {
      get { return _error; }
    }

    public string AssetDescription
    {
      get { return _description; }
    }
  }
}
