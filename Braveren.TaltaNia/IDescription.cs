/*
 * Returns an info string for a given detail level, category and original flag.
 */
using Braveren.AppFramework;

namespace Braveren.TaltaNia
{
	public interface IDescription : IObjectSnapshot
	{
		string GetInfo( uint displayInfoDetailLevel, SourceCategories category, bool isOriginal);

	}
}
