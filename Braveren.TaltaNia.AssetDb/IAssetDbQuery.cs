using System;
using System.Collections.Generic;
using Braveren.AppFramework;

namespace Braveren.TaltaNia.AssetDb
	{
	/// <summary>
	/// Querying AssetDb. The querying works at both levels: direct sql query that you can specify,
	/// or within a pipeline through a handler against buckets and tags.
	/// </summary>
	public interface IAssetDbQuery : IPublicInterface
		{
		/// <summary>
		/// Asset DB change event handler. This is shared between an instance
		/// of the internal AssetDb and all remote instances.
		/// </summary>
		/// <design id="AssetDbChanges" />
		event EventHandler<AssetDbChangedEventArgs> AssetDbChanged;

        /// <summary>
        /// Have the Asset Db started up yet
        /// </summary>
        bool IsRunning { get; }

        /// <summary>
        /// Wait until the asset db is done starting up
        /// </summary>
        void WaitStartUp();

		/// <summary>Finds the specified record based upon a key pattern.</summary>
		/// <param name="pattern">Identifies content(s) to find</param>
		/// <param name="recordId">(out) Database ID for the matching record</param>
		/// <returns>true if successful; false otherwise.</returns>
		bool FindRecord(DbRecordKeyPattern pattern, out uint recordId);

		/// <summary>
		/// Finds a specified record based upon a key pattern
		/// </summary>
		///
		/// <param name="pattern">Identifies content(s) to find</param>
		/// <param name="recordGuid">(out) Unique identifier for the record</param>
		/// <returns>true if successful; false otherwise.</returns>
		bool FindRecord(DbRecordKeyPattern pattern, out Guid recordGuid);

		/// <summary>
		/// returns a list of sub record ids to the given recordId
		/// </summary>
		/// <returns>list containing matched record ids;empty if not found.</returns>
		/// <param name="superRecordId">super record id</param>
		List<uint> FindSubRecords(uint superRecordId);

		/// <summary>
		/// Finds records which might match the given quick crc. 
		/// </summary>
		/// <returns>list containing matched record ids;empty if not found.</returns>
		/// <param name="quickCrc">Guid</param>
		List<uint> FindRecordsMatchingQuickCrc(Guid quickCrc);

		/// <summary>
		/// Finds the record which exactly matches the given crc.
		/// </summary>
		/// <returns>id of the matched record; DbRecord.InvalidId = 0xffffffff if not found.</returns>
		/// <param name="crc">Guid</param>
		uint FindRecordMatchingCrc(Guid crc);

		///<summary>
		/// Returns the super record of the given subrecord
		///</summary>
		///
		/// <param name="subRecord"> the subrecord</param>
		/// <returns>Returns the id of the super record of the submitted subrecord</returns>
		///<remarks>
        /// E.g. you query for sub clip database entries and you get a sub clip record in your
        /// hand. You may also want the master clip that this sub clip was derived from.
        /// 
        /// Returns DbRecord.InvalidId (0xffffffff) when the subrecord specified is not valid.
        /// If the super record doesn't exist in the database, but the subrecord does exist,
        /// this method will return the super record id that the entry contained.
        /// </remarks>
		///<design id="2655"/>
        uint GetSuperRecord(DbSubRecord subRecord);

		/// <summary>
		/// Select records given by AssetDb query
		/// </summary>
		///
		/// <param name="queryExpression">AssetDb query string</param>
		/// <returns>The list of record IDs, empty if there are no records found</returns>
		List<uint> Query(string queryExpression);

		/// <summary>
		/// Select records given by AssetDb query and store results under given query results ID
		/// </summary>
		///
		/// <param name="queryExpression">AssetDb query string</param>
		/// <param name="storedResultsId">ID used to store query results</param>
		/// <returns>The list of record IDs, empty if there are no records found</returns>
		List<uint> QueryStoreResults(string queryExpression, int storedResultsId);

		/// <summary>
		/// Select records given by AssetDb query, do a two-level sort, and store results under
		/// given query results ID
		/// </summary>
		///
		/// <param name="queryExpression">AssetDb query string</param>
		/// <param name="level1SortKey">Level 1 sort key</param>
		/// <param name="level1SortOrder">Level 1 sort order</param>
		/// <param name="level2SortKey">Level 2 sort key (max once occurance of any sort key)</param>
		/// <param name="level2SortOrder">Level 2 sort order (max once occurance of any sort key)</param>
		/// <param name="queryResultsId">ID used to store sorted query results</param>
		/// <returns>The list record IDs, empty if there are no records found</returns>
		List<uint> Query (string queryExpression, DbRecordSortKey level1SortKey, 
						  DbRecordSortOrder level1SortOrder, DbRecordSortKey level2SortKey, 
						  DbRecordSortOrder level2SortOrder, int queryResultsId);

		/// <summary>
		/// Sort a list of records on two sort keys
		/// </summary>
		///
		/// <param name="recordIds">List of record IDs to be sorted</param>
		/// <param name="level1SortKey">Level 1 sort key</param>
		/// <param name="level1SortOrder">Level 1 sort order</param>
		/// <param name="level2SortKey">Level 2 sort key (max once occurance of any sort key)</param>
		/// <param name="level2SortOrder">Level 2 sort order (max once occurance of any sort key)</param>
		/// <returns>The list of sorted record IDs, empty if there are no records found</returns>
		List<uint> Sort(IEnumerable<uint> recordIds, DbRecordSortKey level1SortKey, 
						  DbRecordSortOrder level1SortOrder, DbRecordSortKey level2SortKey, 
						  DbRecordSortOrder level2SortOrder);

		/// <summary>
		/// Locate record in query results by query results ID.
		/// </summary>
		///
		/// <param name="recordId">record ID to be located</param>
		/// <param name="queryResultsId">ID used previously to store query results</param>
		/// <param name="action">optional action to take on query results</param>
		/// <returns>The zero-based index of the record, or -1 if not found</returns>
		/// <remarks>The query results must be up-to-date, although the found record need not be live</remarks>
		/// <design id="CommandsLiveQueries"/>
		int Locate(int queryResultsId, uint recordId, LocateAction action);

		/// <summary>
		/// Determine if a record meets a given query (without positioning a live query).
		/// </summary>
		///
		/// <param name="recordId">record ID to be located</param>
		/// <param name="queryExpression">AssetDb query string</param>
		/// <returns>true if record meets the query, or false if it doesn't</returns>
		/// <remarks>The query is performed as a live query, but it is reset upon return</remarks>
		bool Qualify(uint recordId, string queryExpression);

        /// <summary>
        /// Get list of passed item ids whose corresponding record meets a given query
        /// </summary>
        /// <param name="recordIds">list of id to check</param>
        /// <param name="queryExpression">AssetDb query string</param>
        /// <returns>The list of qualified record ids</returns>
        /// <remarks>The query is performed as a live query, but it is reset upon return</remarks>
        IList<uint> Qualify(IList<uint> recordIds, string queryExpression);

        //--------------------------------------------------------------
		// Methods to handle requests for DB objects/records
        //--------------------------------------------------------------
		/// <summary>
		/// Checks if a record exists in the database.
		/// </summary>
		/// <param name="recordId">Unique record identifier</param>
		/// <returns>'true' if the record is in the database, otherwise 'false'</returns>
		bool RecordExists(uint recordId);

		/// <summary>Gets a DbObject for a specific record id. </summary>
		/// <returns>A valid DbObject or null on failure.</returns>
		/// <param name="recordId">DB identifier for the record of interest</param>
		IDbObject GetDbObject(uint recordId);

		/// <summary>Gets a DbObject for a specific record id. </summary>
		/// <returns>A valid DbObject or null on failure.</returns>
		/// <param name="recordGuid">Record guid for the record to get.</param>
		IDbObject GetDbObject(Guid recordGuid);

		/// <summary>
		/// Refresh the dbObject if the raw version is changed.
		/// </summary>
		void RefreshDbObject(IDbObject dbObject);

		/// <summary>
		/// Little bit more performant version: we pass the AssetDb changed which hopefully lets us only commit
		/// the records we're interested + their subclips. In all other cases we do the full commit.
		/// </summary>
		void RefreshDbObject(IDbObject dbObject, AssetDbChangedEventArgs e);

		/// <summary>
		/// Gets the document file name of the record.
		/// </summary>
		string GetRecordDocumentFileName(uint recordId);

		/// <summary>
		/// Returns the filter tags within the Db. This barely differs in implementation from that of a TaggedBucket,
		/// but the problem with that object is that it is an image source and the user can create their own, leading
		/// to unmatched tags being returned that are not in the Db. This version is the truly provider of those filter
		/// tags.
		/// </summary>
		///<returns>Tags</returns>
		IEnumerable <string> Tags { get; }

		/// <summary>
		/// Returns the last 'N' filter tags added
		/// </summary>
		///
		///<returns>Tags</returns>
		IEnumerable<string> RecentlyAddedTags { get; }

		/// <summary>
		/// Returns the system tags within the Db.
		/// </summary>
		///
		/// <param name="systemTagId">is the 'namespace' identifier for the tag</param>
		///<returns>Tags</returns>
		IEnumerable <string> GetSystemTags(string systemTagId);

		/// <summary>
		/// Returns the last 'N' filter tags added
		/// </summary>
		///
		/// <param name="systemTagId">is the 'namespace' identifier for the tag</param>
		///<returns>Tags</returns>
		IEnumerable<string> GetRecentlyAddedSystemTags(string systemTagId);

		///<summary>
		/// Returns whether the given tag exists within the Db.
		///</summary>
		///
		/// <param name="tag">Tag to look for</param>
		/// <returns>if the tag exists or not</returns>
		bool QueryTag(string tag);

		///<summary>
		/// Returns whether the given system tag exists within the Db.
		///</summary>
		///
		/// <param name="systemTagId">System tag namespace identifier</param>
		/// <param name="tag">Tag to lookup</param>
		/// <returns>If the tag exists or not</returns>
		bool QuerySystemTag(string systemTagId, string tag);
		
		/// <summary>
		/// Gets the name of the group for the record for a given group key.
		/// </summary>
		///
		/// <param name="recordId">id of the record to get the group name for</param>
		/// <param name="groupKey">you can specify any sort key, but the method
		/// avoids calling super record stuff as this is a static method.</param>
		/// <returns>name of the group</returns>
		string GetGroupNameForRecord(uint recordId, DbRecordSortKey groupKey);

		/// <summary>
		/// Gets the name of the group for the record for a given group key.
		/// </summary>
		///
		/// <param name="record">record</param>
		/// <param name="groupKey">you can specify any sort key, but the method
		/// avoids calling super record stuff as this is a static method.</param>
		/// <returns>name of the group</returns>
		string GetGroupNameForRecord(DbRecord record, DbRecordSortKey groupKey);

		/// <summary>
		/// For a given record, return the value range appropriate for
		/// the given group sort key. For example, for a numeric group
		/// the range start and end may be 0 and 10 if the value of the
		/// recordId passed in is 9. This means the value falls into a small
		/// range.
		/// </summary>
		/// <param name="recordId">record id to work on</param>
		///
		/// <param name="groupKey">group key to use to produce the range strings</param>
		IList<GroupValueRange> GetGroupValueRangeForRecord(uint recordId, DbRecordSortKey groupKey);

		/// <summary>
		/// Turns the given record guid into a virtual id
		/// </summary>
		uint VirtualIdForGuid(Guid recordGuid);

		/// <summary>
		/// Gets the record with the given virtual id.
		/// </summary>
		DbRecord GetVirtualRecord(uint recordId);

		/// <summary>
		/// Gets the cliki and clipOut fpr this foolproof clip.
		/// </summary>
		///<param name="recordGuid">record guid</param>
		/// <param name="clipIn">clip in</param>
		/// <param name="clipOut">clip out</param>
		bool GetRecordClipInOut(Guid recordGuid, out MTime clipIn, out MTime clipOut);

		/// <summary>
		/// Gets the cliki and clipOut for this foolproof subclip identified by a "sub Id path"
		/// </summary>
		///<param name="masterGuid">Master (or container) guid for the clip</param>
		/// <param name="subIdPath"> subid identifying the subclip.</param>
		/// <param name="clipIn">clip in</param>
		/// <param name="clipOut">clip out</param>
		///<returns>False if an error occurred</returns>
		/// <design id="videokid_foolproof_clip" />
		bool GetSubRecordClipInOut(Guid masterGuid, int[] subIdPath, out MTime clipIn, out MTime clipOut);

		/// <summary>
		/// Simple query on locked/unlocked state of a record
		/// </summary>
		/// <param name="recordGuid"></param>
		/// <returns>if the passed in record is locked or not</returns>
		bool IsRecordLocked(Guid recordGuid);
		}
	}
