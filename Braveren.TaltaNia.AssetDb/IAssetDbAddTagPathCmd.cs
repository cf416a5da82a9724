using System;
using Braveren.AppFramework;

namespace Braveren.TaltaNia.AssetDb
	{
	/// <summary>
	/// This command adds a tag to a tag identified by a path.  
	/// </summary>
	/// <exception cref="ArgumentException">Tag is empty or PathSeparator is '\0'</exception>
	/// <exception cref="Win32Exception">Filesystem exceptions</exception>
	/// <design id="AssetDbTagPathCommands"/>
	public interface IAssetDbAddTagPathCmd : IAssetDbTagBaseCmd
		{
		/// <summary>
		/// Sets the path separator character.
		/// </summary>
		/// <value>path separator character</value>
		char PathSeparator
			{
			// This is write-only; the interface offers no way to read the separator back.
			set;
			}
		}
	}
