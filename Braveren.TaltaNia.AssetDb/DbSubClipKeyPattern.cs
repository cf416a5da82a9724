/*
 * Names a sub-clip by its super record's id and an MTime offset, for use as a DbRecordKeyPattern.
 */
using Braveren.TaltaNia.AssetDb;
using System.Diagnostics.CodeAnalysis;

namespace Braveren.TaltaNia.AssetDb
{
	public class DbSubClipKeyPattern : DbRecordKeyPattern
	{
		#region Properties
		/// <summary>
		/// A uint database id, unlike the Guid in DbSubRecord.SuperRecordId.
		/// </summary>
		public uint SuperRecordId { get; set; }
		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
		public MTime Offset { get; set; }
		#endregion
	}

}
