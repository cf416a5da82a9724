using System;

namespace Braveren.TaltaNia.AssetDb
	{
	/// <summary>
	/// DbRecordStatusFlags are used to convey additional information about record attributes.
	/// </summary>
	[Flags]
	public enum DbRecordStatusFlags
		{
		/// <summary>
		/// These are bit flags; set and clear them with | and &amp; ~ so other bits survive.
		/// </summary>
		None =0x00000000,			// No flags set

		//status flags
		Offline = 0x00000001,		// Record is offline with respect to the asset database
		/// <summary>
		/// Each value is a distinct bit; a new flag must take an unused power of two.
		/// </summary>
		Hidden = 0x00000002,		// Explicitly requested that this record not be shown in UI
		FactoryProvided = 0x00000004,// Factory installed asset - different icon in te UI
		ExclusivePresenter = 0x00000008,//only this presenter can present this record

		HasSceneInformation = 0x00000010, // This record has scene information associated with it 
		HasCorrection = 0x00000020,
		HasReplacement = 0x00000040,
		Damaged  =0x00000080,		// This record's media file has been damaged or corrupted
		DamageCheckPending = 0x00000100,
		ContentLocked = 0x00000200,
		HasPropertyOverride	= 0x00000400,		// This record has properties that override the source file
		Pending = 0x00000800,		// The record is being imported
		ContentUpdated = 0x00001000,	// The record's content is being read from its file
		IsUpdated = 0x00002000,		// The record is up to date with its file
		ForceUpdate = 0x00004000,	// The record is to be imported again
		New = 0x00008000,			// The record was added or replaced by a watcher
		Live = 0x00010000,			// The record of a live source: removed when its file goes offline
		Deleted = 0x00020000,		// The record is deleted
		Preview = 0x00040000,		// The record is a preview, not shown among the effect groups
		Intrinsic = 0x00080000,		// The record is the program's own, not the user's
		Scene = 0x00100000,			// The record is a scene of its super record
		Folder = 0x00200000,		// The record stands for a folder
		SmartCollection = 0x00400000,	// The record stands for a smart collection
		VirtualClip = 0x00800000,	// The record is a clip with no file of its own
		Substantive = 0x01000000,	// The sub-record is a scene of its own, shown in the library
		RetentionCompressed = 0x02000000,	// The record's media is kept only in compressed form
		IsVariation = 0x04000000,	// The record is a variation (replacement) of another record
		NoParent = 0x08000000,		// The record's scenes stand without their master record
		NotForMontage = 0x10000000,	// The record cannot be used in the montage and index tabs
		UserOwned = 0x20000000,		// The record belongs to a media pool that keeps it from the user
		FromSoundLibrary = 0x40000000,	// The record is a sound effect of the sound library
		HasBeenViewed = unchecked((int)0x80000000)	// The user has been told about the record's state
		}
	}
