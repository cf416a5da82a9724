/*
 * Defines a watcher that is connected to a database access object, then started in a startup mode,
 * stopped, shut down or removed, and that reports its progress through the Activity event.
 */
using System;

namespace Braveren.TaltaNia.AssetWatcherService
{
  public delegate ConflictResolution AssetWatcherConflictCallback(
    IAssetDbImport importer, AssetDb.DbRecord record, string propertyName,
    object externalValue, object storedDbValue);

  /// <summary>
  /// ApplyToAll is a separate bit that combines with a choice; for example OverrideDbEntry |
  /// ApplyToAll gives 0x11.
  /// </summary>
  [Flags]
  public enum ConflictResolution
  {
    Unspecified = 0x00,
    OverrideDbEntry = 0x01,
    OverrideExternal = 0x02,
    NoChange = 0x04,
    ApplyToAll = 0x10,
  }

  public interface IAssetWatcher
  {
    event EventHandler<AssetWatcherActivityEventArgs> Activity;

    void Connect(IAssetWatcherDBAccess dbAccess);

    void Start(AssetWatcherStartupMode startupMode);

    void Stop();

    void Shutdown();

    void Remove();

    string Name
    {
      get;set;
    }
  }
}
