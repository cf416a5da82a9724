/*
 * Declares a library view whose only setting is its number of visible rows.
 */
namespace Braveren.NGStudio.Api
{
	public interface ILowerLibraryView
	{
		int VisibleRows { get; set; }
	}
}
