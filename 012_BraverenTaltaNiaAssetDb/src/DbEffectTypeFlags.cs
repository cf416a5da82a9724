using System;

namespace Braveren.TaltaNia.AssetDb
{
	[Flags]
	public enum DbEffectTypeFlags
		{
		/// <summary>
		/// Bits can be combined, for example Video | UseAsTransition for a video transition.
		/// </summary>
		None = 0x00000000,	// no effect type
		Video = 0x00000001,	// DbRecord maybe used against video
		Audio = 0x00000002,	// DbRecord maybe used against audio

		UseAsSource = 0x00000010,
		UseAsFilter = 0x00000020,
		UseAsTransition = 0x00000040,
		UseAsQuickEffect = 0x00000080,
		DreamGlow = 0x00000100,
		Dissolve = UseAsTransition	// the transitions, as AssetDbHelper (ElromexTools) queries them
		}
}
