using System;
using Braveren.AppFramework;

namespace Braveren.TaltaNia.AssetDb
	{
	/// <summary>
	/// This command is to set the asset comment of one single record with given database id.
	/// Given recordId and user comment in DB, this will add the comment to the asset type record with recordId.
	/// </summary>
	///
	/// <exception cref="InvalidOperationException">on recordId not found</exception>

	/// <design id="AssetDbSetPropertans"></design>
	///
	/// <design id="AssetDbFillCommands"/>
	public interface IAssetDbRecordSetCommentCmd : IAssetDbRecordBaseCmd
		{
		/// <summary>
		/// Set the comment.
		/// The set method should be called before the execute method is called.
		/// </summary>
		///
		string Comment
			{
			// This is write-only; it must be set before the command runs.
			set;
			}
		}
	}
