using System;
using System.Diagnostics.CodeAnalysis;

namespace Braveren.TaltaNia.AssetDb
{
	/// <summary>
	/// Specific record that represents a traditional sub-clip such as MXF,
	/// which is a simple proxy for a physical file and will refer to the
	/// master record.
	/// </summary>
	[Serializable]
	public class DbSubRecord : DbRecord
		{
		/// <summary>
		/// The super record id is fixed at construction, so a sub-record cannot be moved to another
		/// master.
		/// </summary>
		private readonly Guid _superRecordId;
		private string _groupName;
		private int[] _subIdPath;

		private static IAssetDbQuery _assetDbQuery;

		#region 'ctors
		/// <summary>
		/// Construct a sublcip containing all necessary information to identify
		/// this record and locate the fully qualified sub-clip.
		/// </summary>
		/// <param name="assetType"/>
		/// <param name="superRecId"/>
		public DbSubRecord(uint assetType, Guid superRecId, int[] subIdPath) : 
			base(assetType)
			{
			_superRecordId = superRecId;
			_subIdPath = subIdPath;
			}
		/// <summary>
		/// Copy ctor
		/// </summary>
		/// <param name="srcRecord">Source record to copy</param>
		/// <design id="2768"></design>
		/// <status>inprogress</status>
		public DbSubRecord(DbSubRecord srcRecord) : base (srcRecord)
			{
			_superRecordId = srcRecord._superRecordId;
			_groupName = srcRecord._groupName;
			// The path array is shared with the source record, not cloned, so changing its
			// elements affects both records.
			_subIdPath = srcRecord._subIdPath;
			}
		#endregion
		#region Properties
		///<summary>Gets/Sets the group name</summary>
		///<returns>A string containing the group name</returns>
		public override string DisplayGroupName { get { return this._groupName; } set { this._groupName = value; MarkDirty(); } }

		///<summary>Gets the unique identifier of the super record</summary>
		public Guid SuperRecordId { get { return _superRecordId; } }

		/// <summary>
		/// Setting this does not mark the record dirty, unlike the other setters.
		/// </summary>
		public int[] SubIdPath { get { return _subIdPath; } set { _subIdPath = value; } }

		///<summary>Gets the super record of this sub record, or null if it is not available</summary>
		public DbRecord SuperRecord
			{
			get
				{
				// The query service is cached only once it has been found. A null result is
				// retried on the next read, so an early call before the database is up returns
				// null without caching.
				if (null == _assetDbQuery)
					{
					_assetDbQuery = Braveren.AppFramework.PublicInterface.Get<IAssetDbQuery>();
					if (null == _assetDbQuery)
						return null; // Asset DB probably not up yet
					}

				// The lookup goes through the id that GetSuperRecord returns, which can name a
				// master that no longer exists; in that case GetDbObject gives null and null comes
				// back here too.
				IDbObject superDbObject =  _assetDbQuery.GetDbObject(_assetDbQuery.GetSuperRecord(this));
				if (null == superDbObject)
					return null;

				return superDbObject.Record;
				}
			}
		#endregion
		}
}
