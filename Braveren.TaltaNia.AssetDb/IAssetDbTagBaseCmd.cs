using System;
using Braveren.AppFramework;

namespace Braveren.TaltaNia.AssetDb
	{
	/// <summary>
	/// This command is the base command for tag operations. 
	/// </summary>
	/// <remarks>
	/// The existence of this class allows Asset DB to add, rename and add tags without forcing a per file operation.
	/// </remarks>
	/// <exception cref="ArgumentNullException">Tag is empty</exception>
	/// <design id="AssetDbTagCommands"/>
	///
	/// <status>ready</status>
	public interface IAssetDbTagBaseCmd : ICommand
		{
		/// <summary>
		/// Gets the system tag class identifier.
		/// </summary>
		string SysTagClassId
			{
			// Pairs with Tag; it tells a system tag apart from a user tag of the same name.
			get;
			set;
			}
		/// <summary>
		/// Get or set the tag name.
		/// </summary>
		///
		string Tag
			{
			get;
			set;
			}
		}
	}
