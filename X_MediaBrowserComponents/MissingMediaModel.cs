/*
 * Finds media records that the asset database marks offline and relinks them to new file paths.
 * RelinkMissingMediaModel keeps a queue of missing records, whose head is the current one, and a
 * map from relinked records to their new paths; each relink also searches the new file's folder
 * for other queued files. MissingMediaModel queries offline records, refills that queue, passes it
 * to a StandardDialogMissingMediaProcessor, re-imports each relinked file at its new path and
 * raises RelinkMissingMedia with their ids. Prompts and processing that start off the UI thread
 * marshal themselves onto the application dispatcher. ColumnEditTextFieldViewFactory offers
 * ColumnEditTextFieldView for NameColumnModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using System.Windows;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetWatcherService;

using Braveren.TaltaNia.AssetDb;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.ElromexTools;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    #region RelinkMissingMediaModel

    /// <summary>
    /// RelinkMissingMediaModel class contains missing media info, Vault record and new path. 
    /// When RelinkCurrentMedia(string path) calls new path adds to  _relinkedMediaRecords dictionary, along with missing media record from _missingMediaRecords, removes this media path from missing list.
    /// Also when user relink any media file, in current media file folder, application search other relinked media, and call RelinkCurrentMedia(string path), for all this media files.
    /// After that MissingMediaChanged trigger.
    /// </summary>
    class RelinkMissingMediaModel : Model
    {
        #region Data members

        /// <summary>
        /// Queue of records still missing; index 0 is the current item that IsMissingMedia and
        /// RelinkCurrentMedia work on.
        /// </summary>
        private List<DbRecord> _missingMediaRecords;
        /// <summary>
        /// Relinked records mapped to their new paths; filled by both relink methods and the folder
        /// search, and emptied by MissingMediaModel.UpdateMissingMedia after import.
        /// </summary>
        private Dictionary<DbRecord, string> _relinkedMediaRecords;

        #endregion

        #region Event

        /// <summary>
        /// Occured when CurrentMissingMedia is changed.
        /// </summary>
        public event EventHandler MissingMediaChanged;

        #endregion

        #region Construction & Destruction

        public RelinkMissingMediaModel()
        {
            _missingMediaRecords = new List<DbRecord>();
            _relinkedMediaRecords = new Dictionary<DbRecord, string>();
        }

        #endregion

        #region Public accessors

        /// <summary>
        /// Current missing file path
        /// </summary>
        public string CurrentMissingMedia
        {
            get
            {
                // Yields null when the queue is empty or its head is not a DbFileRecord.
                if (_missingMediaRecords.Count > 0)
                {
                    var fileRecord = _missingMediaRecords[0] as DbFileRecord;
                    if (fileRecord != null)
                    {
                        return fileRecord.FullPath;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Returns the live dictionary, so callers can read or clear this model's state through it.
        /// </summary>
        public IDictionary<DbRecord, string> RelinkedMediaObjects
        {
            get
            {
                return _relinkedMediaRecords;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Add list of missing objects and put them in missing media queue
        /// </summary>
        /// <param name="objects"></param>
        public void AddMissingMedia(IEnumerable<IDbObject> objects)
        {
            foreach (var dbObj in objects)
            {
                // Skips records already queued, so repeated calls do not enqueue the same record
                // twice.
                if (!_missingMediaRecords.Contains(dbObj.Record))
                    _missingMediaRecords.Add(dbObj.Record);
            }

            // Raised even when nothing new was added.
            RiseCurrentMissingMediaChanged();
        }

        /// <summary>
        /// Clear all missing media
        /// </summary>
        public void ClearMissingMediaQueue()
        {
            _missingMediaRecords.Clear();
            RiseCurrentMissingMediaChanged();
        }

        /// <summary>
        /// Checkout is path equal to current missing path
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool IsMissingMedia(string path)
        {
            if (_missingMediaRecords.Count == 0)
                return false;

            // Uses the extension-only check, so the current "C:\old\clip.mov" accepts
            // "D:\new\take2.MOV", because ".mov" and ".MOV" compare equal ignoring case.
            var fileRecord = _missingMediaRecords[0] as DbFileRecord;
            return IsPathMatchToMissingMedia(path, fileRecord, false);
        }

        /// <summary>
        /// Relink the next missing media from missing list, if its matched.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool RelinkCurrentMedia(string path)
        {
            if (!IsMissingMedia(path))
                return false;

            // The head is removed before the folder search runs, so the search no longer sees it
            // in the queue.
            var dbFileRecord = _missingMediaRecords[0];
            _missingMediaRecords.RemoveAt(0);
            _relinkedMediaRecords[dbFileRecord] = path;
            RelinkOtherMediaInCurrentFolder(path);
            RiseCurrentMissingMediaChanged();
            return true;
        }

        /// <summary>
        /// Unlike RelinkCurrentMedia, checks the path against the given record rather than the
        /// queue head, and returns false when the queue is empty or the record is not a
        /// DbFileRecord.
        /// </summary>
        public bool RelinkMedia(DbRecord record, string path)
        {
            if (_missingMediaRecords.Count == 0)
            {
                return false;
            }

            var fileRecord = record as DbFileRecord;

            if (!IsPathMatchToMissingMedia(path, fileRecord, false))
            {
                return false;
            }

            // Removes by Id; if no queued record has that Id, the queue is unchanged but the
            // record is still added to the relinked map.
            _missingMediaRecords.Remove(_missingMediaRecords.Find(r => r.Id == record.Id));
            _relinkedMediaRecords[record] = path;
            RelinkOtherMediaInCurrentFolder(path);
            RiseCurrentMissingMediaChanged();
            return true;
        } 

        /// <summary>
        /// Skip the next item in missing media
        /// </summary>
        public void SkipCurrentMissingMedia()
        {
            // Does nothing when the queue is empty; the skipped record is dropped without entering
            // the relinked map.
            if (_missingMediaRecords.Count == 0)
                return;

            _missingMediaRecords.RemoveAt(0);
            RiseCurrentMissingMediaChanged();
        }

        /// <summary>
        /// Checks is missing media queue contains record.
        /// </summary>
        /// <param name="record">db record.</param>
        /// <returns> true if queue contains record. </returns>
        public bool Contains(DbRecord record)
        {
            // Compares by Id, so a different DbRecord instance with the same Id counts as queued.
            return _missingMediaRecords.Find(r => r.Id == record.Id) != null;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// With isFullCheck the file name and extension must match; otherwise only the extension
        /// must match. Both ignore case, and a null record gives false.
        /// </summary>
        private bool IsPathMatchToMissingMedia(string path, DbFileRecord record, bool isFullCheck)
        {
            bool isMatched = false;
            if (record == null)
                return isMatched;

            if (isFullCheck)
                isMatched = Path.GetFileName(record.FullPath).Equals(Path.GetFileName(path), StringComparison.OrdinalIgnoreCase);
            else
                isMatched = Path.GetExtension(record.FullPath).Equals(Path.GetExtension(path), StringComparison.OrdinalIgnoreCase);

            return isMatched;
        }

        /// <summary>
        /// This method looking for relinked media in replinked media list. (but its not added to database yet.)
        /// If it founded and match either extension or file name + extension, then this media file is also relinked, and removes from missing media list, and added to relinked list.
        /// </summary>
        /// <param name="currPath"></param>
        private void RelinkOtherMediaInCurrentFolder(string currPath)
        {
            var dirPath = Path.GetDirectoryName(currPath);
            // Loops over a copy because matching records are removed from the list inside the
            // loop.
            var missingRecord = _missingMediaRecords.ToArray();

            for (int i = 0; i < missingRecord.Length; i++)
            {
                var dbRecord = missingRecord[i];
                // Looks for the queued record's own file name in the new folder: relinking to
                // "D:\new\a.mov" with "C:\old\b.wav" queued checks "D:\new\b.wav".
                string possiblepath = Path.Combine(dirPath, (dbRecord as DbFileRecord).FileName);
                // The file must exist and its name must match the record, so found files move from
                // the queue to the relinked map with no prompt.
                if (File.Exists(possiblepath) && IsPathMatchToMissingMedia(possiblepath, dbRecord as DbFileRecord, true))
                {
                    _relinkedMediaRecords.Add(dbRecord, possiblepath);
                    _missingMediaRecords.Remove(dbRecord);
                }
            }
        }

        private void RiseCurrentMissingMediaChanged()
        {
            if (MissingMediaChanged != null)
                MissingMediaChanged(this, EventArgs.Empty);
        }

        #endregion
    }
    #endregion

    #region MissingMediaModel

    public class MissingMediaModel : Model, IMissingMediaModel
    {
        #region Data members
        /// <summary>
        /// A single relink model for the life of this object; ProcessMissingMedia clears and
        /// refills its queue on each run.
        /// </summary>
        private RelinkMissingMediaModel _relinkModel = new RelinkMissingMediaModel();

        private IAssetDbQuery _assetDbQuery;
        private bool _initialized = false;

        #endregion

        #region Public methods

        /// <summary>
        /// Initializes the MissingMediaModel.
        /// </summary>
        /// <param name="info"><see cref="Braveren.AppFramework.WPF.MVCInfo"/> that contains application specific information. Normally called from current window</param>
        public override void Initialize(MVCInfo info)
        {
            base.Initialize(info);
            
            // Fetches the query service only on the first call, while base.Initialize runs on
            // every call.
            if (_initialized == false)
            {
                _initialized = true;
                _assetDbQuery = PublicInterface.Get<IAssetDbQuery>();
            }
        }

        public void RelinkMedia(IEnumerable<IDbObject> objects)
        {
            // Skips the yes/no prompt that RelinkCollection would otherwise show.
            RelinkCollection(objects, isDontShowNotification: true);
        }
        #endregion // Public methods

        #region Private methods

        /// <summary>
        /// Looks for missing media and returns list with missing content 
        /// </summary>
        /// <returns> list of missing media </returns>
        List<IDbObject> FindMissingContent()
        {
            // Find all records which are offline
            var missingList = new List<IDbObject>();

            // The query returns ids of offline records; the result is empty when it returns null
            // or no ids.
            string queryStr = ElromexTools.AssetDbHelper.BuildOfflineRecordQuery();
            List<uint> offlineList = _assetDbQuery.Query(queryStr);
            
            if (offlineList != null && offlineList.Count > 0)
            {
                foreach (uint id in offlineList)
                {
                    missingList.Add(_assetDbQuery.GetDbObject(id));
                }

                // Drops sub-records, so only top-level records enter the missing queue.
                missingList = missingList.Select(dbObject => dbObject).Where(o => !(o.Record is DbSubRecord)).ToList();
            }
            return missingList;
        }

        private void RelinkCollection(IEnumerable<IDbObject> objects, bool isDontShowNotification)
        {
			// Count() enumerates the sequence once here; the pool thread later reads the same
			// captured sequence.
			if (objects.Count() > 0)
			{
				// The prompt and the processing run off the calling thread; both marshal back to
				// the UI dispatcher themselves.
				ThreadPool.QueueUserWorkItem(delegate(object o)
				{
					if (isDontShowNotification || ShowRelinkNotification())
						ProcessMissingMedia(objects);
				});
			}
        }

        public bool ShowRelinkNotification()
        {
            // Off the UI thread, Invoke re-runs this method on the dispatcher and blocks the pool
            // thread until the user answers.
            if(!Application.Current.Dispatcher.CheckAccess())
                return (bool)Application.Current.Dispatcher.Invoke(new Func<bool>(ShowRelinkNotification));
            
            var showRelink = BraverenMessageBox.Show(Application.Current.MainWindow,
                StringTranslator.GetString("MissingMedia.RelinkNotificationText"),
                StringTranslator.GetString("MissingMedia.RelinkNotificationTitle"),
                MessageBoxButton.YesNo, MessageBoxResult.Yes);

            // Any answer other than Yes, including closing the box, counts as declining.
            return (showRelink == MessageBoxResult.Yes);
        }

		/// <summary>
		/// Checks the media a container uses, collects those whose file record has the Offline
		/// flag, and offers to relink them. The re-fetch by Id uses _assetDbQuery, so Initialize
		/// must have run first.
		/// </summary>
		public void CheckDocumentMissingObjectsMessage(IMediaContainer usedMediaContainer)
		{
			if (usedMediaContainer == null)
				return;

			IAssetDbQuery assetDbQuery = PublicInterface.Get<IAssetDbQuery>();
			
			List<IDbObject> missingObjects = new List<IDbObject>();
			IList<Guid> guidList = usedMediaContainer.GetMediaList();
			if (assetDbQuery != null && guidList != null)
			{
				foreach (var guid in guidList)
				{
					var dbObject = assetDbQuery.GetDbObject(guid);
					if (dbObject != null)
					{
						var fileRecord = dbObject.Record as DbFileRecord;
						if (fileRecord != null)
							if ((fileRecord.StatusFlags & DbRecordStatusFlags.Offline) != 0)
						{
							missingObjects.Add(_assetDbQuery.GetDbObject(fileRecord.Id));
						}
					}
				}
				if (missingObjects.Count > 0)
				{
					var answer = BraverenMessageBox.Show(Application.Current.MainWindow,
						StringTranslator.GetString("MissingMedia.OpenedDocumentRelinkSuggestionText"),
						StringTranslator.GetString("MissingMedia.OpenedDocumentRelinkNotificationCaption"),
						MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.Yes);

					if (answer.Equals(MessageBoxResult.Yes))
					{
						ProcessMissingMedia(missingObjects);
					}
				}
			}
		}

        /// <summary>
        /// When called off the UI thread, it re-runs itself through Dispatcher.Invoke and returns;
        /// the rest always runs on the UI thread.
        /// </summary>
        private void ProcessMissingMedia(IEnumerable<IDbObject> objects)
        {
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.Invoke(new Action<IEnumerable<IDbObject>>(ProcessMissingMedia), objects);
                return;
            }

            _relinkModel.ClearMissingMediaQueue();
            // The queue is rebuilt from every offline record in the database, not only the passed
            // objects; those objects go to Execute.
            _relinkModel.AddMissingMedia(FindMissingContent());

            IMissingMediaProcessor processor = new StandardDialogMissingMediaProcessor(_relinkModel);

            IDictionary<DbRecord, string> relinkedMedia = processor.Execute(objects);
            // Keys are copied first because UpdateMissingMedia clears the relink model's map,
            // which may be the same dictionary the processor returned.
            var relinkedRecords = relinkedMedia.Keys.ToList();

            // update file information for relinked media
            UpdateMissingMedia(relinkedMedia);

            OnRelinkMissingMedia(relinkedRecords);

        }

        /// <summary>
        /// Re-imports each relinked file record from its new path so the database holds the new
        /// file information; entries that are not DbFileRecord are skipped.
        /// </summary>
        private void UpdateMissingMedia(IDictionary<DbRecord, string> relinkedMedia)
        {
            IAssetDbImport assetDbImport = PublicInterface.Get<IAssetDbImport>();

            foreach (var item in relinkedMedia)
            {
                DbFileRecord record = item.Key as DbFileRecord;
                string path = item.Value;

                // Outside UNC paths, doubled backslashes collapse: "C:\\media\\a.mov" becomes
                // "C:\media\a.mov". Paths starting with "\\" are left as they are, so the UNC
                // prefix survives.
                if (!path.StartsWith("\\\\"))
                    path = path.Replace(@"\\", @"\");
                if (record != null)
                    assetDbImport.ImportFile(path, true, ref record);
            }

            // Empties the relink model's map so that the next run starts with no relinked entries.
            _relinkModel.RelinkedMediaObjects.Clear();
        }

        private void OnRelinkMissingMedia(IEnumerable<DbRecord> relinkedRecords)
        {
            var relinkedObjectIdList = new List<uint>();
            foreach (var record in relinkedRecords)
                relinkedObjectIdList.Add(record.Id);

			// The event fires only when at least one record was relinked and a handler is
			// attached.
			if (relinkedObjectIdList.Count > 0)
			if (RelinkMissingMedia != null)
				RelinkMissingMedia(relinkedObjectIdList);
        }

        #endregion // Private methods

        #region IMissingMediaModel

        public string Description
        {
            get { return "MissingMediaModel"; }
        }

        public event RelinkMissingMediaEventHandler RelinkMissingMedia;
        #endregion
    }

    #endregion

    public class ColumnEditTextFieldViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            return new ColumnEditTextFieldView();
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            // Only a NameColumnModel gets this editable text view; every other model is a
            // mismatch.
            if (model is NameColumnModel)
                return MvRanking.PerfectMatch;
            else
                return MvRanking.MisMatch;
        }
    }
}
