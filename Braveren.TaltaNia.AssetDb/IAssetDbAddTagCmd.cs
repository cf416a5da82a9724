using System;
using Braveren.AppFramework;

namespace Braveren.TaltaNia.AssetDb
	{
	/// <summary>
	/// Adds Tag to the asset database's tags, carried by no record yet.
	/// </summary>
	public interface IAssetDbAddTagCmd : IAssetDbTagBaseCmd
		{
		}
	}
