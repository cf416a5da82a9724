using System;
using Braveren.AppFramework;

namespace Braveren.TaltaNia.AssetDb
	{
	/// <summary>
	/// This command is to set the asset title of one single record with given database id.
	/// Given recordId and tilte in DB, this will add the name to the asset type record with recordId.
	/// </summary>
	///<remarks>
	/// Backdoor Operations: Per application record mods need to be done within the context of a Command (ICommand). In the case where
	/// you need to make trivial modifications to a single record, this may be overkill and not very efficient
	/// on the Db because it will commit per GUI request.
	/// </remarks>
	/// <exception cref="InvalidOperationException">on recordId not found</exception>

	/// <design id="AssetDbSetPropertans"></design>
	///
	/// <design id="AssetDbFillCommands"/>
	public interface IAssetDbRecordSetTitleCmd : IAssetDbRecordBaseCmd
		{
		/// <summary>
		/// Set the db title.
		/// The set method should be called before the execute method is called.
		/// </summary>
		///
		String Title
			{
			// This is write-only; it must be set before the command runs.
			set;
			}
		}
	}
