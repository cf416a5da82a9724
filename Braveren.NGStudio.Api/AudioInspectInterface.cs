/*
 * Declares two small contracts: a control-panel model that can open the Windows audio control
 * panel and holds a voice-over input string, and an audio output whose media player can be read
 * and replaced.
 */
using Braveren.TaltaNia;
using Braveren.AppFramework;

namespace Braveren.NGStudio.Api
{
    public interface IAudioVideoInspectorControlPanelModel : IPublicInterface
    {
        void ShowWindowsAudioControlPanel();
        string VoiceOverInput { get; set; }
    }

    public interface IAudioOutput
    {
        IPlayer MediaPlayer
        {
            get;
            set;
        }
    }

}
