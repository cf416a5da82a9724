/*
 * Groups a document, one object ID, all object IDs and a flag for contained effects.
 */
namespace Braveren.TaltaNia
{
	#region Public interface

	public interface IObjectsInDocument
	{
		IDocument	Document { get; }
		ID			ObjectID { get; }
		ID[]		AllObjects { get; }

		bool ContainsEffect { get; }
	}
	#endregion // Public interface
}
