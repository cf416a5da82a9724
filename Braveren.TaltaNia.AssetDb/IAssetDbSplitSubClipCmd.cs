using System;
using Braveren.AppFramework;

namespace Braveren.TaltaNia.AssetDb
	{
	/// <summary>
	/// This command Splits a subclip into 2 subclips
	/// This command modifies the record id given at the split time given
	/// </summary>
	/// <exception cref="ArgumentNullException">record has null</exception>
	/// <exception cref="SqlException">on sql db exceptions</exception>
	/// <design id="AssetDbSplitSubClip"/>
	public interface IAssetDbSplitSubClipCmd : IAssetDbRecordBaseCmd 
		{

		/// <summary>
		/// Set the split time of the clip
		/// </summary>
		MTime SplitTime
			{
			// This is write-only; it must be set before the command runs. The split creates a
			// second record, exposed through NewRecord.
			set;
			}

		/// <summary>
		/// Return the new record created by the split
		/// </summary>
		DbSubRecord NewRecord
			{
			// This is only meaningful after the command has run.
			get;
			}

	}
}
