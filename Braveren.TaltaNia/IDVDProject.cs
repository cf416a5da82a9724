using System.Collections.Generic;
using Braveren.AppFramework;
using Braveren.TaltaNia;

namespace Braveren.TaltaNia
{
	#region Public interface

	/// <summary>
	/// Buckets and menus are addressed by index from 0 to Count minus 1; links, anchors and program
	/// chains by UID, with helper methods converting between the two.
	/// </summary>
	public interface IDVDProject : IObjectSnapshot, IImageSource
	{
		#region Buckets

		/// <summary>
		/// Upper bound for the index passed to GetBucket.
		/// </summary>
		uint		BucketCount { get; }

		IDVDBucket	GetBucket(uint index);

		/// <summary>
		/// Converts a bucket ID back to its index.
		/// </summary>
		uint		GetBucketIndex(ID bucketId);

		#endregion // Buckets

		#region Menu

		/// <summary>
		/// Upper bound for the index passed to GetMenu.
		/// </summary>
		uint		MenuCount { get; }

		IDVDMenu	GetMenu(uint index);

		/// <summary>
		/// Converts a menu ID back to its index.
		/// </summary>
		uint		GetMenuIndex(ID menuId);

		#endregion // Menu

		#region Menu Links

		/// <summary>
		/// Uses the given UID as menu link UID and checks whether it identifies a valid menu link. 
		/// </summary>
		/// <param name="linkUID">The UID of the link to check.</param>
		/// <returns>True, if the link is a menu link, false otherwise.</returns>
		bool				UID_IsMenuLink(uint linkUID);

		/// <summary>
		/// Uses the given UID as menu UID and checks whether it identifies a valid menu. 
		/// </summary>
		/// <param name="menuUID">The UID of the menu to check.</param>
		/// <returns>True, if the UID is a menu, false otherwise.</returns>
		bool				UID_IsMenu(uint menuUID);

		/// <summary>
		/// If the given UID is a valid menu link UID, then this function will return the index
		/// of the menu where that link belongs to and the index of that link inside the menu.
		/// </summary>
		/// <param name="linkUID">The UID of the link.</param>
		/// <param name="menuIndex">Variable which will contain the upon return the index of the menu where the link belongs to.</param>
		/// <param name="linkIndex">Variable which will contain the upon return the index of the link inside the menu.</param>
		/// <returns>True, if all output parameters could be set, false otherwise.</returns>
		bool				MenuLinkUID_GetMenuAndLinkIndex(uint linkUID, out uint menuIndex, out uint linkIndex);

		/// <summary>
		/// If the given values identify a valid menu link inside the DVD project, then that
		/// link's UID will be returned.
		/// </summary>
		/// <param name="uMenuIndex">Menu index.</param>
		/// <param name="renderID">Render ID of a link.</param>
		/// <param name="linkUID">Variable receiving the link's UID upon return.</param>
		/// <param name="uLinkIndex">Variable receiving the link's local index upon return.</param>
		/// <returns>True, if all output variables are set.</returns>
		bool				MenuRenderID_GetLink(uint uMenuIndex, uint renderID, out uint linkUID, out uint uLinkIndex);

		/// <summary>
		/// Takes a menu index, not a UID.
		/// </summary>
		bool				Menu_IsUnreachable(uint uMenuIndex);

        /// <summary>
        /// Takes a link UID, unlike the menu and page methods that take indexes.
        /// </summary>
        bool				Link_IsSelected(uint linkUID);

		/// <summary>
		/// The render ID is what MenuRenderID_GetLink resolves back to a UID.
		/// </summary>
		uint				Link_GetRenderID(uint linkUID);

		/// <summary>
		/// Takes a link UID.
		/// </summary>
		string				Link_GetName(uint linkUID);

		/// <summary>
		/// Returns the UID of the anchor or menu that a menu link points to.
		/// </summary>
		/// <param name="linkUID">UID of the link that points to an external anchor or is a menu link.</param>
		/// <returns>UID of the menu or anchor that the link points to.</returns>
		uint				Link_GetTargetUID(uint linkUID);



		/// <summary>
		/// Takes a link UID.
		/// </summary>
		eMenuButtonType		Link_GetType(uint linkUID);

		#endregion // Menu links

		#region Menu Sequences

		/// <summary>
		/// Maps a menu index to the menu sequence it belongs to.
		/// </summary>
		uint	Menu_GetMenuSequenceIndex(uint menuIndex);

		/// <summary>
		/// Upper bound for sequence indexes passed to MenuSequence_GetFirst and
		/// MenuSequence_GetLast.
		/// </summary>
		uint	MenuSequenceCount { get;}

		/// <summary>
		/// First and last bound the range of menus in the given sequence.
		/// </summary>
		uint	MenuSequence_GetFirst(uint sequenceIndex);

		/// <summary>
		/// The other end of the range started by MenuSequence_GetFirst.
		/// </summary>
		uint	MenuSequence_GetLast(uint sequenceIndex);

		/// <summary>
		/// Takes no argument; returns the index of the active sequence.
		/// </summary>
		uint	MenuSequence_GetActive();

		#endregion // Menu Sequences

		#region Program Chains

		/// <summary>
		/// Upper bound for the PGC indexes passed to the PGC_ methods.
		/// </summary>
		uint	ProgramChainCount { get; }

		/// <summary>
		/// Converts a program chain UID to the index used by the other PGC_ methods.
		/// </summary>
		uint	PGC_GetIndex(uint pgcUID);

		/// <summary>
		/// Takes a PGC index, not a UID.
		/// </summary>
		uint	PGC_GetTargetUID(uint uPGCIndex);

		/// <summary>
		/// Also returns, through out parameters, the menu and link indexes where the chain
		/// originates.
		/// </summary>
		uint	PGC_GetOriginUID(uint uPGCIndex, out uint uMenuIndex, out uint uLinkIndex);

		/// <summary>
		/// Takes a PGC index.
		/// </summary>
		bool	PGC_IsStartSelected(uint uPGCIndex);

		/// <summary>
		/// Takes a PGC index.
		/// </summary>
		bool	PGC_IsEndSelected(uint uPGCIndex);
		/// <summary>
		/// Upper bound for the program index used by PGC_Program_GetStartUID and
		/// PGC_Program_GetEndUID.
		/// </summary>
		uint	PGC_GetNPrograms(uint uPGCIndex);

		/// <summary>
		/// Takes a PGC index and a program index within it.
		/// </summary>
		uint	PGC_Program_GetStartUID(uint uPGCIndex, uint uPGIndex);

		/// <summary>
		/// Takes a PGC index and a program index within it.
		/// </summary>
		uint	PGC_Program_GetEndUID(uint uPGCIndex, uint uPGIndex);

		/// <summary>
		/// Uses the given UID as program chain UID and checks whether it identifies a valid program chain. 
		/// </summary>
		/// <param name="pgcUID">The UID of the program chain.</param>
		/// <returns>True, if the UID is a program chain, false otherwise.</returns>
		bool	UID_IsPGC(uint pgcUID);

		/// <summary>
		/// Takes a UID, unlike most PGC_ methods that take an index.
		/// </summary>
		uint	PGC_GetMenuSequenceIndex(uint pgcUID);

		#endregion // Program Chains

		#region Anchors

		/// <summary>
		/// Finds start and end links of an external anchor.
		/// Starting from many start links of the anchor (at end positions of the source sequence(s))
		/// it explores the menus and subtitle sequences to find links pointing to the anchor at its end position.
		/// </summary>
		/// <remarks>
		/// Note: Links on subtitles will be found only as long as no menu link points to a non-external anchor.
		/// </remarks>
		bool	Anchor_GetLinks(uint uAnchorUID,
								out System.Collections.Generic.List<uint> StartLinkUIDs,
								out System.Collections.Generic.List<uint> EndLinkUIDs);

		/// <summary>
		/// Out lists are assigned by the callee; check the return value before using them.
		/// </summary>
		bool	Anchor_GetProgramChains(uint uAnchorUID,
										out System.Collections.Generic.List<uint> StartProgramChainUIDs,
										out System.Collections.Generic.List<uint> EndProgramChainUIDs);

		/// <summary>
		/// Like Anchor_GetProgramChains, limited to the topmost chains.
		/// </summary>
		bool	Anchor_GetTopmostProgramChains(	uint uAnchorUID,
												out System.Collections.Generic.List<uint> StartProgramChainUIDs,
												out System.Collections.Generic.List<uint> EndProgramChainUIDs);

		/// <summary>
		/// The list is assigned by the callee; check the return value before using it.
		/// </summary>
		bool	AnchorList_GetInfo(out System.Collections.Generic.List<IAnchorInfo> Info);

		/// <summary>
		/// Returns a list that may hold several UIDs.
		/// </summary>
		System.Collections.Generic.List<uint> Anchor_FindPGStart(uint uAnchorUID);

		/// <summary>
		/// Returns a list that may hold several UIDs.
		/// </summary>
		System.Collections.Generic.List<uint> Anchor_FindPGEnd(uint uAnchorUID);

		/// <summary>
		/// Uses the given UID as anchor UID and checks whether it identifies a valid anchor. 
		/// </summary>
		/// <param name="UID">The UID to check.</param>
		/// <returns>True, if the UID is an anchor, false otherwise.</returns>
		bool UID_IsAnchor(uint UID);

		/// <summary>
		/// Splits an anchor UID into its bucket index and the anchor index within that bucket.
		/// </summary>
		bool AnchorUID_GetBucketAndAnchorIndex(
				uint anchorUID,
				out uint bucketIndex,
				out uint anchorIndex);

		/// <summary>
		/// Start selects the start or end label of the anchor.
		/// </summary>
		string	Anchor_GetLabel(uint anchorUID, bool start);

		/// <summary>
		/// Start selects the start or end position of the anchor.
		/// </summary>
		uint	Anchor_GetTopmostMenuSequenceIndex(uint anchorUID, bool start);

		/// <summary>
		/// Upper bound for anchor indexes within the given bucket.
		/// </summary>
		uint	Anchor_GetCount(uint uBucketIndex);

		/// <summary>
		/// Takes a bucket index and an anchor index within it.
		/// </summary>
		MTime	Anchor_GetPosition(uint uBucketIndex, uint uIndex);

		/// <summary>
		/// Takes a bucket index and an anchor index within it.
		/// </summary>
		bool	Anchor_IsSelected(uint uBucketIndex, uint uIndex);

		/// <summary>
		/// Converts a bucket index and anchor index to the anchor's UID.
		/// </summary>
		uint	Anchor_GetUID(uint uBucketIndex, uint uIndex);

		/// <summary>
		/// Inverse of Anchor_GetUID within the given bucket.
		/// </summary>
		uint	Anchor_GetIndex(uint uBucketIndex, uint uAnchorUID);

		#endregion // Anchors
	}

	#endregion // Public interface
}
