/*
 * Exposes a clip snapshot's in point, duration and out point as times.
 */
using Braveren.AppFramework;
using Braveren.TaltaNia;

namespace Braveren.TaltaNia
{
	#region public interface

	public interface IBaseClip : IObjectSnapshot
	{
		MTime ClipIn { get; }
		MTime ClipDuration { get; }
		MTime ClipOut { get; }
	}
	#endregion
}
