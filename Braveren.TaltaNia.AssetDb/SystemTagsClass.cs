using System;
using System.Diagnostics.CodeAnalysis;

namespace Braveren.TaltaNia.AssetDb
{
	/// <summary>
	/// Defines a class of system tags.
	/// </summary>
	[SuppressMessage("Microsoft.Design", "CA1052:StaticHolderTypesShouldBeSealed", Justification="Not really a constant class")]
	public class SystemTagsClass
	{
		/// <design id="AssetDbSystemTags">Coll identifies a collection of tags.</design>
		public static readonly String Collection = "coll";
		/// <design id="AssetDbSystemTags">sys identifies system tags.</design>
		public static readonly String SysCollection = "sys";
	}
}
