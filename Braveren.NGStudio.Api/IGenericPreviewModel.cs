/*
 * Declares a preview player model for one clip. It exposes the player, the clip, audio peaks and a
 * wanted seek position, along with flags for trim, dual and video modes, playback quality and
 * video format. The jump delegate is write-only, and GetStartEnd is an event. Suspend,
 * SuspendClose, Resume and Unload manage the player's lifetime.
 */
using Braveren.AppFramework;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.Api
{
	public interface IGenericPreviewModel : IPreviewMediaPlayerModel
	{
		bool IsClipDirty { get; set; }
		
		bool IsTrimMode { get; set; }
		bool IsFocusedTrimPoint { get; set; }

		bool ShowTrimModeFrame { get; }

		bool IsVideo { get; }
		bool HasAudio { get; }
		bool VideoMode { get; set; }

		bool IsDualMode { get; set; }

		IPlayer Player { get; }
		IBaseClip Clip { get; }

		double WantSeekPosition { get;}

		float[] Peaks { get; }

		ExecuteJumpDelegate OnExecuteJump { set; }

		event TransPortGetStartEndEventHandler GetStartEnd;

		PlaybackQuality PlaybackQualityMode { get; set; }

		bool EnableDoubleClick { get; set; }

        VideoFormat VideoFormat { get; set; }


		void SetSimulateMode(eSimulateMode simulateMode);
		void SetSeekMonitor(eSeekMonitor seekMonitor);

		void SuspendClose();
		void Suspend();
		void Resume();
		void Unload();
	}
}
