using System;
using Braveren.AppFramework;

namespace Braveren.TaltaNia.AssetDb
	{
	///<summary>
	/// This command renames a tag to a new tag in the tags DB.
	/// Attention: this command effects a direct review change. Live reconnection necessary.
	///</summary>

	/// <exception cref="ArgumentNullException">Tag is empty or null</exception>
	/// 
	/// <design id="AssetDbTagCommands"/>
	public interface IAssetDbRenameTagCmd : IAssetDbTagBaseCmd 
		{
		/// <summary>
		/// Get or set the NewTag name.
		/// </summary>
		///
		string NewTag
			{
			// The old name is taken from the inherited Tag property.
			get;
			set;
			}
		}
	}
