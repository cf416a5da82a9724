using System;
using System.Collections.Generic;
using Braveren.AppFramework; // Fx

namespace Braveren.TaltaNia.AssetDb
{
	/// <summary>
	/// Database to query and add records. There is only one common
	/// database per NLS now. 
	/// </summary>
	/// <design id = "AssetDb"></design>
	public interface IAssetDb : IPublicInterface
		{
		/// <summary>
        /// Open the internal db in Asset
        /// </summary>
        void StartUp();

        /// <summary>
        /// Open the db in the specified Asset directory
        /// </summary>
        void StartUp(String directory);

        /// <summary>
        /// Close the internal db in Asset
        /// </summary>
        void ShutDown();

		/// <summary>
		/// Adds the specified record to the database.
		/// </summary>
		///
		/// <param name="record">Record to add to the database</param>
		/// <returns>'true' if the record was added successfully, otherwise return 'false'</returns>
		bool AddRecord( DbRecord record );

		/// <summary>
		/// Updates the specified record to the database.
		/// </summary>
		///
		/// <param name="record">Record to update in the database</param>
		/// <returns>'true' if the record was updated successfully, otherwise return 'false'</returns>
		bool UpdateRecord( DbRecord record );

		/// <summary>
		/// Commit a record. Override fields of SRC by committed raw record
		/// </summary>
		///
		/// <param name="record">Record to check if raw one has unnecessary parts; may change record in place</param>
		/// <param name="realizedRecord">is set to point to the committed version of the record. This can be different from
		/// the one that was passed in; in that case, the old one needs to be deleted.</param>
		/// <returns>true if the message was posted (the host did not reject the record); false otherwise.</returns>
		/// <design id="asset_public_api_id"/>
		bool RealizeRecord(DbRecord record, out DbRecord realizedRecord);
		/// <summary>
		/// Remove a series of records from the database with a delete query.
		/// </summary>
		///
		/// <param name="query">The string representing the delete query</param>
		/// <design id = "AssetDb"></design>
        void RemoveRecords(String query);
		/// <summary>
		/// Removes the specified record from the AssetDb.
		/// </summary>
		///
		/// <param name="recordId">Database identifier for the record to remove</param>
		/// <returns>true when deleting was a success</returns>
		bool RemoveRecord(uint recordId);
		/// <summary>
		/// Empty the db
		/// </summary>
		void Purge();

		///<summary>
		/// Add a new tag to the tags management infrastructure
		///</summary>
		///
		/// <param name="tag">tag string</param>
		/// <returns>If the tag is legal and if there aren't any database errors</returns>
		/// <remarks>
        /// Adds a tag to the AssetDb file used to remember user tag associations with
        /// the records in the DB.
        /// </remarks>
        /// <design id="1074"/>
		bool AddTag( string tag );

		/// <summary>
		/// Add a new system tag to the tags management infrastructure
		/// </summary>
		///
		/// <param name="systemTagClassId">system tag class identifier</param>
		/// <param name="tag">tag string</param>
		/// <returns> If the tag is legal and if thiere aren't any database errors</returns>
		/// <remarks> Adds a tag to the AssetDb file used to remember 
		/// Records associated with tags used in queries </remarks>
		/// <design id="1074"/>
		bool AddSystemTag( string systemTagClassId, string tag );

		///<summary>
		/// Delete a tag from the management infrastructure
		///</summary>
		///
		/// <param name="tag">tag string</param>
		/// <remarks>
        /// Deletes a tag from the AssetDb file used to remember user tag associations with
        /// the records in the DB. Does not remove the association of the tag with any records
        /// which have it applied.
        /// </remarks>

        bool DeleteTag( string tag );

		/// <summary>
		/// Delete a tag from the management infrastructure
		/// </summary>
		///
		/// <param name="systemTagClassId">system tag class identifier</param>
		/// <param name="tag">tag to delete</param>
		/// <remarks> Deletes a tag from the AssetDb file used to remember Records associated with tags used in queries </remarks>
		bool DeleteSystemTag( string systemTagClassId, string tag );

		/// <summary>
		/// Rename a tag
		///
		/// tag to rename
		/// <param name="newTag"> new tag name</param>
		///
		/// Renames a tag. Tags can be already associated with TaggedAssets which this method
		/// should properly handle. In addition to upgrading the AssetDb file, this method fires
		/// a tagRenamed event that can be listened to.
		/// </summary>
        bool RenameTag( string tag, string newTag );

		/// <summary>
		/// Rename a tag
		///
		/// <param name="systemTagClassId">system tag class identifier</param>
		/// <param name="tag"> tag to rename</param>
		/// <param name="newTag"> new tag name</param>
		///
		/// Renames a tag. Tags can be already associated with TaggedAssets which this method
		/// should properly handle. In addition to upgrading the AssetDb file, this method fires
		/// a tagRenamed event that can be listened to.
		/// </summary>
        bool RenameSystemTag(string systemTagClassId, string tag, string newTag);

		/// <summary>
		/// Create subclips from master record
		/// </summary>
		/// <param name="masterRecordGuid">guid of master record</param>
		void CreateSubClips(Guid masterRecordGuid);

		/// <summary>
		/// Push records given by IDs to the AssetDb clipboard.
		/// </summary>
		///
		/// <param name="recordIds">List of record IDs to be pushed.</param>
		/// <returns>Object returned to caller containing information about the clipboard</returns>
		IClipboardObject PushToClipboard(IList<uint> recordIds);

		}
	}
