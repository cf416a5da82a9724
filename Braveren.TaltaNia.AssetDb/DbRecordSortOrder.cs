/*
 * Direction for each of the two sort levels given to IAssetDbQuery.Query and Sort.
 */
namespace Braveren.TaltaNia.AssetDb
	{
	public enum DbRecordSortOrder
		{
		Ascending,
		Descending
		}
	}
