using System;
using Braveren.AppFramework;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.TaltaNia.AssetWatcherService
{
  /// <summary>
  /// These are bit flags, so a single result can combine several of them, and NotImported is zero.
  /// </summary>
  [Flags]
  public enum AssetDbImportCheckResult
  {
    /// <summary>
    /// Test NotImported with equality, because HasFlag(NotImported) is true for every value.
    /// </summary>
    NotImported = 0,
    DbEntryExists = 0x01,
    FileExists = 0x02,
    /// <summary>
    /// A duplicate entry can be reported together with DbEntryExists and FileExists in the same
    /// result.
    /// </summary>
    DuplicateDbEntryExists = 0x04,
  }

  public interface IAssetDbImport : IPublicInterface
  {
    /// <summary>
    /// Checks whether the specified file is a supported media file
    /// </summary>
    bool IsSupportedMediaFile(string fileName, FolderWatcherOptions options);

    /// <summary>
    /// checks to see if db has file with this quick crc
    /// </summary>
    /// <param name="quickCrc">quick crc to look for</param>
    bool IsFileImportedQuickCrcCheck(Guid quickCrc);

    /// <summary>
    /// checks to see if db has file with this full crc
    /// </summary>
    /// <param name="fullCrc">a computed full crc value to compare with for file existence</param>
    /// <param name="checkFileExists">check for files own existence or check some other file present 
    /// in the volume</param>
    AssetDbImportCheckResult IsFileImportedFullCrcCheck(Guid fullCrc, bool checkFileExists);

    /// <summary>
    /// Pass checkDuplicates to also look for DuplicateDbEntryExists as well as the file's own
    /// entry.
    /// </summary>
    AssetDbImportCheckResult IsFileAlreadyImported(string fileName, bool checkDuplicates);

    /// <summary>
    /// Imports a file into the Asset Database by creating or updating a record 
    /// for the specified media file
    /// </summary>
    /// <param name="fileName">filename to be added/updated</param>
    /// <param name="forceUpdate">true to force update instead of add, false otherwise</param>
    /// <param name="existingOrNewDbRecord">existing dbrecord if update operation
    /// new dbrecord if adding first time</param>
    bool ImportFile(string fileName, bool forceUpdate, ref DbFileRecord existingOrNewDbRecord);

    /// <summary>
    /// Through the ref parameter the caller gets back the record that was added or updated, so on
    /// input it may be the existing record or a new one.
    /// </summary>
    bool ImportFile(string fileName, bool forceUpdate, ImportInfo info, ref DbFileRecord existingOrNewDbRecord);

    /// <summary>
    /// Determines the asset type for the specified media file name
    /// </summary>
    /// <returns>Asset type ID for specified media name</returns>
    uint GetAssetTypeForFile(string fileName);

    /// <summary>
    /// The WithUI variant is the one to use when a visible prompt to the user is acceptable.
    /// </summary>
    bool IsMediaFileFeatureLocked(string fileName);
    bool IsMediaFileFeatureLockedWithUI(string fileName);

    event EventHandler<ImportFileStatusEventArgs> ImportStatusChanged;
  }
}
