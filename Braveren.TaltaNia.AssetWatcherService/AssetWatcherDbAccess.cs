/*
 * Gives the asset watcher service one gateway to the asset database: reads and queries go through
 * IAssetDbQuery, writes and removals go through IAssetDb, and the type registry supplies the data
 * type ids that limit queries to file or Fx assets. The query builders emit SELECT elements, join
 * several type filters in OR and add conditions with AND, then pass the string to Query and turn
 * each returned record id into an object through GetDbObject. A StartSessionCompleted change on
 * the database is relayed as DbStarted, which the service uses to begin starting watchers. The
 * constructor subscribes to database changes, and Shutdown detaches that handler.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Braveren.TaltaNia.AssetDb;
using Braveren.AppFramework;
using System.Security;

namespace Braveren.TaltaNia.AssetWatcherService
{
    internal class AssetWatcherDBAccess : IAssetWatcherDBAccess
    {
        /// <summary>
        /// The event does not replay, so a subscriber attaching after the session has started never
        /// hears it; IsDbRunning covers that case.
        /// </summary>
        public event EventHandler DbStarted;
        public AssetWatcherConflictCallback ConflictCallback { set { _conflictCallback = value; } get {return _conflictCallback;}}
        public bool IsDbRunning { get { return _assetDbQuery.IsRunning; } }

        public AssetWatcherDBAccess()
        {            
            _assetDb = PublicInterface.Get<IAssetDb>();
            _assetDbQuery = PublicInterface.Get<IAssetDbQuery>();
            _assetTypeRegistry = PublicInterface.Get<IAssetTypeRegistry>();

            _assetDbQuery.AssetDbChanged += new EventHandler<AssetDbChangedEventArgs>(OnAssetDbChanged);
        }

        public void Shutdown()
        {
            // A new delegate over the same instance method compares equal to the one attached in
            // the constructor, so this removes that subscription.
            _assetDbQuery.AssetDbChanged -= new EventHandler<AssetDbChangedEventArgs>(OnAssetDbChanged);
        }

        private void OnAssetDbChanged(object sender, AssetDbChangedEventArgs e)
        {
            if (e.Action == AssetDbChangedAction.StartSessionCompleted && DbStarted != null)
                DbStarted(this, new EventArgs());
        }

        /// <summary>
        /// Resolves the key to a record id first, so a key with no match returns null rather than
        /// throwing.
        /// </summary>
        public IDbObject GetDbObject(DbRecordKeyPattern key)
        {
            uint recordId;

            if (_assetDbQuery.FindRecord(key, out recordId))
                return _assetDbQuery.GetDbObject(recordId);

            return null;
        }

        public IDbObject GetDbObject(uint recordId)
        {
            return _assetDbQuery.GetDbObject(recordId);
        }

        public int GetDbMatchCount(DbRecordKeyPattern key)
        {
            DbFileRecordKeyPattern pattern = key as DbFileRecordKeyPattern;

            // Only file patterns can be counted; any other key type, or one with neither a CRC nor
            // a path pattern, counts as zero without a query.
            if (pattern == null || (pattern.Crc == Guid.Empty && String.IsNullOrEmpty(pattern.Pattern)))
                return 0;

            string query = null;

            // A CRC takes precedence over the path pattern and is matched alone, without the file
            // data type filter; format "D" writes the Guid as hyphen-separated hex digits.
            if (pattern.Crc != Guid.Empty)
                query = "<SELECT FIELD=\"File.CRC\" CONDITION=\"EQU\">" + pattern.Crc.ToString("D") + "</SELECT>";

            else
                query = GetFilePatternQuery(pattern.Pattern);

            List<uint> records = _assetDbQuery.Query(query);
            return records.Count;
        }

        /// <summary>
        /// Dispatches on the runtime key type; both helpers are iterators, so no query runs until
        /// the result is enumerated.
        /// </summary>
        public IEnumerable<IDbObject> GetDbObjects(DbRecordKeyPattern key)
        {
            DbFileRecordKeyPattern filePattern = key as DbFileRecordKeyPattern;

            if (filePattern != null)
                return GetDbObjectsFilePattern(filePattern);

            DbFxRecordKeyPattern fxPattern = key as DbFxRecordKeyPattern;

            if (fxPattern != null)
                return GetDbObjectsFxPattern(fxPattern);

            throw new ArgumentException ("GetDbObjects() not implemented for this pattern type");
        }

        private IEnumerable<IDbObject> GetDbObjectsFilePattern(DbFileRecordKeyPattern filePattern)
        {
            // A null pattern yields an empty sequence, while an empty one still queries and
            // matches by file data type alone.
            if (filePattern.Pattern != null) {
                string query = GetFilePatternQuery(filePattern.Pattern);
                List<uint> records = _assetDbQuery.Query(query);

                if (records.Count > 0) {
                    foreach (uint rid in records) {
                        IDbObject obj = _assetDbQuery.GetDbObject(rid);
                        // Ids whose object cannot be loaded are skipped.
                        if (obj != null)
                            yield return obj;
                    }
                }
            }
        }

        private IEnumerable<IDbObject> GetDbObjectsFxPattern(DbFxRecordKeyPattern fxPattern)
        {
            StringBuilder query = new StringBuilder();
            int count = 0;

            // One equality SELECT is added per registered Fx type id; two or more are joined in
            // OR, and a single one is used bare.
            foreach (uint type in _assetTypeRegistry.FxAssetTypeIds)
            {
                query.Append("<SELECT FIELD=\"DataType\" CONDITION=\"EQU\">" + type + "</SELECT>");
                ++count;
            }

            string q;

            if (count > 1)
                q = "<OR>" + query.ToString() + "</OR>";
            else
                q = query.ToString();

            List<uint> records = _assetDbQuery.Query(q);

            if (records.Count > 0) {
                foreach (uint rid in records) {
                    IDbObject obj = _assetDbQuery.GetDbObject(rid);
                    yield return obj;
                }
            }
        }

        public IEnumerable<IDbObject> GetSubDbObjects(IDbObject superDbObject)
        {
            // Sub-records are found by the parent's record id and loaded one at a time as the
            // caller enumerates.
            List<uint> subOjectIds = _assetDbQuery.FindSubRecords(superDbObject.Record.Id);

            if (subOjectIds.Count > 0) {
                foreach (uint objid in subOjectIds) {
                    IDbObject obj = _assetDbQuery.GetDbObject(objid);
                    yield return obj;
                }
            }
        }

        /// <summary>
        /// Builds the file query from the file type filter, combined by AND with path, name and
        /// extension conditions split out of the pattern. For "C:\a\b.txt" the normalized text is
        /// "C:/a/b.txt", with the last slash at 4 and the dot at 6, giving path "C:/a/", name "b"
        /// and extension ".txt"; the result is an AND of the type filter, File.Path EQU "C:/a",
        /// File.Name PEQ "b" and File.Extension PEQ ".txt".
        /// </summary>
        private string GetFilePatternQuery(string pattern)
        {

            StringBuilder query = new StringBuilder();
            int count = 0;

            foreach (uint type in _assetTypeRegistry.FileAssetTypeIds)
            {
                query.Append("<SELECT FIELD=\"DataType\" CONDITION=\"EQU\">" + type + "</SELECT>");
                ++count;
            }

            string sq;

            if (count > 1)
                sq = "<OR>" + query.ToString() + "</OR>";
            else
                sq = query.ToString();     

            if (!String.IsNullOrEmpty(pattern))
            {
                // Backslashes become slashes so both separators split the same way; with no slash
                // bsi is -1 and path comes out empty.
                string normPattern = pattern.Replace('\\', '/');
                int bsi = normPattern.LastIndexOf('/');
                string path = normPattern.Substring(0, bsi + 1);

                int doti = normPattern.LastIndexOf('.');
                string name = null;
                string ext = null;
                // A dot counts only after the last slash, so "dir.v2/file" has no name or
                // extension; for ".txt" the name is empty and only the extension is matched.
                if (doti > bsi) 
                {
                    name = normPattern.Substring (bsi + 1, doti - bsi - 1);
                    ext = normPattern.Substring(doti);
                }

                string tq = "";
                if (!String.IsNullOrEmpty(path))
                {
                    // SecurityElement.Escape replaces XML special characters so that path text
                    // cannot break the query markup.
                    string pq = "<SELECT FIELD=\"File.Path\" CONDITION=\"EQU\">" + SecurityElement.Escape(path.TrimEnd (new char[] {'/'})) + "</SELECT>";

                    // With a file name the directory must match exactly; without one, the trimmed
                    // path is matched by EQU or the untrimmed path by PEQ, so "C:/a/" gives "C:/a"
                    // or "C:/a/".
                    if (!String.IsNullOrEmpty(name))
                        tq += pq;
                    else
                    {
                        string pq2 = "<SELECT FIELD=\"File.Path\" CONDITION=\"PEQ\">" + SecurityElement.Escape(path) + "</SELECT>";
                        tq += string.Format("<OR>{0}{1}</OR>", pq, pq2);
                    }
                }

                if (!String.IsNullOrEmpty(name))
                    tq = tq + "<SELECT FIELD=\"File.Name\" CONDITION=\"PEQ\">" + SecurityElement.Escape(name) + "</SELECT>";

                if (!String.IsNullOrEmpty(ext))
                    tq = tq + "<SELECT FIELD=\"File.Extension\" CONDITION=\"PEQ\">" + SecurityElement.Escape(ext) + "</SELECT>";

                // If the pattern yields no conditions, the bare type filter is returned.
                if (!String.IsNullOrEmpty(tq))
                    sq = string.Format ("<AND>{0}{1}</AND>", sq, tq);
            }

            return sq;
        }

        public void RemoveRecord(uint recordId)
        {
            _assetDb.RemoveRecord (recordId);
        }

        /// <summary>
        /// Does nothing if the key matches no record.
        /// </summary>
        public void RemoveRecord (DbRecordKeyPattern key)
        {
            uint recordId;
            if (_assetDbQuery.FindRecord(key, out recordId))
                _assetDb.RemoveRecord(recordId);
        }

        public void RemoveRecords (string query)
        {
            _assetDb.RemoveRecords (query);
        }

        public void AddRecord (DbRecord record)
        {
            _assetDb.AddRecord(record);
        }

        public void UpdateRecord (DbRecord record)
        {
            _assetDb.UpdateRecord (record);
        }

        #region Fields
        private IAssetDb                _assetDb = null;
        private IAssetDbQuery           _assetDbQuery = null;
        /// <summary>
        /// Stored here for the service, which reads and sets it through its own ConflictCallback
        /// property.
        /// </summary>
        private AssetWatcherConflictCallback _conflictCallback;
        private IAssetTypeRegistry      _assetTypeRegistry;
        #endregion
    }
}
