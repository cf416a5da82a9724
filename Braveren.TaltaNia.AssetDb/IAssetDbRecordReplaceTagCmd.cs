using System;
using Braveren.AppFramework;

namespace Braveren.TaltaNia.AssetDb
	{
	/// <summary>
	/// This command replaces a tag.
	/// The base class contains the record ID for which the tag should be replaced. 
	/// The old and new tag are inherited from the AssetDbRename.
	/// </summary>
	///
	/// <exception cref="ArgumentNullException">records is null</exception>
	///
	/// <design id="AssetDbSetPropertans"/>
	/// <design id="AssetDbFillCommands"/>
	public interface IAssetDbRecordReplaceTagCmd : IAssetDbRecordBaseCmd
		{
		/// <summary>
		/// These repeat the tag command members, because this interface derives from the record
		/// command rather than from the tag command.
		/// </summary>
		string SysTagClassId
			{
			get;
			set;
			}

		string Tag
			{
			get;
			set;
			}

		string NewTag
			{
			get;
			set;
			}
		}
	}
