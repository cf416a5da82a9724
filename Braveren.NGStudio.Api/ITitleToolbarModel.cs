/*
 * Title toolbar model contract: the host pushes the player model and playback state in through
 * set-only properties, and reads back the transport model it exposes.
 */
using Braveren.TaltaNia;
using Braveren.TaltaNia.Commands;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.LocalizationTools;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.Api
{
    public interface ITitleToolbarModel : IModel, IBaseTitleEditorModel
    {
        IIMGPlayerModel IMGPlayerModel { set; }
        ITransportModel TransportModel { get; }

        bool IsPlaying { set; }
        MTime Position { set; }
        MTime Duration { set; }
        double FrameRate { set; }

        bool IsOpenFromTimeline { set; }  // Added as Lower lib is not visible in TImeline 
        bool IsResolutionSettingsAvailable { set; }
    }
}
