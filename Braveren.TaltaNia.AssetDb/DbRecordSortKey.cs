namespace Braveren.TaltaNia.AssetDb
{
	public enum DbRecordSortKey
		{
		/// <summary>
		/// Unsorted is 0, the default when no key is given.
		/// </summary>
		Unsorted,
		DisplayGroup,
		DisplayName,
		Rating,
		CreationDate,
		ModifiedDate,
		FileSize,
		Tags,
		SystemTags,
		AssetType,
		FileExtension,
		Duration,
		/// <summary>
		/// The folder of a record that has no file of its own: the group it is shown in (an
		/// effect's effect group).
		/// </summary>
		Folder
		}
}
