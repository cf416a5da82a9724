using System;
using Braveren.AppFramework;

namespace Braveren.TaltaNia.AssetDb
	{
	/// <summary>
	/// Combines the sub-clips given in Records, adjacent scenes of one master record, into one.
	/// </summary>
	public interface IAssetDbCombineSubClipsCmd : IAssetDbRecordBaseCmd
		{
		}
	}
