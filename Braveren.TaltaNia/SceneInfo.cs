/*
 * Mutable record of a scene's start, sub ID and two status flags.
 */
namespace Braveren.TaltaNia
{
	public class SceneInfo
	{
		public MTime	Start;
		public uint		SubId;
		public bool		IsHidden;
		public bool		IsUnused;
	}
}
