using Braveren.TaltaNia.AssetDb;
using System.Diagnostics.CodeAnalysis;

namespace Braveren.TaltaNia.AssetDb
{
	/// <summary>
	/// Asset Db action codes - the disposition of what AssetDb has done with
	/// respect to a given object
	/// </summary>
	public enum AssetDbChangedAction
		{
		/// <summary>
		/// None must stay first so that it keeps the value 0, the enum's default.
		/// </summary>
		None,				// no action taken, return FALSE when publishing this event
		StartSession,
		StartSessionFailed,
		StartSessionCompleted,
		EndSession,
		EndSessionCompleted,
		MaintenanceFailed,
		/// <summary>
		/// Values are implicit and follow declaration order; insert new actions only at the end, or
		/// stored or exchanged values shift.
		/// </summary>
		RecordAdded,		// the key represents a record that has been added
		RecordChanged,		// record has been modified
		RecordDeleted,		// record has been deleted
		TagAdded,			// a tag has been added.
		TagDeleted,			// a tag has been deleted.
		TagRenamed,			// a tag has been renamed.
		MarkerRebuild,		// the scene markers of many records have been rebuilt
		Online,				// the files of records have become reachable
		Offline,			// the files of records have become unreachable
		}
}
