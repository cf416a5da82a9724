using Braveren.AppFramework;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// Global runtime. Call Init before using it and Exit at the end.
    /// </summary>
    public interface IRuntime : IPublicInterface
    {
        bool Init();
        bool Exit();

        // On MacOS X the graphics system of the roduct might as well get
        // told about window focus or activity. On Windows these methods
        // wont do anything.
        bool Activate();
        bool Deactivate();

        /// <summary>
        /// Asks the runtime to finish its pending work.
        /// </summary>
        bool Flush();

        bool DeleteRenderFiles();

        /// <summary>
        /// Milliseconds of background rendering per vertical blanking interval.
        /// </summary>
        int GetWorkTime();	// in ms, this amount of time per VBI shall be used for background rendering

        // Hardware related
        RTHWOutputInfo[] GetHWOutputs();

        // A BlockBox is a simple callback mechanism that will be called
        // by the app if any input is marked dirty, for example toolbox
        // controls or auxilliary settings.
        bool SetBlockBox(BlockBox BB);

        // Set Info Proc for auto-tagging
        bool SetInfoProc(InfoProc IP);

        // Ask the runtime to recompile all open IC's. This will take some time so better not 
        // to call it on a mautal basis.
        void Recompile();


        // Display Settings
        RTStillFieldDisplay StillFieldDisplay { get; set; }
        RTDisplayQuality DisplayQuality { get; set; }
        RTProcessingQuality ProcessingQuality { get; set; }
        RTBGRenderWhilePlay BGRenderWhilePlay { get; set; }

        string RenderPath { get; set; }
        PlaybackDisplayMode DefaultViewingMode { get; set; }
        bool BGRender { get; set; }
        /// <summary>
        /// The value is an integer whose meaning is set by the runtime.
        /// </summary>
        int RenderYellow { get; set; }
        int HWOutput { get; set; }	// see eRTOutput
        RTHWOutStandard HWOutStandard { get; set; }

        RTStereoHardware StereoHardware { get; }
        bool StereoHardwareAlwaysOn { get; set; }
        RTHardwareAcceleration HardwareAcceleration { get; set; }
    }

}
