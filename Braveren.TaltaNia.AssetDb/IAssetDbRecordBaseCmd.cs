using System;
using System.Collections.Generic;
using Braveren.AppFramework;

namespace Braveren.TaltaNia.AssetDb
	{
	/// <summary>
	/// Abstract command class to handle records for the record DB
	/// This class gets one record ID or a list of record IDs and setting a record for it.
	/// </summary>
	public interface IAssetDbRecordBaseCmd : ICommand
		{
		/// <summary>
		/// Get or Set the list of RecordId.
		/// Get is done by the listeners on the command finished event. This method provides
		/// the information about the changes done.
		/// Set can be done during prepare doCommand method.
		/// </summary>
		///
		/// <returns>list of record ids for which the record DB record info changed.</returns>
		/// <exception cref="InvalidOperationException">on get operation before calling doCommand.</exception>
		///
		/// <design id="AssetDbFillCommands"/>
		IList<uint> RecordIds
			{
			// This is read-only here; implementations fill it during execution.
			get;
			}
		
        /// <summary>
        /// Get or set the int id of the item for whom the command was created
        /// </summary>
        /// <returns>int id the item for whom the command was created, or
        /// GameInvalidInternalId if the object it came from is no longer available.</returns>
        ///
        /// <exception cref="InvalidOperationException">on get operation before calling doCommand.</exception>
        /// <design id="dead_image_syndrome_braveren_game"/>
        uint RecordId
			{
			// Unlike RecordIds, this can also be set before execution.
			get;
			set;
			}

		/// <summary>
		/// Get or Set the record for the record DB which changed
		/// Get is done by the listeners of the command finished event. This method provides
		/// the actual record which is in the DB.
		/// Set is done by the command itself. 
		/// In both cases all members of records are filled.
		/// </summary>
		///
		/// <returns>A copy of the DB record after the command was executed. No live object, change without the command.</returns>
		/// <exception cref="InvalidOperationException">on get operation before calling doCommand.</exception>
		///
		/// <design id="AssetDbFillCommands"/>
		IList<DbRecord> Records
			{
			get;
			}
		/// <summary>
		/// Sets the record the command works on.
		/// </summary>
		DbRecord Record
			{
			// This is write-only; the results come back through Records.
			set;
			}
		}
	}
