/*
 * Event data for a change to the database's content; it carries no fields.
 */
using System;
namespace Braveren.TaltaNia.AssetDb
{
	public class DbContentChangedEventArgs : EventArgs
	{
    }
}
