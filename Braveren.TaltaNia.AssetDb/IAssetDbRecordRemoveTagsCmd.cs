using System;
using Braveren.AppFramework;

namespace Braveren.TaltaNia.AssetDb
	{
	/// <summary>
	/// Removes Tags from the records given in Records (or by RecordId).
	/// </summary>
	public interface IAssetDbRecordRemoveTagsCmd : IAssetDbRecordBaseCmd, IAssetDbTagsBaseCmd
		{
		}
	}
