/*
 * Manages a set of asset watchers. Watchers can be added, counted, enumerated, found by name, and
 * removed either by reference or by index. The whole set can be started in a startup mode, stopped
 * or shut down, and watcher activity is exposed through the WatcherActivity event.
 */
using System;
using System.Collections.Generic;
using Braveren.AppFramework;

namespace Braveren.TaltaNia.AssetWatcherService
{
  public enum AssetWatcherStartupMode
  {
    Normal, ForceRebuild
  }

  public interface IAssetWatcherService : IPublicInterface
  {
    event EventHandler<AssetWatcherActivityEventArgs> WatcherActivity;

    AssetWatcherConflictCallback ConflictCallback
    {
      get;
      set;
    }

    void Clear();

    void AddWatcher(IAssetWatcher watcher);

    /// <summary>
    /// get number of watchers
    /// </summary>
    /// <returns>number of watchers</returns>
    int WatcherCount();

    IEnumerable<IAssetWatcher> Watchers
    {
      get;
    }

    bool RemoveWatcher(IAssetWatcher watcher);
    bool RemoveWatcher(int index);

    bool Start();

    bool Start(AssetWatcherStartupMode mode);

    bool Stop();

    void Shutdown();

    bool IsRunning
    {
      get;
    }

    IAssetWatcher GetWatcherByName(string name);
  }
}
