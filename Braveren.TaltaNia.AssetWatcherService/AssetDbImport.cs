using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using Braveren.AppFramework;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;
using Microsoft.Win32;

namespace Braveren.TaltaNia.AssetWatcherService
{
    /// <summary>
    /// Provides a high level model for importing assets from a generic media file.
    /// </summary>
    public class AssetDbImport : IAssetDbImport, IPublicInterface
    {
        struct TimedConflictResolution
        {
            public DateTime ResolutionExpireTime;
            public ConflictResolution Resolution;
        }

        private IMediaManager _mediaManager;
        private IDocumentManager _manager; 
        private IAssetWatcherDBAccess _dbAccess;
        private IAssetDbQuery _dbQuery;
        private IFileMetaDataAccess _metaDataAccess;
        private IAssetTypeRegistry _assetTypeRegistry;
        private string _contentPath;
        private string _resourcePath;
        private uint _audioId;
        private uint _videoId;
        private uint _pictureId;
        private uint _internalContentId;
        private uint _internalImageId;   
        private IList<String> _stillVideoExtensions;
        private IList<String> _streamVideoExtensions;
        private Dictionary<string, TimedConflictResolution> _conflictResolutions
            = new Dictionary<string, TimedConflictResolution>();
        private IContentAnalysisService _analysisService;
        private IVideoSceneDetector _videoSceneDetector;
        private EventHandler<ImportFileStatusEventArgs> _importStatusChangedEvent;
        private object _importStatusEventLockObj = new object();

        public AssetDbImport(IAssetWatcherDBAccess dbAccess)
        {
            _dbAccess = dbAccess;
            _mediaManager = PublicInterface.Get<IMediaManager>();
            _metaDataAccess = PublicInterface.Get<IFileMetaDataAccess>();
            _assetTypeRegistry = PublicInterface.Get<IAssetTypeRegistry>();
            _dbQuery = PublicInterface.Get<IAssetDbQuery>();
            _manager = PublicInterface.Get<IDocumentManager>();
            
            _audioId = _assetTypeRegistry.GetTypeIdByName("Audio");
            _videoId = _assetTypeRegistry.GetTypeIdByName("Video");
            _pictureId = _assetTypeRegistry.GetTypeIdByName("Picture");
            _internalContentId = _assetTypeRegistry.RegisterAssetType("InternalContent", AssetTypeOption.InitializeGroupTagNames);
            _internalImageId = _assetTypeRegistry.RegisterAssetType("InternalImage", AssetTypeOption.InitializeGroupTagNames);

            // The value falls back to a single space when it is missing, so the content path
            // prefix test rarely matches in that case.
            _contentPath = Registry.GetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Braveren\\Content", "Main Path", " ") as string;
            if (_contentPath == null)
            {
                _contentPath = " ";
            }
            _contentPath = _contentPath.Replace("\\", "/");

            // Resource images are located relative to the assembly that constructs this service.
            string currentDirectory = Path.GetDirectoryName(Assembly.GetCallingAssembly().Location);
            _resourcePath = currentDirectory.Replace("\\", "/") + "/resource/";
        }        

        public string Description
        {
            get { return "AssetDbImport"; }
        }

        /// <summary>
        /// Find a previously imported record whose CRC matches the given file. The quick CRC
        /// is checked first, then the full CRC is used to find the record.
        /// </summary>
        /// <param name="fileName">File to check</param>
        /// <param name="recordId">The found record ID</param>
        public bool FindRecordMatchingFileCrc(string fileName, out uint recordId)
        {
            recordId = DbRecord.InvalidId;

            bool isLocked;
            bool isFileTypeSupported;

            IMediaObject obj = GetMediaObjectForFile(fileName, out isFileTypeSupported, out isLocked, false);
            if (obj == null)
                return false;

            if (!IsFileImportedQuickCrcCheck(obj.QuickCrc))
                return false;

            recordId = _dbQuery.FindRecordMatchingCrc(obj.Crc);
            if (recordId == DbRecord.InvalidId)
                return false;

            return true;
        }

        /// <summary>
        /// Returns true if a file matching the given quick CRC is found in the database.
        /// This is a performance-friendly call. Use FindRecordMatchingFileCrc() for a
        /// more thorough check.
        /// </summary>
        /// <param name="quickCrc">Quick-CRC of file</param>
        public bool IsFileImportedQuickCrcCheck(Guid quickCrc)
        {
            return _dbQuery.FindRecordsMatchingQuickCrc(quickCrc).Count > 0;
        }

        /// <summary>
        /// Determines if a file represented by the given full CRC is already in the database.
        /// </summary>
        /// <returns>Result flags. If AssetDbImportCheckResult.DbEntryExists is not set, the file is not in the database.
        /// If AssetDbImportCheckResult.FileExists is not set, the CRC may be valid, but the file could not be found.</returns>
        public AssetDbImportCheckResult IsFileImportedFullCrcCheck(Guid fullCrc, bool checkFileExists)
        {
            AssetDbImportCheckResult result = AssetDbImportCheckResult.NotImported;

            uint recordId = _dbQuery.FindRecordMatchingCrc(fullCrc);
            if (recordId != DbRecord.InvalidId)
            {
                IDbObject dbObj = _dbQuery.GetDbObject(recordId);
                if (dbObj != null)
                {
                    result = AssetDbImportCheckResult.DbEntryExists;

                    DbFileRecord rec = dbObj.Record as DbFileRecord;
                    if (rec != null)
                    {
                        bool fileExists = System.IO.File.Exists(rec.FullPath);
                        if(fileExists)
                        {
                            result |= AssetDbImportCheckResult.FileExists;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Determines if a file has already been imported with the same filename, or duplicate content.
        /// </summary>
        public AssetDbImportCheckResult IsFileAlreadyImported(string fileName, bool checkDuplicates)
        {
            AssetDbImportCheckResult result = AssetDbImportCheckResult.NotImported;

            if (_dbAccess.GetDbMatchCount(new DbFileRecordKeyPattern(fileName)) > 0)
            {
                result |= AssetDbImportCheckResult.DbEntryExists;
            }
            
            if(File.Exists(fileName))
            {
                result |= AssetDbImportCheckResult.FileExists;

                if (checkDuplicates)
                {
                    // get CRC
                    bool isLocked;
                    bool isFileTypeSupported;

                    IMediaObject mediaObj = GetMediaObjectForFile(fileName, out isFileTypeSupported, out isLocked, false);
                    if (mediaObj != null)
                    {
                        if (_dbAccess.GetDbMatchCount(new DbFileRecordKeyPattern(mediaObj.Crc)) > 0)
                        {
                            result |= AssetDbImportCheckResult.DuplicateDbEntryExists;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Import a file into the database.
        /// </summary>
        /// <param name="fileName">Path to the file to import</param>
        /// <param name="forceUpdate">True to force an existing database record to be updated, even if it is up to date</param>
        /// <param name="existingOrNewDbRecord">Either existing database record to update, or a newly created database record upon exit.
        /// It should be created using an appropriate asset type specialization.</param>
        /// <returns>True when import completes successfully, False on error.</returns>
        public bool ImportFile(string fileName, bool forceUpdate, ref DbFileRecord existingOrNewDbRecord)
        {
            return ImportFile(fileName, forceUpdate, null, ref existingOrNewDbRecord);
        }

        /// <summary>
        /// Import a file into the database.
        /// </summary>
        /// <param name="fileName">Path to the file to import</param>
        /// <param name="forceUpdate">True to force an existing database record to be updated, even if it is up to date</param>
        /// <param name="importInfo">Predefined DB information about this file. Ignored
        /// if existingOrNewDbRecord is not null.</param>
        /// <param name="existingOrNewDbRecord">Either existing database record to update, or a newly created database record upon exit.
        /// If creating a new record, this parameter can be set upon input to force the use of a specific
        /// asset type for the record. It should be created using an appropriate asset type specialization.</param>
        /// <returns>True when import completes successfully, False on error.</returns>
        public bool ImportFile(string fileName, bool forceUpdate, ImportInfo importInfo, ref DbFileRecord existingOrNewDbRecord)
        {            
            // Every call, including early returns, reports ImportStarted first. The hand-in record
            // is passed here, so listeners may see null for a new import.
            NotifyStage(ImportFileStage.CheckingChanges, existingOrNewDbRecord);
            if (!ImportSanityCheck(fileName, existingOrNewDbRecord))
            {
                return false;
            }

            DbFileRecord rec = existingOrNewDbRecord;
            if (rec == null)
            {
                IDbObject obj = _dbAccess.GetDbObject(new DbFileRecordKeyPattern(fileName));
                if (obj != null)
                {
                    rec = obj.Record as DbFileRecord;
                }
            }

            bool fileIsModified = false;
            if (rec != null)
            {
                bool update;
                // A false result means the write time could not be read and nothing forces an
                // update. The caller returns false without treating it as a failure.
                bool needsUpdate = ImportNeedUpdate(fileName, forceUpdate, rec, out  update, out fileIsModified);
                if (!needsUpdate)
                {
                    return false; // not an error, just skip importing
                }

                // The record is unchanged on disk and no update was forced, so the import succeeds
                // without touching it, but for a record that was offline: its file is back.
                if (!update && !fileIsModified) // up to date, skip importing
                {
                    rec.UpdateOfflineStatus();
                    existingOrNewDbRecord = rec;
                    return true;
                }
            }

            bool newRecordCreated;
            bool initResult = ImportInitRecordFromInfo(fileName, ref rec, importInfo, out newRecordCreated);
            if (!initResult)
            {
                return false;
            }

            if (!UpdateRecordTimeAndSizeInfo(fileName, rec))
            {
                return false;
            }

            if (!UpdateRecordFromMetaData(fileName, rec, fileIsModified, existingOrNewDbRecord == null))
            {
                return false;
            }

            UpdateRecordFromDocument(rec);

            Traceln(String.Format("Adding {0} to DB", rec.FullPath));
            // The IsUpdated state is captured before this method sets it. For an existing record
            // that was already flagged up to date, the flag then survives the clearing step below.
            bool forceUpdateRecord = !newRecordCreated && ((rec.StatusFlags & DbRecordStatusFlags.IsUpdated) != 0);

            // These flags mark the record as mid-import while it is first added. Pending is
            // cleared only just before the final update, so an added record that fails later stays
            // pending.
            rec.StatusFlags |= DbRecordStatusFlags.ContentUpdated;
            rec.StatusFlags |= DbRecordStatusFlags.Pending;
            rec.StatusFlags |= DbRecordStatusFlags.IsUpdated;
            // Only a new record is added here. An existing record is written once, by UpdateRecord
            // below.
            if (newRecordCreated)
            {
                NotifyStage(ImportFileStage.Adding, rec);
                _dbAccess.AddRecord(rec);
            }

            bool isTypeSupported;
            // The media object is read only after AddRecord, so the record already has its
            // database identity. The merge below removes it by Id.
            IMediaObject mediaObject = UpdateRecordFromMediaObject(fileName, rec, out isTypeSupported);

            // This runs a second time because the stereoscopic tag can change.
            // UpdateRecordFromMediaObject may have just added it from the media metadata, and the
            // document may remove it again.
            UpdateRecordFromDocument(rec);

            // Merging applies only to fresh imports that ask for it. The condition is tested
            // against the caller's original argument, not against rec, which is non-null by now.
            if (mediaObject != null && importInfo != null && importInfo.MergeDuplicates && existingOrNewDbRecord == null)
            {
                DbFileRecord mergedRec = MergeRecordsForRenamedFile(mediaObject, rec);
                if (mergedRec != null)
                {
                    rec = mergedRec;
                }
            }

            // Content counts as fully imported when a media object was obtained, or when the type
            // can never produce one. A supported file whose media object failed keeps
            // ContentUpdated set.
            if (mediaObject != null || !isTypeSupported)
            {
                // This is the last meta data extraction step required to call this file for
                //  content imported / updated.
                rec.StatusFlags &= ~DbRecordStatusFlags.ContentUpdated;
                if (!forceUpdateRecord)
                {
                    // Clear up-to-date flag
                    rec.StatusFlags &= ~DbRecordStatusFlags.IsUpdated;
                }
            }

            Traceln(String.Format("Clear 'pending' flag for {0}", rec.FullPath));

            rec.StatusFlags &= ~DbRecordStatusFlags.Pending;
            NotifyStage(ImportFileStage.Updating, rec);
            _dbAccess.UpdateRecord(rec);

            // Scene detection needs the record already stored, since it opens the content by Guid.
            // A second UpdateRecord is issued only when the SceneDetect flag was set.
            if (mediaObject != null)
            {
                if (isTypeSupported)
                {
                    if (UpdateRecordSceneInformation(rec))
                    {
                        _dbAccess.UpdateRecord(rec);
                    }                    
                }
            }

            existingOrNewDbRecord = rec;

            NotifyStage(ImportFileStage.Finished, rec);

            return true;
        }

        private bool ImportSanityCheck(string fileName, DbFileRecord existingOrNewDbRecord)
        {
            // Make sure if the DbRecord is provided, its asset type matches the file.
            // This can happen if a file is misidentified, such as video to audio (wav), and error 
            // avoids trying to change record types.
            if (!File.Exists(fileName))
            {
                return false;
            }

            if(existingOrNewDbRecord != null)
            {
                // A supplied record must already carry the type this file maps to. Import never
                // converts a record to a different asset type.
                uint assetType = GetAssetTypeForFile(fileName);
                if (existingOrNewDbRecord.AssetType != assetType)
                {
                    return false;
                }
            }

            return true;
        }

        private bool ImportNeedUpdate(string fileName, bool forceUpdate, DbFileRecord rec, out bool update, out bool fileIsModified)
        {
            update = forceUpdate;
            fileIsModified = false;

            // When forceUpdate is true, update is already true. Clearing IsUpdated makes sure the
            // later flag handling treats the record as stale.
            if (forceUpdate && ((rec.StatusFlags & DbRecordStatusFlags.IsUpdated) != 0))
            {
                // unset the up-to-date flag, so we update
                rec.StatusFlags &= ~DbRecordStatusFlags.IsUpdated;
                update = true;
            }

            // The ForceUpdate flag is consumed here, so it triggers a single re-import. The
            // cleared flag is saved with the next UpdateRecord.
            if ((rec.StatusFlags & DbRecordStatusFlags.ForceUpdate) != 0)
            {
                // unset the forced-update flag, so we update
                rec.StatusFlags &= ~DbRecordStatusFlags.ForceUpdate;
                update = true;
            }

            try
            {
                DateTime writeTime = File.GetLastWriteTime(fileName);
                // This compares the file against the record's stored time.
                // UpdateRecordTimeAndSizeInfo then overwrites that time with the current file
                // time.
                fileIsModified = (writeTime > rec.ModificationTime);
            }
            catch (Exception)
            {
                // If the file time cannot be read, the import continues only when an update was
                // requested anyway.
                if (!update)
                {
                    return false;
                }
            }

            return true; // ok to continue with import
        }

        private bool ImportInitRecordFromInfo(string fileName, ref DbFileRecord rec, ImportInfo importInfo, out bool newRecordCreated)
        {
            newRecordCreated = false;

            if (rec == null)
            {
                // An AssetTypeId of 0 means none was given, and the type is taken from the file
                // name. If both give 0, the file type is not supported.
                uint assetType = (uint)(importInfo != null ? importInfo.AssetTypeId : 0);
                if (assetType == 0)
                {
                    assetType = GetAssetTypeForFile(fileName);
                }

                if (assetType == 0) // type not supported
                {
                    return false; 
                }

                rec = new DbFileRecord(assetType, fileName);
                newRecordCreated = true;
            }
            else
            {
                // For an existing record, importInfo is not applied to the type, but its names,
                // tags and flags below still are.
                rec.FullPath = fileName;
            }

            if (importInfo != null)
            {
                if (importInfo.DisplayName != null)
                {
                    rec.DisplayName = importInfo.DisplayName;
                }

                if (importInfo.DisplayGroupName != null)
                {
                    rec.DisplayGroupName = importInfo.DisplayGroupName;
                }

                if (importInfo.IsFactoryAsset)
                {
                    rec.StatusFlags |= DbRecordStatusFlags.FactoryProvided;
                }

                // Tags are appended with no duplicate check, so repeated imports of the same info
                // can add them again.
                if (importInfo.Tags.Count > 0)
                {
                    foreach (String t in importInfo.Tags)
                    {
                        rec.TagList.Add(t);
                    }
                }

                if (importInfo.DefinedSystemTagClassIds != null)
                {
                    foreach (string systemTagClassId in importInfo.DefinedSystemTagClassIds)
                    {
                        IEnumerable<string> systemTags = importInfo.GetSystemTags(systemTagClassId);
                        IList<string> systemTagClassList = rec.GetSystemTagList(systemTagClassId);

                        foreach (string t in systemTags)
                        {
                            systemTagClassList.Add(t);
                        }
                    }
                }
            }
            return true;
        }

        private bool UpdateRecordTimeAndSizeInfo(string fileName, DbFileRecord rec)
        {
            FileInfo fileInfo;

            try
            {
                rec.CreationTime = File.GetCreationTime(fileName);
            }
            catch (Exception)
            {
                return false;
            }

            try
            {
                rec.ModificationTime = File.GetLastWriteTime(fileName);
            }
            catch (Exception)
            {
                return false;
            }

            fileInfo = new FileInfo(fileName);
            // Size is stored in whole kilobytes, truncated. For example, 1,500 bytes is stored as
            // 1 and 1,023 bytes as 0.
            rec.FileSize =  fileInfo.Length / 1024;

            return true;
        }

        /// <summary>
        /// Uses the IFileMetaDataAccess service, if available, to extract Creation Time and
        /// Rating from the file, and update the rec with it.
        /// </summary>
        /// <param name="fileName">File name to use when querying metadata service</param>
        /// <param name="rec">Record to update with metadata</param>
        /// <param name="fileIsModified">If true, forces extraction of metadata. If false, isRecordNew
        /// can be used to determine if metadata extraction is needed instead.</param>
        /// <param name="isRecordNew">If true, forces extraction of metadata.</param>
        private bool UpdateRecordFromMetaData(string fileName, DbFileRecord rec, bool fileIsModified, bool isRecordNew)
        {
            double ratingVal = 0;
            if (_metaDataAccess != null)
            {
                // Metadata is read only for new or changed files. Otherwise a stored date and
                // rating taken from the file would be re-checked against user edits on every pass.
                if (fileIsModified || isRecordNew)
                {
                    DateTime timeTaken;
                    ConflictResolution res = ConflictResolution.Unspecified;

                    using (IReadOnlyFileMetaData roMetaData = _metaDataAccess.GetReadOnlyMetaData(fileName))
                    {
                        if (roMetaData == null)
                        {
                            return false;
                        }

                        ratingVal = roMetaData.Rating;

                        bool dateTaken;
                        // The taken date is compared only when the file actually holds one.
                        // Otherwise the creation time from the file system stays.
                        timeTaken = roMetaData.GetDateTaken(out dateTaken);

                        if (dateTaken)
                        {
                            res = CheckConflictOverride(rec, "CreationTime", timeTaken, rec.CreationTime);
                        }
                    }

                    switch (res)
                    {
                        case ConflictResolution.OverrideDbEntry:
                            rec.CreationTime = timeTaken;
                            break;

                        // AppyInternal writes the database value back into the file. This writes
                        // to the file being imported.
                        case ConflictResolution.OverrideExternal:
                            using (IFileMetaData writeMeta = _metaDataAccess.GetWritableMetaData(fileName))
                            {
                                if (writeMeta != null)
                                {
                                    writeMeta.SetDateTaken(rec.CreationTime);
                                }
                            }
                            break;
                    }

                    // The rating is truncated to an int before comparing. For example, 3.7
                    // compares as 3, so the database value of 3 raises no conflict.
                    res = CheckConflictOverride(rec, "Rating", (int)ratingVal, rec.Rating);
                    switch (res)
                    {
                        case ConflictResolution.OverrideDbEntry:
                            rec.Rating = (int)ratingVal;
                            break;

                        case ConflictResolution.OverrideExternal:
                            using (IFileMetaData writeMeta = _metaDataAccess.GetWritableMetaData(fileName))
                            {
                                if (writeMeta != null)
                                {
                                    writeMeta.Rating = rec.Rating;
                                }
                            }
                            break;
                    }
                }
            }

            return true;
        }

        private bool UpdateRecordFromResolution(IObjectSnapshot doc, ref bool stereo)
        {
            if (doc == null)
            {
                return false; 
            }

            IResolution resolutionObj = doc.As<IResolution>();
            if (resolutionObj == null)
            {
                return false;
            }

            // The stereo result is reset only after the snapshot is known to support IResolution.
            // On a false return, the caller's value is left as it was.
            stereo = false;

            VideoSourceInfo videoInfo;            
            if (resolutionObj.GetVideoSourceInfo(Braveren.TaltaNia.MTime.Zero, out videoInfo))
            {
                stereo = (videoInfo.VideoFormat.StereoscopicType != StereoscopicType.None);
            }

            return true;
        }

        private bool UpdateRecordFromDVDProject(IObjectSnapshot doc, ref bool stereo)
        {
            IDVDProject dvdProjectObj = doc.As<IDVDProject>();
            if (dvdProjectObj == null)
            {
                return false;
            }

            stereo = false;

            for (uint bucketIndex = 0; bucketIndex < dvdProjectObj.BucketCount; bucketIndex++)
            {
                // get bucket for this index
                IDVDBucket bucketObj = dvdProjectObj.GetBucket(bucketIndex);
                if (bucketObj != null)
                {
                    bool bucketStereo = false;
                    if (UpdateRecordFromResolution(bucketObj.GetSequence(), ref bucketStereo))
                    {
                        // The project counts as stereo if any bucket sequence is stereo. Buckets
                        // without resolution info are skipped.
                        stereo |= bucketStereo;
                    }
                }
            }

            return true;
        }

        private void UpdateRecordFromDocument(DbFileRecord rec)
        {
            IDocument doc = _manager.OpenReadOnlyDocument(rec.Guid);
            if (doc == null)
            {
                return;
            }

            IObjectSnapshot root = doc.GetObject(doc.RootObjectId);
            bool stereo = false;
            bool stereoSet = false;

            // A DVD project root is checked first. If the root is not a project, the root's own
            // resolution is used.
            if (!stereoSet)
            {
                stereoSet = UpdateRecordFromDVDProject(root, ref stereo);
            }

            if (!stereoSet)
            {
                stereoSet = UpdateRecordFromResolution(root, ref stereo);
            }

            // The tag changes only when one of the checks applied. With no document info, a tag
            // set from the media object stays as it is.
            if (stereoSet)
            {
                if (stereo)
                {
                    rec.GetSystemTagList(SystemTagsClass.SysCollection).Add(SystemTags.Stereoscopic);
                }
                else
                {
                    rec.GetSystemTagList(SystemTagsClass.SysCollection).Remove(SystemTags.Stereoscopic);
                }
            }

            // The document is opened read-only and must be closed on every path past the null
            // check.
            _manager.CloseDocument(doc.DocumentId);
        }

        /// <summary>
        /// Updates the record with the CRC, duration, frame length, stereoscopic tag and
        /// feature lock state taken from the file's media object.
        /// </summary>
        private IMediaObject UpdateRecordFromMediaObject(string fileName, DbFileRecord rec, out bool isSupportedType)
        {
            Traceln(String.Format("Getting MediaObject for {0}",rec.FullPath));

            bool mediaIsFeatureLocked;

            IMediaObject mediaObject = GetMediaObjectForFile(fileName, out isSupportedType, out mediaIsFeatureLocked, false);
            if (mediaObject == null)
            {
                return null;
            }

            rec.Crc = mediaObject.Crc;

            rec.Duration = mediaObject.Duration;

            IMediaMetaData metaData = mediaObject.As<IMediaMetaData>();
            if (metaData != null)
            {
                string info = metaData.GetInfo(MediaMetaDataCategory.Resolution);
                XmlDocument doc = new XmlDocument();
                // LoadXml throws on a null or malformed info string. This method does not catch
                // that, so the exception goes to ImportFile's caller.
                doc.LoadXml(info);
                XmlNode node = doc.SelectSingleNode("Resolution/Video");
                if (node != null)
                {
                    double frameLen = GetFrameLengthFromXml(node);
                    rec.FrameLength = new MTime(frameLen);

                    StereoscopicType stereoType = GetStereoscopicTypeFromXML(node);
                    if (stereoType != StereoscopicType.None)
                    {
                        // The tag is only ever added here, never removed. Removal is left to
                        // UpdateRecordFromDocument.
                        rec.GetSystemTagList(SystemTagsClass.SysCollection).Add(SystemTags.Stereoscopic);
                    }
                }
            }

            if (mediaIsFeatureLocked)
            {
                rec.StatusFlags |= DbRecordStatusFlags.ContentLocked;
            }
            else
            {
                rec.StatusFlags &= ~DbRecordStatusFlags.ContentLocked;
            }

            return mediaObject;
        }

        private DbFileRecord MergeRecordsForRenamedFile(IMediaObject mediaObject, DbFileRecord rec)
        {
            // The quick CRC narrows the candidates. The full CRC is computed lazily, only once a
            // candidate record actually exists.
            List<uint> candidates = _dbQuery.FindRecordsMatchingQuickCrc(mediaObject.QuickCrc);

            Guid? fullCrc = null;
            foreach (uint recId in candidates)
            {
                IDbObject obj = _dbAccess.GetDbObject(recId);
                if (obj != null)
                {
                    DbFileRecord otherRec = obj.Record as DbFileRecord;
                    if (!fullCrc.HasValue)
                        fullCrc = mediaObject.Crc;
                    // A match must have the identical full CRC and a missing file on disk, which
                    // means the old file was renamed or moved.
                    if (otherRec != null && otherRec.Crc == fullCrc.Value && !File.Exists(otherRec.FullPath))
                    {
                        // found a match. update it to point to current file
                        _dbAccess.RemoveRecord(rec.Id);
                        otherRec.FullPath = rec.FullPath;
                        otherRec.StatusFlags = rec.StatusFlags;
                        return otherRec;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// From the given xml document node, attempts to extract the frame length as a double.
        /// If there is no frame length attribute, or the attribute can not be converted to
        /// a double, it will return zero.
        /// </summary>
        private double GetFrameLengthFromXml(XmlNode node)
        {
            double result = 0;
            XmlAttribute attrib = node.Attributes["Framelen"];
            if (attrib != null)
            {
                string attribVal = attrib.InnerXml;
                {
                    // The invariant culture is used so that "0.04" parses the same on every
                    // locale. On failure the result stays 0.
                    Double.TryParse(attribVal, NumberStyles.Float, CultureInfo.InvariantCulture.NumberFormat, out result);
                }
            }

            return result;
        }

        /// <summary>
        /// From the given xml document node, attempts to extract the stereoscopic type.
        /// If there is no stereoscopic attribute, or the attribute can not be converted to
        /// an int, it will return StereoscopicType.Off.
        /// </summary>
        private StereoscopicType GetStereoscopicTypeFromXML(XmlNode node)
        {
            int result = 0;
            XmlAttribute attrib = node.Attributes[SystemTags.Stereoscopic];
            if (attrib != null)
            {
                string attribVal = attrib.InnerXml;
                {
                    Int32.TryParse(attribVal, NumberStyles.Integer, CultureInfo.InvariantCulture.NumberFormat, out result);
                }
            }

            switch (result)
            {
                // Any unknown or unparsable value maps to Off.
                default:
                case 0:
                    return StereoscopicType.None;
                case 1:
                    return StereoscopicType.SBS_100;
                case 2:
                    return StereoscopicType.TAB_100;
                case 3:
                    return StereoscopicType.Anaglyph;
                case 4:
                    return StereoscopicType.Field_50;
                case 5:
                    return StereoscopicType.MultiStream;
            }
        }

        private bool UpdateRecordSceneInformation(DbFileRecord rec)
        {
            // Do scene detection if video
            if (rec.AssetType != _videoId)
            {
                return false;
            }

            // The analysis service is looked up lazily and the result is cached. While it is
            // unavailable, the lookup is retried on every video import.
            if (_analysisService == null)
            {
                _analysisService = PublicInterface.Get<IContentAnalysisService>();

                if (_analysisService != null)
                {
                    _videoSceneDetector = _analysisService.GetAnalyzer(ContentAnalyzerIdentifier.VideoSceneDetector) as IVideoSceneDetector;
                }
            }

            if (_videoSceneDetector == null)
            {
                return false;
            }

            _videoSceneDetector.SetContent(rec.Guid);
            // The scene type is set after SetContent and before availability is queried.
            _videoSceneDetector.SceneType = SceneDetectionType.Content;
            bool metadataProduced = _videoSceneDetector.IsMetadataAvailable;

            if (metadataProduced)
            {
                rec.StatusFlags |= DbRecordStatusFlags.HasSceneInformation;
            }
            else
            {
                rec.StatusFlags &= ~DbRecordStatusFlags.HasSceneInformation;
            }

            // The content is released afterwards, so the shared detector does not keep the
            // record's content bound.
            _videoSceneDetector.SetContent(Guid.Empty);

            return metadataProduced;
        }

        /// <summary>
        /// Gets a media object for the given file, preferring the picture stream over the
        /// audio stream, and reports whether the file type is supported and feature locked.
        /// </summary>
        private IMediaObject GetMediaObjectForFile(string fileName, out bool isFileTypeSupported, out bool isLocked, bool showUI)
        {
            isLocked = false;

            if (_mediaManager == null)
            {
                isFileTypeSupported = false;
                return null;
            }

            SourceCategories fileClass = _mediaManager.QueryFilename(fileName);
            if (fileClass == SourceCategories.None)
            {
                isFileTypeSupported = false;
                return null;
            }

            isFileTypeSupported = true;

            IMediaObject pictureObject = null;
            IMediaObject audioObject = null;
            bool checkAudio = true;

            if ((fileClass & SourceCategories.Video) != 0)
            {
                pictureObject = _mediaManager.GetMediaObject(fileName, SourceCategories.Video);
                // A locked picture makes the file locked overall. The audio stream is then not
                // queried at all.
                if (pictureObject != null && pictureObject.IsLocked(showUI))
                {
                    // no need to look at the audio once the picture is locked
                    isLocked = true;
                    checkAudio = false;
                }
            }

            if ((fileClass & SourceCategories.Audio) != 0 && checkAudio)
            {
                audioObject = _mediaManager.GetMediaObject(fileName, SourceCategories.Audio);
                if (audioObject != null)
                {
                    // This overwrites isLocked, so the audio lock state decides for files with no
                    // picture stream or an unlocked one.
                    isLocked = audioObject.IsLocked(showUI);
                }
            }

            // When both streams exist, the picture object is returned. This means the CRC and
            // duration come from the picture stream.
            return pictureObject ?? audioObject;
        }

        public bool IsMediaFileFeatureLocked(string fileName)
        {
            bool unused;
            bool mediaIsFeatureLocked;
            GetMediaObjectForFile(fileName, out unused, out mediaIsFeatureLocked, false);

            return mediaIsFeatureLocked;
        }

        public bool IsMediaFileFeatureLockedWithUI(string fileName)
        {
            bool unused;
            bool mediaIsFeatureLocked;
            GetMediaObjectForFile(fileName, out unused, out mediaIsFeatureLocked, true);

            return mediaIsFeatureLocked;
        }

        public uint GetAssetTypeForFile(string fileName)
        {
            // Registered asset types take priority over the built-in media categories.
            uint typeId = _assetTypeRegistry.MatchFileName(fileName);
            if (typeId != 0)
            {
                return typeId;
            }

            // Handle specific internal content
            if (fileName.Replace('\\', '/').StartsWith(_contentPath, StringComparison.InvariantCultureIgnoreCase))
            {
                return _internalContentId;
            }

            SourceCategories fileClass = _mediaManager.QueryFilename(fileName);
            if (fileClass == SourceCategories.None)
            {
                return 0;
            }
            // This is an exact match on a single flag. Files reported with several categories fall
            // through to 0, except for the pure Picture case.
            if (fileClass == SourceCategories.Audio)
            {
                // .wav files default to audio
                return _audioId;
            }
            if (fileClass == SourceCategories.AV)
            {
                // .mov files default to video
                return _videoId;
            }
            else if (fileClass == SourceCategories.Video)
            {
                // map stream-based video formats to videos
                if (IsStreamVideoFile(fileName))
                {
                    return _videoId;
                }

                // Handle specific internal resource content files
                if (fileName.Replace('\\', '/').StartsWith(_resourcePath, StringComparison.InvariantCultureIgnoreCase))
                {
                    return _internalImageId;
                }

                // all other image types
                return _pictureId;
            }

            return 0;
        }

      
        private ConflictResolution CheckConflictOverride(DbRecord rec, string propertyName, object externalValue, object dbValue)
        {
            if (_dbAccess.ConflictCallback == null)
            {
                // there is no conflict, because there is no conflict resolution mechanism
                return ConflictResolution.OverrideDbEntry;
            }

            // An equal value is never a conflict. Boxed values are compared by Equals, so an int
            // rating compares by value.
            if (externalValue.Equals(dbValue))
            {
                return ConflictResolution.OverrideDbEntry;
            }

            ConflictResolution res = ConflictResolution.Unspecified;

            // use previously set timed resolution, if we have one.
            TimedConflictResolution timedRes;
            if (_conflictResolutions.TryGetValue(propertyName, out timedRes))
            {
                // A timed answer applies only to records whose modification time is before the
                // moment it was chosen. Newer files raise the question again.
                if(timedRes.ResolutionExpireTime > rec.ModificationTime)
                {
                    res = timedRes.Resolution;
                }
            }

            // no timed resolution, notify outer world of this new conflict
            if (res == ConflictResolution.Unspecified)
            {
                // ask outer world for a resolution
                res = _dbAccess.ConflictCallback(this, rec, propertyName, externalValue, dbValue);
                
                // A Timed answer is remembered per property name across all records, stamped with
                // the current time.
                if((res & ConflictResolution.ApplyToAll)==ConflictResolution.ApplyToAll)
                {
                    // check if user selected timed resolution

                    timedRes.ResolutionExpireTime = DateTime.Now;
                    timedRes.Resolution = (res & ~ConflictResolution.ApplyToAll);
                    _conflictResolutions[propertyName] = timedRes;
                }
            }
            // return it without the timed flag
            return res & ~ConflictResolution.ApplyToAll;
        }

        private bool IsStillVideoFile(string fileName)
        {
            // build a still video file extension list
            if (_stillVideoExtensions == null || _stillVideoExtensions.Count == 0)
            {
                _stillVideoExtensions = (new List<String>(_mediaManager.GetExtensions(SourceCategories.Video, FileSupportTypes.Still)))
                    .ConvertAll(s => s.ToLower());
            }

            // Path.GetExtension keeps the leading dot, so the listed extensions are expected in
            // the form ".ext".
            return _stillVideoExtensions.Contains(Path.GetExtension(fileName.ToLower()));
        }

        private bool IsStreamVideoFile(string fileName)
        {
            // build a stream video file extension list
            if (_streamVideoExtensions == null || _streamVideoExtensions.Count == 0)
            {
                _streamVideoExtensions = (new List<String>(_mediaManager.GetExtensions(SourceCategories.Video, FileSupportTypes.Stream)))
                    .ConvertAll(s => s.ToLower());
            }

            return _streamVideoExtensions.Contains(Path.GetExtension(fileName.ToLower()));
        }

        /// <summary>
        /// Uses a set of user-defined file 'support' options, and the registered asset types,
        /// to determine if the given file is a media file that we should import.
        /// </summary>
        public bool IsSupportedMediaFile(string fileName, FolderWatcherOptions options)
        {
            // The name is lowercased before matching, so registry and media manager lookups here
            // are case-insensitive, unlike GetAssetTypeForFile.
            fileName = fileName.ToLower();

            // check registered asset types first
            if (_assetTypeRegistry.MatchFileName(fileName) != 0)
            {
                return true;
            }

            // check file classification from media manager
            if (_mediaManager != null)
            {
                SourceCategories fileClass = _mediaManager.QueryFilename(fileName);
                if (fileClass == SourceCategories.None)
                {
                    return false;
                }
                if ((options & FolderWatcherOptions.WatchAudioFiles) != 0 && fileClass == SourceCategories.Audio)
                {
                    return true;
                }
                if ((options & FolderWatcherOptions.WatchPictureFiles) != 0 && fileClass == SourceCategories.Video && IsStillVideoFile(fileName))
                {
                    return true;
                }
                if ((options & FolderWatcherOptions.WatchVideoFiles) != 0 && (fileClass & SourceCategories.Video) != 0 && IsStreamVideoFile(fileName))
                {
                    return true;
                }
            }
            return false;
        }

        private void NotifyStage(ImportFileStage stage, DbFileRecord rec)
        {
            NotifyStage(stage, rec, null);
        }

        private void NotifyStage(ImportFileStage stage, DbFileRecord rec, object data)
        {
            EventHandler<ImportFileStatusEventArgs> evnt = null;
            // The handler is copied under the lock and invoked outside it. This prevents a handler
            // that subscribes or unsubscribes from deadlocking, and a concurrent removal cannot
            // null it mid-call.
            lock (_importStatusEventLockObj)
            {
                evnt = _importStatusChangedEvent;
            }

            if(evnt != null)
            {
                evnt(this, new ImportFileStatusEventArgs(stage, rec, data));
            }
        }

        void Traceln(string msg)
        {
            ResDebug.wPrintf(6 /* comp */, 21 /*lvl*/, "AssetDbImport: " + msg + "\n");
        }
        
        /// <summary>
        /// Event fired upon completion of a stage of importing a single file.
        /// </summary>
        public event EventHandler<ImportFileStatusEventArgs> ImportStatusChanged
        {
            add
            {
                lock (_importStatusEventLockObj)
                {
                    _importStatusChangedEvent += value;
                }
            }
            remove
            {
                lock (_importStatusEventLockObj)
                {
                    _importStatusChangedEvent -= value;
                }
            }
        }
    }
}
