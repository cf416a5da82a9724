// Stand-in for the native media engine, which is outside this code: its runtime (playback and
// render settings, hardware outputs), which the desktop's runtime settings page reads and writes
// and the editors consult. The settings are kept in memory. The stand-in renders nothing and has
// no output board or stereo display: its only output is "None", no render files or caches are
// made, and no background render time is spent.
using System;
using Braveren.TaltaNia;

namespace EngineStandIn
{
    public class Runtime : IRuntime
    {
        private static readonly RTHWOutputInfo[] _outputs = { new RTHWOutputInfo { ID = 0, bNone = true, DriverName = "None", OutputName = "None" } };

        public string Description
        {
            get { return "Runtime"; }
        }

        public RTStillFieldDisplay StillFieldDisplay { get; set; }
        public RTDisplayQuality DisplayQuality { get; set; }
        public RTProcessingQuality ProcessingQuality { get; set; }
        // 0 is no value of the enum: the stand-in starts at automatic.
        public RTBGRenderWhilePlay BGRenderWhilePlay { get; set; } = RTBGRenderWhilePlay.BGR_Play_Auto;
        public PlaybackDisplayMode DefaultViewingMode { get; set; }
        public bool BGRender { get; set; }
        public int RenderYellow { get; set; }
        public int HWOutput { get; set; }
        public RTHWOutStandard HWOutStandard { get; set; }
        public bool StereoHardwareAlwaysOn { get; set; }
        public RTHardwareAcceleration HardwareAcceleration { get; set; }
        // The folder the desktop's folder settings page gives for render files.
        public string RenderPath { get; set; }

        public RTStereoHardware StereoHardware
        {
            get { return RTStereoHardware.StereoNotAvailable; }
        }

        public RTHWOutputInfo[] GetHWOutputs()
        {
            return (RTHWOutputInfo[])_outputs.Clone();
        }

        /// <summary>
        /// The stand-in keeps no caches.
        /// </summary>
        public bool Flush()
        {
            return true;
        }

        /// <summary>
        /// The stand-in makes no render files.
        /// </summary>
        public bool DeleteRenderFiles()
        {
            return true;
        }

        public int GetWorkTime()
        {
            return 0;
        }

        /// <summary>
        /// Nothing is compiled for playback in the stand-in.
        /// </summary>
        public void Recompile()
        {
        }

        public bool Init() { throw new NotSupportedException(); }
        public bool Exit() { throw new NotSupportedException(); }
        public bool Activate() { throw new NotSupportedException(); }
        public bool Deactivate() { throw new NotSupportedException(); }
        public bool SetBlockBox(BlockBox BB) { throw new NotSupportedException(); }
        public bool SetInfoProc(InfoProc IP) { throw new NotSupportedException(); }
    }
}
