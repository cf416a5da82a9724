/*
 * The base view that many snapshots in this namespace extend. It gives identity, a change-count
 * version, the owning document instance and thread, validity, and the object type. It adds lookups
 * for metadata by tag name. Markers are read by an index below GetNumberOfMarkers, and each marker
 * has a position, a duration and named properties.
 */
using Braveren.AppFramework;

namespace Braveren.TaltaNia 
{
	#region public interfaces

	public interface IObjectSnapshot : IQueryInterface
	{
		bool IsVersioned { get; }

		ID ObjectId { get; }

		ChangeCount ObjectVersion { get; }

        uint DocumentInstanceId { get; }

        int OwningThreadId { get; }
        
        bool Valid { get; }

        /// <summary>
        /// User visible name of this object.
        /// </summary>
        string Name { get; }

        ObjectType ObjectType { get; }

		#region Metadata 

		string GetMetadata(string tagName);

		#endregion

		#region Markers
		//Marker access functions...
		uint GetNumberOfMarkers();
		MTime GetMarkerPosition(uint index);
		MTime GetMarkerDuration(uint index);
		string GetMarkerProperty(uint index, string tagName);

		#endregion
	}
	#endregion // public interfaces
}
