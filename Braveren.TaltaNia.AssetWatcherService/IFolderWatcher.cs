using System;
using System.Collections.Generic;

namespace Braveren.TaltaNia.AssetWatcherService
{
  public enum FolderWatcherError
  {
    None, CantAddExistingFolder, CantAddSubFolder
  }

  /// <summary>
  /// All is 0xff, which also sets bit 0x80 even though no event uses it.
  /// </summary>
  [Flags]
  public enum FolderWatcherEvents
  {
    None = 0,
    FileAdd = 0x01,
    FileChange = 0x02,
    FileDelete = 0x04,
    FileMove = 0x08,
    FolderAdd = 0x10,
    FolderDelete = 0x20,
    FolderRename = 0x40,
    All = 0xff
  }
  
  [Flags]
  public enum FolderWatcherOptions
  {
    None = 0,
    Recursive = 0x01,
    ScanNow = 0x02,

    WatchAudioFiles = 0x04,
    WatchPictureFiles = 0x08,
    WatchVideoFiles = 0x10,

    /// <summary>
    /// The sum works only because the three values are separate bits, giving 0x1C, the same as
    /// combining them with OR.
    /// </summary>
    WatchAllMediaFiles = WatchAudioFiles +
      WatchPictureFiles + WatchVideoFiles,

    // Set by the first-time usage on the folders it adds; stored with them
    NotifyHomeDescendants = 0x20,
    NotifyOtherProcess = 0x40,
    NotifyAllUsers = 0x80
  }

  public interface IFolderWatcher : IAssetWatcher
  {
    FolderWatcherEvents TrackedEvents
    {
      get;
      set;
    }

    /// <summary>
    /// Adding a folder already present, or one inside a folder already watched, is refused with an
    /// error code rather than an exception.
    /// </summary>
    FolderWatcherError AddFolder(string folder, 
      FolderWatcherOptions options);
    bool RemoveFolder(string folder);
    bool RemoveAllFolders();

    bool ReadFoldersFromStorage();
    bool WriteFoldersToStorage();

    IEnumerable<WatchFolder> Folders
    {
      get;
    }

    /// <summary>
    /// AlwaysUpdate is write-only, so a caller cannot read back the current setting.
    /// </summary>
    bool AlwaysUpdate
    {
      set;
    }

    /// <summary>
    /// Adds a file to the ignored list - events for this file by default are 
    /// ignored. This is weak ignore because file has to once pass through among
    /// all events of interest i.e. if FileChange flag and not FileDelete flag
    /// is passed to watcher, and this is the only file that actually changes, 
    /// it won't be filtered since it does not experience either / both the 
    /// events of delete.
    /// </summary>
    /// <param name="filePath">a fully qualified path to be added to ignored 
    /// file list</param>
    void AddToIgnoredFiles(string filePath);

    /// <summary>
    /// Removes the specified file from the ignored file list.
    /// This starts monitoring it again as part of the ignored files have been 
    /// removed.
    /// </summary>
    /// <param name="filePath">a fully qualified file path to be removed</param>
    bool RemoveFromIgnoredFiles(string filePath);
  }
}
