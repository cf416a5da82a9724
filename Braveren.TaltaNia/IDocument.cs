using System;
using System.Collections.Generic;

namespace Braveren.TaltaNia
{
	#region Enumerations

	/// <summary>
	/// UndoRedo is pinned to 8, so Failed is 9; the members before it take 0 through 6.
	/// </summary>
	public enum DocumentChangeType
	{
		None,
		Modified,		// Complete document changed..
		Close,			// Document is being closed..
		Metadata,		// Metadata Changed
		Modifed_Simulate,
		Simulate_Start,
		Simulate_End,
		UndoRedo = 8,
		Failed,
		ClipAssetListAttached,	// the assets of the document's clips are attached
		ClipAssetDestroyed,		// an asset of a clip is gone
		ArrangeDisplay,			// only the display arrangement of objects changed
		ObjectsMoved,			// objects were moved
		ObjectModifyComplete,	// a modification of an object is complete
		SelectionChanged,		// only the selection changed
		BufferCopy,				// objects were copied to the clipboard
		AssetDbChanged,			// the asset database changed, not the document
		EditSerialNumberChanged,	// only the edit serial number changed
		ToolBarListChanged,		// the tool bar's list changed, not the document
		ToolBarStatusChanged	// the tool bar's state changed, not the document
	}

	#endregion

    /// <summary>
    /// CustomChangeInfo is untyped and may be null; handlers must check element types.
    /// </summary>
    public class ObjectChangedInfo
    {
        public ID ObjectId;
        public ObjectChangeType ChangeType;
        public List<object> CustomChangeInfo;
    }

   /// <summary>
   /// DocumentVersion lets handlers relate a change to IsChangedFromVersion and undo.
   /// </summary>
   public abstract class DocumentChangedEventArgs : EventArgs
    {
        public abstract DocumentChangeType ChangeType { get; }
        public abstract uint DocumentVersion { get; }
        public abstract IList<ObjectChangedInfo> ChangedObjectIds { get; }
    }

    /// <summary>
    /// Carries the version that was stored; stored versions are not pushed onto the version stack.
    /// </summary>
    public abstract class DocumentStoredEventArgs : EventArgs
    {
        public abstract uint DocumentVersion { get; }
    }

    /// <summary>
    /// Changed and Stored report edits and saves; access the document on OwningThreadId.
    /// </summary>
    public interface IDocument : ICommandContextObject
    {
        event EventHandler<DocumentChangedEventArgs> Changed;
        event EventHandler<DocumentStoredEventArgs> Stored;

        #region General
        string Name { get; }
        bool Modified { get; }
        bool IsReadOnly { get; }

        // File document only
        string FileName { get; }

        /// <summary>
        /// Monotonic version number used by the version control methods below.
        /// </summary>
        uint DocumentVersion { get; }

        uint InstanceId { get; }
        /// <summary>
        /// The thread that owns the document.
        /// </summary>
        int OwningThreadId { get; }
        uint DocumentId { get; }
        #endregion // General

        #region Version control
        /// <summary>
        /// Checks whether the document has modifications beyond (newer than) the given version.
        /// </summary>
        bool IsChangedFromVersion(uint version);

        /// <summary>
        /// Sets if the given version is protected from being purged via document's PurgeBetween(..).
        /// Versions that have not been set explicitly as protected may be removed by the memory management
        /// by the given argument range (like [version+-delta]) or when closing the document.
        ///
        /// Note: Root version is always set as protected.
        /// Note: Document versions are not pushed to version stack if they are stored,
        /// because at that time they would be purged after document save.
        ///
        /// Unchanged state of a version event counter is not guaranteed.
        ///
        /// Note: Versions useful for undo/redo before the protected version may be missing
        /// if PurgeBetween was used before (e.g. with auto export or when quitting).
        /// </summary>
        bool SetVersionProtection(uint version, bool bProtected);

        /// <summary>
        /// Older versions may have been removed by PurgeBetween.
        /// </summary>
        uint GetPreviousVersion();

        /// <summary>
        /// Call this to allow versioning subsystem (UndoRedo) to purge document versions in the specified
        /// range. Note that the root version (of the document state on PurgeBetween call) as well as explicitly
        /// marked protected versions will be held.
        ///
        /// As an example use case: Purging versions that are beyond undo and redo function is utilized
        /// for limitation of memory consumption with big sequences.
        /// </summary>
        /// <remarks>
        /// Note: Versions useful for undo/redo before the protected version may be missing
        /// if PurgeBetween was used before (e.g. with auto export or when quitting).
        /// Note: Use only if you are sure that purged versions will not be ever needed in future.
        /// </remarks>
        /// <param name="purgeAfterVersion">versions greater purgeAfterVersion are considered for purge.</param>
        /// <param name="purgeBeforeVersion">versions smaller purgeBeforeVersion are considered for purge.</param>
        bool PurgeBetween(uint purgeAfterVersion, uint purgeBeforeVersion);

        /// <summary>
        /// Returns the objects that changed since the last refresh.
        /// </summary>
        List<ObjectChangedInfo> Refresh();

        #endregion

        #region Object Manipulation

        /// <summary>
        /// Returns a snapshot of the object at the current version.
        /// </summary>
        IObjectSnapshot GetObject(ID objectId);

        ID RootObjectId { get; }

        #endregion

        #region Missing Media

        /// <summary>
        /// Locked content makes the document unusable for some operations.
        /// </summary>
        bool HasLockedContent();

        /// <summary>
        /// Used to check for missing media before render or archive.
        /// </summary>
        IMediaContainer GetUsedMedia();

        #endregion // Missing Media
    }
}
