using System;
using Braveren.AppFramework;

namespace Braveren.TaltaNia.AssetDb
	{
	/// <summary>
	/// This command adds tags to records.
	/// The records are given through the record base class (Records or RecordIds), the tags and
	/// their system tag class through the tags base class.
	/// </summary>
	///
	/// <design id="AssetDbTagCommands"/>
	public interface IAssetDbRecordAddTagsCmd : IAssetDbRecordBaseCmd, IAssetDbTagsBaseCmd
		{
		}
	}
