/*
 * A DVD bucket snapshot that yields its sequence or that sequence's ID.
 */
namespace Braveren.TaltaNia
{
	#region Public interface

	public interface IDVDBucket : IObjectSnapshot
	{
		ISequence GetSequence(); 
		ID GetSequenceID();
	}

	#endregion // Public interface
}
