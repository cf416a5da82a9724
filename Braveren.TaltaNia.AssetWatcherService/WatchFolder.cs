/*
 * Pairs a folder path with its watch options. Equals requires a case-sensitive ordinal path match
 * and identical option flags.
 */
using System;

namespace Braveren.TaltaNia.AssetWatcherService
{
  public struct WatchFolder : IEquatable<WatchFolder>
  {
    public WatchFolder(string path, FolderWatcherOptions options)
    {
      Path = path;
      Options = options;
    }

    public string Path;
    public FolderWatcherOptions Options;

    public bool Equals(WatchFolder other)
    {
      return (Path == other.Path &&
        Options == other.Options);
    }
  }
}
