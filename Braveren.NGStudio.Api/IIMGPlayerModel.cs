/*
 * Declares the IMG player model for title editing. OpenPlayer binds an edit, a view and a solo
 * node under a solo mode and IMGMode, and ClosePlayer ends that session. Playback, seeking, full
 * screen, solo selection, connection control and video format changes follow. PlayerStatusChanged
 * and VideoFormatChanged report changes to subscribers.
 */
using System.ComponentModel;
using Braveren.AppFramework;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.Api
{
	public interface IIMGPlayerModel : Braveren.AppFramework.WPF.IModel, INotifyPropertyChanged, IBaseTitleEditorModel
    {
		/// <summary>
		/// Write-only, so callers can switch monitoring but cannot read its state back.
		/// </summary>
		bool IsMonitoringDisabled { set; }

		MTime Position { get; }
		MTime StartPos { get; }
		MTime EndPos { get; }

		void SetDuration(MTime NewDuration);

		/// <summary>
		/// The shorter overload takes no range. The longer one also takes start, end and first seek
		/// times as MTime values.
		/// </summary>
		void OpenPlayer(ID EditID, ID ViewID, ID SoloNodeID, SoloContextMode defaultMode, IMGMode Mode);
		void OpenPlayer(ID EditID, ID ViewID, ID SoloNodeID, SoloContextMode defaultMode, IMGMode Mode, MTime Start, MTime End, MTime FirstSeekTime);
		void ClosePlayer();
		bool IsPlayerOpen { get; }

		event PlayerStatusChangedDelegate PlayerStatusChanged;

		bool IsPlayerConnected();
		void ReconnetPlayer();
		void DisconnetPlayer();

		bool SetSolo(ID VideoNode, ID AudioNode, SoloContextMode mode);


		void Suspend();	// disconnect player
		void Resume();	// reconnect player

		bool IsPlaying { get; }
		void Play(double Speed);
		/// <summary>
		/// Unlike Play(double), this overload bounds playback to a From–To range and can loop it.
		/// </summary>
		void Play(MTime From, MTime To, double Speed, bool Loop);
		void Pause();
		void Seek(MTime Time);

		bool IsFullScreen { get; set; }
		void ShowFullScreen();

		bool IsInlayEnabled { get; }

		//externally used properties
		PlayerType PlayerType { get; set; }
		ITransportModel TransportModel { get; set; }		//transport position *must be synced* with player position in both directions
		void SetNaturalPositionCommand();
        void LeaveNaturalPositionCommand();

		double FrameRate { get; }

        void UpdateVideoFormatCommand(VideoFormat videoFormat);
        VideoFormat GetInlayVideoFormat();
        event VideoFormatChangedDelegate VideoFormatChanged;

		System.Windows.Size InlaySize { get; }

        void SetPlayerSimulateMode(bool simulate);

		IAttributesPanelModel AttributesPanelModel { set; }
	}
}
