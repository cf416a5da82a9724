using System;
using System.Diagnostics.CodeAnalysis;

namespace Braveren.TaltaNia.AssetDb
{
	/// <summary>
	/// Defines the system tag names.
	/// </summary>
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Not really a problem for APIStub")]
	[SuppressMessage("Microsoft.Design","CA1052:StaticHolderTypesShouldBeSealed", Justification="Not really a constant class")]
	public class SystemTags
	{
		//system tag names
		public static readonly String Stereoscopic = "Stereoscopic";
	}
}
