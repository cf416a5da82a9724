/*
 * Mutable record of where a scene starts and its hidden flags.
 */
namespace Braveren.TaltaNia
{
	public class SceneBoundary
	{
		public MTime	SceneStart;
		public bool		IsHidden;
		public bool		bRehide;
	}
}
