/*
 * Lists the database operations a watcher relies on. It reports whether the database is running
 * and raises an event when it starts. It finds records by key pattern or record id, lists
 * sub-objects, and adds, updates or removes records. It also holds the conflict callback.
 */
using System;
using System.Collections.Generic;

namespace Braveren.TaltaNia.AssetWatcherService
{
  public interface IAssetWatcherDBAccess 
  {
    event EventHandler DbStarted;

    bool IsDbRunning
    {
      get;
    }

    AssetWatcherConflictCallback ConflictCallback
    {
      get;
      set;
    }

    void Shutdown();

    int GetDbMatchCount(AssetDb.DbRecordKeyPattern key);

    AssetDb.IDbObject GetDbObject(AssetDb.DbRecordKeyPattern key);

    AssetDb.IDbObject GetDbObject(uint recordId);

    IEnumerable<AssetDb.IDbObject> GetDbObjects(AssetDb.DbRecordKeyPattern key);

    IEnumerable<AssetDb.IDbObject> GetSubDbObjects(AssetDb.IDbObject superDbObject);

    void RemoveRecord(uint recordId);

    void RemoveRecord(AssetDb.DbRecordKeyPattern key);

    void RemoveRecords(string query);

    void AddRecord(AssetDb.DbRecord record);

    void UpdateRecord(AssetDb.DbRecord record);
  }
}
