using System;
using System.Collections.Generic;
using Braveren.AppFramework;

namespace Braveren.TaltaNia.AssetDb
	{
	/// <summary>
	/// This command is a base class for tag commands on specified recordIDs. 
	/// This class is used for adding or removing tags on specified recordIDs.
	/// </summary>
	///
	/// <exception cref="ArgumentNullException">records is null</exception>
	/// <design id="AssetDbTagCommands"/>
	public interface IAssetDbTagsBaseCmd : ICommand
		{
		/// <summary>
		/// Gets the system tag class identifier.
		/// </summary>
		string SysTagClassId
			{
			get;
			set;
			}

		/// <summary>
		/// Get or set the tags.
		/// </summary>
		///
		IList<string> Tags
			{
			// All tags are applied with the single SysTagClassId.
			get;
			set;
			}
		}
	}
