/*
 * Describes the stage an import has reached for a database file record, along with optional data
 * specific to that stage. The two-argument constructor passes null for that data. Each property
 * has a private setter, so it can be set only during construction.
 */
using System;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.TaltaNia.AssetWatcherService
{
  public enum ImportFileStage
  {
    CheckingChanges, Adding, Updating, Finished, DetectingScenes, SceneDetectionFinished
  }

  public class ImportFileStatusEventArgs : EventArgs
  {
    public ImportFileStatusEventArgs(ImportFileStage stage, DbFileRecord rec) : 
      this(stage, rec, null)
    {
    }
    public ImportFileStatusEventArgs(ImportFileStage stage, DbFileRecord rec, object data)
    {
      Stage = stage;
      Record = rec;
      Data = data;
    }

    public ImportFileStage Stage
    {
      get;
      private set;
    }

    public DbFileRecord Record
    {
      get;
      private set;
    }

    /// <summary>
    /// stage specific data
    /// </summary>
    public object Data
    {
      get;
      private set;
    }
  }
}
