/*
 * Mutable record of a sub-clip's mark-in time, duration and sub ID.
 */
namespace Braveren.TaltaNia
{
	public class SubClipInfo
	{
		public MTime	MarkIn;
		public MTime	MarkDuration;
		public uint		SubId;
	}
}
