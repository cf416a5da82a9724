using System;

namespace Braveren.TaltaNia.AssetDb
	{
	/// <summary> Flag masks used to create and intially define the record</summary>
	[Flags]
	public enum AssetTypeOption
		{
		None = 0x00000000,		///< no flags specified

		//type flags
		FxAsset = 0x00000001,	///< asset type is an fx asset
		FileAsset = 0x00000002,	///< asset type is a file asset
        ProjectAsset = 0x00000004, ///< asset type is a project asset

		/// <summary>
		/// This equals FileAsset (0x2) combined with 0x8, so testing for the FileAsset bit is also
		/// true for documents.
		/// </summary>
		DocumentAsset = 0x0000000A,	// AAF, EDL, OMF, =  binary AAF
						///< asset type is a document

		//side flags
		Playable = 0x00000100,	///< asset may be played in the player (uses ME)
		/// <summary>
		/// The side flags live from 0x100 up, kept apart from the type bits below.
		/// </summary>
		Previewable = 0x00000200,  ///< asset may previewed (uses CMW) 
		Hidden = 0x00000400,	///< assets of the type are not shown in the library
		Flat = 0x00000800,		///< assets of the type are not grouped in folders
		Transient = 0x00001000,	///< assets of the type are not kept across sessions
		Fixed = 0x00002000,		///< the type's assets are supplied by the program, not by the user
		InitializeGroupTagNames = 0x00004000,	///< the type's group tag names are set up on registration
		MustInstantiateBeforeUsed = 0x00008000,	///< the type's assets are opened as a document before they are used
		IncludesNestedFiles = 0x00010000,	///< an asset of the type is a bundle that holds other files
		REQUIRED_CHILD = 0x00020000,	///< an asset of the type is made of child records it requires
		TIMELINE_CLIP = 0x00040000,	///< an asset of the type may be put on a timeline as a clip
		MEDIALIB_ROOT = 0x00080000,	///< assets of the type are shown at the library's root
		AssetType_ShowCreationMenu = 0x00100000,	///< the library offers to create assets of the type
		AssetType_StoreObject = 0x00200000,	///< an asset of the type is stored as an object of its own
		}
}
