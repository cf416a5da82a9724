using System;
using Braveren.AppFramework;

namespace Braveren.TaltaNia.AssetDb
	{
	/// <summary>
	/// This command Remove a record in the record DB. If the record with the 
	/// DB ID exists, the record is removed from the database.
	/// only record id is flagged as undeletable with a command flag
	/// This command is only allowed if the player state is stopped.
	/// </summary>
	/// <exception cref="ArgumentNullException">record has null</exception>
	/// <exception cref="SqlException">on sql db exceptions</exception>
	/// <design id="AssetDbRemove"/>
	public interface IAssetDbRemoveRecordCmd : IAssetDbRecordBaseCmd 
		{
		/// <summary>
		/// When this flag is set, property owner will attempt to delete all underlying source files.  
		/// </summary>
		bool DeleteFiles
			{
			// When this is false, only the database entry is removed.
			get;
			set;
			}
		}
	}
