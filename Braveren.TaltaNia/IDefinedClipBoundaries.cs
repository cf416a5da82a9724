/*
 * Exposes the defined in and out times of a clip.
 */
namespace Braveren.TaltaNia
{
	#region public interface

	public interface IDefinedClipBoundaries
	{
		MTime DefinedClipIn { get; }
		MTime DefinedClipOut { get; }
	}
	#endregion // public interface
}
