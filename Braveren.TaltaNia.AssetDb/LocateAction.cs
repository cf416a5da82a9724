using System;

namespace Braveren.TaltaNia.AssetDb
	{
	/// <summary>
	/// Action to perform when locating a record
	/// </summary>
	/// <design id="CommandsLiveQueries" />
	public enum LocateAction
		{
		/// <summary>
		/// None must stay first so that it keeps the value 0.
		/// </summary>
		None,				// don't do anything
		AddToQueryResults,	// add record to query results if not already there
		RemoveFromQueryResults	// remove record from query results if not already
		}
	}
