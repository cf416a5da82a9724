using System;
using Braveren.AppFramework;

namespace Braveren.TaltaNia.AssetDb
	{
	/// <summary>
	/// This command is to set the rating of one single record with given database id.
	/// Given recordId and rating in DB, this will add the given rating to the asset type record with recordId.
	/// </summary>
	///<remarks>
	/// Backdoor Operations: Per application record mods need to be done within the context of a Command (ICommand). In the case where
	/// you need to make trivial modifications to a single record, this may be overkill and not very efficient
	/// on the Db because it will commit per GUI request.
	/// </remarks>
	/// 
	/// <exception cref="InvalidOperationException">on recordId not found</exception>

	/// <design id="AssetDbSetPropertans"></design>
	///
	/// <design id="AssetDbFillCommands"/>
	public interface IAssetDbRecordSetRatingCmd : IAssetDbRecordBaseCmd
		{
		/// <summary>
		/// Set the rating.
		/// The set method should be called before the execute method is called.
		/// </summary>
		///
		int Rating
			{
			// This is write-only; it must be set before the command runs. No range is enforced
			// here.
			set;
			}
		}
	}
