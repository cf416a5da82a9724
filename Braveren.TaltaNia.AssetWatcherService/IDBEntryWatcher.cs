/*
 * Extends an asset watcher with one call that updates database record status.
 */
namespace Braveren.TaltaNia.AssetWatcherService
{
  public interface IDbEntryWatcher : IAssetWatcher
  {
    void UpdateDbRecordStatus();
  }
}
