namespace Braveren.TaltaNia.AssetDb
{
	/// <summary>
	/// Used to retrieve one ore more records from the central database.
	/// An object of this type serves as a container of pattern information that 
	/// will uniquely identify one or more records. Typically, a match will yield
	/// only one result, since these keys are expected to be unique. However, the
	/// possibility exists that a key pattern could match more than one record in
	/// the central Db.
	/// </summary>
	/// <design id="AssetDbRecordKeyPatternOp"></design>
	/// <status>inprogress</status>
	public abstract class DbRecordKeyPattern
		{
		#region 'ctors
		/// <summary>
		/// Always invalid use derived types
		/// </summary>
		protected DbRecordKeyPattern()
			{
			}
		#endregion
		}
	}
