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
		SingleCamPrimaryColorCorrection = 0x00000200,	// a primary colour correction of one camera's picture
		SingleCamSecondaryColorCorrection = 0x00000400,	// a secondary colour correction of one camera's picture
		FocusForBlindPeople = 0x00000800,	// a focus (sharpness) correction
		IsEffectFirstClass = 0x00001000,	// listed first among effects
		IsCorrectionFirstClass = 0x00002000	// listed first among corrections
		}
}
