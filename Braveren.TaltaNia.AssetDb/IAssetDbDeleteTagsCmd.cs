using System;
using Braveren.AppFramework;

namespace Braveren.TaltaNia.AssetDb
	{
	/// <summary>
	/// Deletes Tags from the asset database and from every record that carries them.
	/// </summary>
	public interface IAssetDbDeleteTagsCmd : IAssetDbTagsBaseCmd
		{
		}
	}
