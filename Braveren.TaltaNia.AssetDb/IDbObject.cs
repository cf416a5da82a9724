namespace Braveren.TaltaNia.AssetDb
{
	/// <summary>
	/// Database object interface, must simply return a thumbnail.
	/// </summary>
	/// <design id="xtraSourceDatabaseImageSource" />
	/// <design id="AssetDbMain" />
	public interface IDbObject :IImageSource
	{
	    /// <summary>
	    /// Gives the record behind a database object.
	    /// </summary>
	    DbRecord Record { get; }
	}
}
